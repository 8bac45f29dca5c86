/*
 * Scrolls a ScrollRect vertically just far enough to bring a child fully into the viewport.
 * Normally this happens only while a gamepad is in use.
 */
using UnityEngine.UI;
using UnityEngine;

namespace LansaLix
{
    public static class ScrollRectExtensions
    {
        /// <summary>
        /// Content moves only when the child sticks out of the view. Example: viewport 400, child
        /// height 100, pivot 0.5, displacement 700 and offset 100 give viewPosition 600 &gt; 350.
        /// The offset becomes 700 - 400 + 50 = 350, which puts the child's bottom edge on the
        /// viewport's bottom. yPositionOffset is added in that branch and subtracted in the other,
        /// and x is never changed.
        /// </summary>
        public static void FrameElementInViewportForGamepad(this ScrollRect scrollRect, RectTransform child, float yPositionOffset = 0, bool allowNonGamepad = false)
        {
            if (!NavigationHelper.IsUsingGamepad && !allowNonGamepad)
            {
                return;
            }

            Vector2 contentOffset = scrollRect.content.anchoredPosition;
            // Content and child move together, so this difference stays the same as the content
            // scrolls; that is why it can be used to set the new offset directly.
            Vector2 elementDisplacement = scrollRect.transform.InverseTransformPoint(scrollRect.content.position)
                - scrollRect.transform.InverseTransformPoint(child.position);

            float viewPosition = elementDisplacement.y - contentOffset.y;
            float childHeight = child.rect.height;

            Vector2 titleCardOffset = new Vector2(0.0f, yPositionOffset);

            if (viewPosition > scrollRect.viewport.rect.height - (childHeight * child.pivot.y))
            {
                contentOffset.y = elementDisplacement.y;
                contentOffset.y -= scrollRect.viewport.rect.height;
                contentOffset.y += (childHeight * child.pivot.y);

                scrollRect.content.anchoredPosition = contentOffset + titleCardOffset;
            }
            else if (viewPosition < (childHeight * (1.0f - child.pivot.y)))
            {
                contentOffset.y = elementDisplacement.y - (childHeight * (1.0f - child.pivot.y));
                scrollRect.content.anchoredPosition = contentOffset - titleCardOffset;
            }
        }
    }
}
