using UnityEngine;
using System;

/// <summary>
/// Shows warning if the field is null (not assigned).
/// Shows warning only in Editor, to use in a build remove this attribute.
/// </summary>
[AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Field, Inherited = true)]
public class AssertNotNullCustomAttribute : PropertyAttribute
{
}
