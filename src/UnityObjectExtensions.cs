/*
 * Null checks and destruction that follow Unity's object lifetime, where destroyed objects compare
 * equal to null only through UnityEngine.Object's overloaded ==.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using UnityEngine;

namespace LansaLix
{
    public static class UnityObjectExtensions
    {
        public static bool IsNullOrDestroyed([NotNullWhen(false)] this IHasUnityObjectNullCheck obj)
        {
            if (obj is UnityEngine.Object unityObj)
            {
                // The cast matters: the same comparison made on the interface type would use
                // reference equality, and a destroyed object would look alive.
                return unityObj == null;
            }

            return obj == null;
        }

        public static void Destroy(this UnityEngine.Object obj)
        {
            if (Application.isPlaying)
            {
                UnityEngine.Object.Destroy(obj);
            }
            else
            {
                // Deferred Destroy is not allowed in edit mode, so editor-time code destroys at
                // once.
                UnityEngine.Object.DestroyImmediate(obj);
            }
        }
    }
}
