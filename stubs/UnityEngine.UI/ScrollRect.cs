// Stand-in for Unity's uGUI ScrollRect and CanvasScaler (UnityEngine.UI): they hold their values;
// the scroll position is kept as set, nothing is laid out or drawn.
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    /// <summary>
    /// The normalized position is stored as given, unclamped, without moving the content.
    /// onValueChanged fires only when a component changes, so setting normalizedPosition may fire
    /// it twice, once per axis.
    /// </summary>
    public class ScrollRect : UIBehaviour
    {
        [Serializable]
        public class ScrollRectEvent : UnityEvent<Vector2> { }

        private RectTransform m_Viewport;
        private Vector2 m_NormalizedPosition;

        protected Bounds m_ContentBounds;

        public RectTransform content { get; set; }
        public bool horizontal { get; set; } = true;
        public bool vertical { get; set; } = true;
        public ScrollRectEvent onValueChanged { get; set; } = new ScrollRectEvent();

        public RectTransform viewport
        {
            get { return m_Viewport; }
            set { m_Viewport = value; }
        }

        protected RectTransform viewRect
        {
            get { return m_Viewport != null ? m_Viewport : transform as RectTransform; }
        }

        public float verticalNormalizedPosition
        {
            get { return m_NormalizedPosition.y; }
            set { SetNormalizedPosition(value, 1); }
        }

        public Vector2 normalizedPosition
        {
            get { return m_NormalizedPosition; }
            set
            {
                SetNormalizedPosition(value.x, 0);
                SetNormalizedPosition(value.y, 1);
            }
        }

        protected virtual void SetNormalizedPosition(float value, int axis)
        {
            Vector2 old = m_NormalizedPosition;
            if (axis == 0)
            {
                m_NormalizedPosition.x = value;
            }
            else
            {
                m_NormalizedPosition.y = value;
            }
            if (old.x != m_NormalizedPosition.x || old.y != m_NormalizedPosition.y)
            {
                onValueChanged.Invoke(m_NormalizedPosition);
            }
        }

        protected virtual void SetContentAnchoredPosition(Vector2 position)
        {
            if (content != null)
            {
                content.anchoredPosition = position;
            }
        }

        public virtual void SetLayoutVertical() { }
    }

    public class CanvasScaler : UIBehaviour
    {
        public float matchWidthOrHeight { get; set; }
    }
}
