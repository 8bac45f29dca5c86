using UnityEngine;

namespace LansaLix.UI
{
    /// <summary>
    /// Resizes the Rect Transform to match requested Aspect Ratio with maximum resolution of 1080p
    /// Originally, this used Unity's built-in "Match Width or Height" on a CanvasScaler, but
    /// the vertical indicator lines were getting skewed in different aspect ratios and sizing this way
    /// simplifies the canvas arrangement, while providing the consistent layouts needed for art.
    /// </summary>
    public sealed class ScreenSizer : MonoBehaviour
    {
        void Awake()
        {
            lastDimensions = WindowDimensionHelper.CurrentDimensions;
            UpdateScreenSize();
        }

        void Update ()
        {
            // The layout is recomputed only when the window size changes, not every frame.
            if (lastDimensions != WindowDimensionHelper.CurrentDimensions)
            {
                lastDimensions = WindowDimensionHelper.CurrentDimensions;
                UpdateScreenSize();
            }
        }

        void UpdateScreenSize ()
        {
            // The current proportions are used unless they are wider than 16:9 or narrower than
            // 5:4 or 4:3, in which case they are clamped to those ratios.
            float screenSize = WindowDimensionHelper.GetProportions(lastDimensions);
            if (WindowDimensionHelper.AreCurrentDimensionsGreaterThanOrEqualTo(WindowDimensionHelper.Dimensions16_9))
            {
                screenSize = WindowDimensionHelper.GetProportions(WindowDimensionHelper.Dimensions16_9);
            }
            else if (WindowDimensionHelper.AreCurrentDimensionsLessThanOrEqualTo(WindowDimensionHelper.Dimensions5_4))
            {
                screenSize = WindowDimensionHelper.GetProportions(WindowDimensionHelper.Dimensions5_4);
            }
            else if (WindowDimensionHelper.AreCurrentDimensionsLessThanOrEqualTo(WindowDimensionHelper.Dimensions4_3))
            {
                screenSize = WindowDimensionHelper.GetProportions(WindowDimensionHelper.Dimensions4_3);
            }
            // The height is fixed at 1080 and the width follows the ratio. For example, 16:9 gives
            // a size of 1920 by 1080.
            rt.sizeDelta = new Vector2(screenSize * 1080, 1080);
        }
        
        
        Vector2 lastDimensions = Vector2.zero;
        [SerializeField] RectTransform rt;
    }
}
