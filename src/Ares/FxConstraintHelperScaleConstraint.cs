/*
 * Drives a Unity ScaleConstraint from a location transform that the entity's FX state controller
 * resolves for mappingOption. Binding adds that transform as a source and, if requested, applies a
 * fixed scale offset. A missing location is ignored without any log or hide. Unbinding removes the
 * source.
 */
using System;
using UnityEngine;
using UnityEngine.Animations;

namespace LansaLix.Ares
{
    [AddComponentMenu("FxConstraintHelper Scale Constraint")]
    [RequireComponent(typeof(ScaleConstraint))]
    public class FxConstraintHelperScaleConstraint : FxConstraintHelper
    {
        [Space]
        [Tooltip("")]
        [SerializeField]
        protected bool applyCustomScaleOffset;
        [SerializeField]
        protected Vector3 customScaleOffset;
        
        private ScaleConstraint constraint;
        public override IConstraint Constraint
        {
            get
            {
                if (constraint == null)
                {
                    constraint = GetComponent<ScaleConstraint>();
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
            if (mappingOption == FxConstraintLocationOption.NoLocation)
            {
                return;
            }
            if (viewerFxStateController.TryGetFxConstraintLocation(mappingOption, out Transform location))
            {
                try
                {
                    if(AddSource(location))
                    {
                        // scaleOffset is a single value for the whole constraint, not per source,
                        // and it is set only after AddSource returns true.
                        if (applyCustomScaleOffset && constraint != null)
                        {
                            constraint.scaleOffset = customScaleOffset;
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Exceptions are logged and swallowed, so binding never throws to its caller.
                    Log.Warning(LogGroups.Gameplay, $"[FxConstraintHelper] Exception: {ex}");
                }
            }
        }

        public override void UnbindEntityFxStateController()
        {
            RemoveSource();
        }
    }
}
