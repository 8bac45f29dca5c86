/*
 * Pins this GameObject to a location transform, taken from the entity's FX state controller,
 * through a Unity ParentConstraint, optionally adding custom position and rotation offsets.
 * Binding resolves the transform for mappingOption, activates the object and adds the transform as
 * a constraint source. Offsets are written only when AddSource reports success. A missing location
 * either deactivates the object or logs a warning. Unbinding removes the source again.
 */
using System;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.Animations;

namespace LansaLix.Ares
{
    [AddComponentMenu("FxConstraintHelper Parent Constraint")]
    [RequireComponent(typeof(ParentConstraint))]
    public class FxConstraintHelperParentConstraint : FxConstraintHelper
    {
        /// <summary>
        /// When false, a missing mapping leaves the object's active state unchanged and logs a
        /// warning instead.
        /// </summary>
        [Tooltip("If the mapping does not exist on the target Entity, optionally hide the GameObject this component is attached to when this effect is spawned")]
        [Space]
        [SerializeField]
        protected bool hideIfMappingNotFound;
        
        [Space]
        [Tooltip("")]
        [SerializeField]
        protected bool applyCustomPositionOffset;
        [SerializeField]
        protected Vector3 customPositionOffset;
        
        [Tooltip("")]
        [Space]
        [SerializeField]
        protected bool applyCustomRotationOffset;
        [SerializeField]
        protected Vector3 customRotationOffset;
        
        [CanBeNull] 
        private ParentConstraint constraint;
        /// <summary>
        /// The component is fetched on first access and cached. Unity's null check also treats a
        /// destroyed component as null, so it is looked up again after destruction.
        /// </summary>
        public override IConstraint Constraint
        {
            get
            {
                if (constraint == null)
                {
                    constraint = GetComponent<ParentConstraint>();
                }
                return constraint;
            }
        }

        public override void BindEntityFxStateController(IDataViewerFxStateController viewerFxStateController, FxHandle handle)
        {
            if (Constraint == null)
            {
                return;
            }
            // NoLocation means there is nothing to resolve, so the object is neither activated nor
            // hidden.
            if (mappingOption == FxConstraintLocationOption.NoLocation)
            {
                return;
            }
            if (viewerFxStateController.TryGetFxConstraintLocation(mappingOption, out Transform location))
            {
                // The object is activated before the source is added, so an object hidden by an
                // earlier failed bind becomes visible again.
                gameObject.SetActive(true);
                try
                {
                    // The offsets are written to source slot 0 only after AddSource returns true.
                    if (AddSource(location))
                    {
                        if (applyCustomPositionOffset)
                        {
                            // The backing field is used here because the Constraint getter at the
                            // top of the method has already populated it.
                            constraint?.SetTranslationOffset(0, customPositionOffset);
                        }
                        if (applyCustomRotationOffset)
                        {
                            constraint?.SetRotationOffset(0, customRotationOffset);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Exceptions are logged rather than rethrown, so the object stays active even
                    // if adding the source fails.
                    Log.Warning(LogGroups.Gameplay, $"[FxConstraintHelper] Exception: {ex}");
                }
            }
            else
            {
                if (hideIfMappingNotFound)
                {
                    gameObject.SetActive(false);
                }
                else
                {
                    Log.Warning(LogGroups.Engine, $"[VfxSystem] Rig for '{viewerFxStateController.DebugName}' model has no '{mappingOption}' location marker, VFX GameObject '{this.gameObject.name}' may be detached or positioned incorrectly");
                }
            }
        }

        public override void UnbindEntityFxStateController()
        {
            RemoveSource();
        }
    }
}
