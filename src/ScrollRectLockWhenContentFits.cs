/*
 * A ScrollRect that locks itself when its content fits the viewport. After each vertical layout
 * pass it decides whether scrolling is allowed, ignores content moves while locked, and turns an
 * optional viewport mask on or off to match.
 */
using UnityEngine;
using UnityEngine.UI;

namespace LansaLix
{
    public class ScrollRectLockWhenContentFits : ScrollRect
    {
        [SerializeField]
        private MonoBehaviour viewportMaskToDisableWhenLocked = null;
        
        private bool canScroll = false;

        public override void SetLayoutVertical()
        {
            base.SetLayoutVertical();

            const float rounding = 0.01f;
            // Scrolling is allowed only if an enabled axis has content larger than the viewport by
            // more than 0.01, which keeps float rounding from unlocking it.
            canScroll = (horizontal && m_ContentBounds.size.x > (viewRect.rect.size.x + rounding)) ||
                        (vertical && m_ContentBounds.size.y > (viewRect.rect.size.y + rounding));

            // The mask is toggled only in Play mode.
            if (viewportMaskToDisableWhenLocked && Application.isPlaying)
            {
                viewportMaskToDisableWhenLocked.enabled = canScroll;
            }
        }

        protected override void SetContentAnchoredPosition(Vector2 position)
        {
            // While locked, position changes from dragging or inertia are dropped.
            if (canScroll)
            {
                base.SetContentAnchoredPosition(position);
            }
        }
    }
}
