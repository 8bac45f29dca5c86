using System.Text;
using UnityEngine;

namespace LansaLix
{
    /// <summary>
    /// One section of a tooltip (title, description, upgrades, ...). The tooltip turns the
    /// sections on and off and stacks them by PreferredHeight.
    /// </summary>
    [RequireComponent(typeof(RectTransform))]
    public abstract class BaseTooltipArea : MonoBehaviour, ITooltipArea
    {
        /// <summary>
        /// Scratch builder for the section's texts; clear it after use.
        /// </summary>
        protected readonly StringBuilder sb = new StringBuilder(256);

        private RectTransform _rt;

        protected RectTransform rt
        {
            get
            {
                if (_rt == null)
                {
                    _rt = (RectTransform)transform;
                }
                return _rt;
            }
        }

        public RectTransform RectTransform => rt;

        public virtual bool IsEmpty => false;

        public abstract float PreferredHeight { get; }

        public abstract TooltipDashUI.HeaderType HeaderType { get; }

        public virtual void SetActiveArea(bool isActive)
        {
            gameObject.SetActive(isActive);
        }
    }
}
