using UnityEngine;

/// <summary>
/// Shows warning if the field is null (not assigned).
/// Shows warning only in Editor, to use in a build remove this attribute.
/// </summary>
[System.AttributeUsage(System.AttributeTargets.Field)]
public class AssertNotNullAttribute : PropertyAttribute { }
