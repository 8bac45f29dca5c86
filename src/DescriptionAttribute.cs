/*
 * Empty sealed PropertyAttribute that carries no data and only marks members.
 */
using UnityEngine;

public sealed class DescriptionAttribute : PropertyAttribute { }
