using System;
using UnityEngine;

namespace LansaLix.Ares {
    // control where our custom attribute is allowed to appear
    [AttributeUsage(AttributeTargets.Field, Inherited = true, AllowMultiple = false)]
    public class GuidAttribute : PropertyAttribute {
    }
}
