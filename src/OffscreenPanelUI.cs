using UnityEngine;

namespace LansaLix
{
    /// <summary>
    /// Handles positioning of off screen ui when using slightly different aspect ratio that 16:9.
    /// The left and right panels will span the size needed to cover the extra width of the window beyond 16:9.
    /// If the size is too small, it will fall back to the default Panel size.
    /// </summary>
    public sealed class OffscreenPanelUI : MonoBehaviour
    {
        [SerializeField]
        private RectTransform leftPanelRt = null;

        [SerializeField]
        private RectTransform rightPanelRt = null;
        
        private Vector2 lastScreenSize = Vector2.zero;

        /// <summary>
        /// Sizes the panels once here. Update redoes it only when the window dimensions change.
        /// </summary>
        private void Awake()
        {
            lastScreenSize = WindowDimensionHelper.CurrentDimensions;
            UpdateScreenSize();
        }

        private void Update()
        {
            if (lastScreenSize != WindowDimensionHelper.CurrentDimensions)
            {
                lastScreenSize = WindowDimensionHelper.CurrentDimensions;
                UpdateScreenSize();
            }
        }

        /// <summary>
        /// Works in units where the height is 1080. Example: 3440x1440 scales by 0.75 to 2580x1080.
        /// With a 16/9 proportion that is 1920 wide, leaving 330 per side.
        /// </summary>
        private void UpdateScreenSize()
        {
            // scale everything off the 1080p resolution
            var currentScaleFactor = 1080f / lastScreenSize.y;
            
            // target size non-default size after scaling. This is useful to double the width if on a 2x 1080p screen. (3840x2160)
            var targetSizeViaScale = lastScreenSize * currentScaleFactor;
            
            // calculate size width beyond 16:9 aspect ratio. It is based on the y-axis scale of 1080p.
            var xOffset = (targetSizeViaScale.x - WindowDimensionHelper.GetProportions(WindowDimensionHelper.Dimensions16_9) * targetSizeViaScale.y) / 2;

            // Gaps under one unit hide both panels, and so do windows narrower than 16:9, where
            // xOffset is negative.
            leftPanelRt.gameObject.SetActive(xOffset >= 1);
            rightPanelRt.gameObject.SetActive(xOffset >= 1);
            var panelSize = new Vector2(xOffset, targetSizeViaScale.y);
            leftPanelRt.sizeDelta = rightPanelRt.sizeDelta = panelSize;
            // The right panel moves left of its anchor by its own width.
            rightPanelRt.anchoredPosition = new Vector2(-xOffset, 0f);
        }
    }
}
