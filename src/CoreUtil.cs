using System;
using System.Collections.Generic;
using UnityEngine;
using Object = UnityEngine.Object;

namespace LansaLix
{
    /// <summary>
    /// Client-side helpers that need Unity; the engine-free ones are in CoreUtilShared.
    /// </summary>
    public static class CoreUtil
    {
        #region Errors
        public static string FormatExceptionString(string context, string message, Exception exception)
        {
            return $"{context}: {message}{Environment.NewLine}{GetFormattedError(exception)}";
        }

        public static string GetFormattedError(Exception exception)
        {
            return exception == null ? "" : GetFormattedError($"{exception.GetType().Name}: {exception.Message}", exception.StackTrace);
        }

        public static string GetFormattedError(string message, string stackTrace)
        {
            return string.IsNullOrEmpty(stackTrace) ? message : message + Environment.NewLine + stackTrace;
        }
        #endregion

        #region Tweens
        /// <summary>
        /// Fast start, slow end: 1 - (1 - t)^4.
        /// </summary>
        public static float TweenEaseOutQuart(float t)
        {
            var inv = 1.0f - t;
            return 1.0f - inv * inv * inv * inv;
        }

        /// <summary>
        /// The t for which TweenEaseOutQuart gives value, so a tween can resume from a value.
        /// </summary>
        public static float TweenEaseOutQuartInverse(float value)
        {
            return 1.0f - Mathf.Pow(Mathf.Clamp01(1.0f - value), 0.25f);
        }

        public static float TweenEaseInQuad(float t)
        {
            return t * t;
        }

        public static float TweenEaseInQuadInverse(float value)
        {
            return Mathf.Sqrt(Mathf.Clamp01(value));
        }
        #endregion

        #region Materials
        /// <summary>
        /// Unity names the copy it makes for renderer.material "... (Instance)".
        /// </summary>
        public static bool IsMaterialInstanced(Renderer renderer)
        {
            var material = renderer.sharedMaterial;
            return material != null && material.name.EndsWith(" (Instance)", StringComparison.Ordinal);
        }

        /// <summary>
        /// Destroys the instance held before (renderer.material copies are not freed with the
        /// renderer) and keeps the new one.
        /// </summary>
        public static void SetMaterialInstance(ref Material materialInstance, Material newMaterialInstance)
        {
            if (materialInstance != null && materialInstance != newMaterialInstance)
            {
                Object.Destroy(materialInstance);
            }

            materialInstance = newMaterialInstance;
        }

        public static void DestroyMaterialInstances(List<Material> materialInstances)
        {
            foreach (var materialInstance in materialInstances)
            {
                if (materialInstance != null)
                {
                    Object.Destroy(materialInstance);
                }
            }

            materialInstances.Clear();
        }
        #endregion

        public static void LogMemory()
        {
            Log.Info(LogGroups.Engine, $"Memory: managed {CoreUtilShared.GetNumBytesDescription(GC.GetTotalMemory(false))}, process {CoreUtilShared.GetNumBytesDescription(Environment.WorkingSet)}");
        }

        public static void QuitGame()
        {
            Log.Info(LogGroups.Engine, "Quitting game");
            Application.Quit();
        }
    }
}
