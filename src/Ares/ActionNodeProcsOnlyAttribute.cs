/*
 * An empty inspector attribute that can be placed once on a field.
 */
using UnityEngine;

namespace LansaLix.Ares {
    [System.AttributeUsage(System.AttributeTargets.Field, Inherited = true, AllowMultiple = false)]
    public class ActionNodeProcsOnlyAttribute : PropertyAttribute { }
}
