/*
 * Base for an element stacked overhead that caches its active state and vertical offset, so the
 * GameObject and transform are touched only when a value changes. Subclasses supply the height and
 * Clear.
 */
using UnityEngine;

namespace LansaLix
{
    public abstract class OverheadComponent : MonoBehaviour
    {
        public abstract float ComponentHeight { get; }

        protected bool active;
        
        /// <summary>
        /// Null until first assigned; the getter reports 0 meanwhile, and the first assignment
        /// always writes the transform.
        /// </summary>
        protected float? localPositionY;

        private void Awake()
        {
            // Seeds the cache from the real active state; before Awake the cache reads false.
            active = gameObject.activeSelf;
        }

        public abstract void Clear();

        public virtual float? LocalPositionYOverride => null;

        public bool IsActive
        {
            get
            {
                return active;
            }
            set
            {
                if (active != value)
                {
                    active = value;
                    // Toggles the GameObject only on a real change, relying on the cache matching
                    // it.
                    gameObject.SetActive(value);
                }
            }
        }
        
        public float LocalPositionY
        {
            get
            {
                if (!localPositionY.HasValue)
                {
                    return 0.0f;
                }

                return localPositionY.Value;
            }

            set
            {
                if (!localPositionY.HasValue || localPositionY.Value != value)
                {
                    localPositionY = value;
                    // Writing the position also resets local x and z to zero.
                    transform.localPosition = new Vector3(0.0f, value, 0.0f);
                }
            }
        }
    }
}
