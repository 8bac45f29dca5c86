/*
 * Treats a component as unusable when it is null, destroyed (Unity's overloaded == reports those
 * as null) or its GameObject is inactive in the hierarchy.
 */
using System.Diagnostics.CodeAnalysis;
using UnityEngine;

namespace LansaLix
{
    public static class ComponentExtensions
    {
        public static bool IsNullDestroyedOrInactive([NotNullWhen(false)] this Component component)
        {
            return component == null 
                || component.gameObject == null 
                || !component.gameObject.activeInHierarchy;
        }
    }
}
