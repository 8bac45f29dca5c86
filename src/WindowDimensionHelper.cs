/*
 * Compares the screen's aspect ratio, width over height, with a reference ratio, so only
 * proportions matter and pixel size does not. The inclusive checks also accept ratios that
 * Mathf.Approximately treats as equal. The static fields hold common reference ratios.
 */
using UnityEngine;

namespace LansaLix
{
    public static class WindowDimensionHelper
    {
        public static Vector2 CurrentDimensions
        {
            get
            {
                return new Vector2(Screen.width, Screen.height);
            }
        }

        /// <summary>
        /// For example, a 1280x1024 screen has a ratio of 1.25, below 16:9's 1.777..., so this
        /// returns true for Dimensions16_9.
        /// </summary>
        public static bool AreCurrentDimensionsLessThan(Vector2 refDimensions)
        {
            var current = CurrentDimensions;
            var currentRatio = current.x / current.y;
            var refRatio = refDimensions.x / refDimensions.y;

            return currentRatio < refRatio;
        }

        public static bool AreCurrentDimensionsGreaterThan(Vector2 refDimensions)
        {
            var current = CurrentDimensions;
            var currentRatio = current.x / current.y;
            var refRatio = refDimensions.x / refDimensions.y;

            return currentRatio > refRatio;
        }

        public static bool AreCurrentDimensionsGreaterThanOrEqualTo(Vector2 refDimensions)
        {
            var current = CurrentDimensions;
            var currentRatio = current.x / current.y;
            var refRatio = refDimensions.x / refDimensions.y;

            // Approximately absorbs float rounding, so 1920x1080 against Dimensions16_9 counts as
            // equal even if the two divisions differ in their last bits.
            return (currentRatio >= refRatio) || Mathf.Approximately(currentRatio, refRatio);
        }

        public static bool AreCurrentDimensionsLessThanOrEqualTo(Vector2 refDimensions)
        {
            var current = CurrentDimensions;
            var currentRatio = current.x / current.y;
            var refRatio = refDimensions.x / refDimensions.y;

            return (currentRatio <= refRatio) || Mathf.Approximately(currentRatio, refRatio);
        }

        public static float GetProportions(Vector2 dimensions)
        {
            return dimensions.x / dimensions.y;
        }

        /// <summary>
        /// These serve as refDimensions for the comparison methods; only x divided by y is used, so
        /// 16x9 and 1920x1080 behave the same.
        /// </summary>
        public static Vector2 Dimensions16_9 = new Vector2(16, 9);
        public static Vector2 Dimensions16_10 = new Vector2(16, 10);
        public static Vector2 Dimensions4_3 = new Vector2(4, 3);
        public static Vector2 Dimensions5_4 = new Vector2(5, 4);
    }
}
