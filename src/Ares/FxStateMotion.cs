/*
 * Turns fx states on and off from the animation clips a unit starts. When a clip begins, through
 * the clip-started callback or through an animator state start for a non-looping clip, the fx
 * state listed for that clip is activated persistently and exclusively. A clip that is not in the
 * list deactivates every fx state. Binding registers this effect's handle as the viewer
 * controller's motion fx instance. Unbinding replaces it with FxHandle.Invalid unless that
 * controller is already gone.
 */
using UnityEngine;

namespace LansaLix.Ares
{
    [AddComponentMenu("FxState Motion")]
    public class FxStateMotion : FxStateController
    {
        //
        //  NOTE - this uses Animation ID changes to determine what particle systems to turn on/off
        //
        [SerializeField]
        FxStateChangeListAnimIDs fxStateChangeListAnimIDs = new FxStateChangeListAnimIDs();

        #region IFxState
        public override IFxStateChangeList FxStateChangeList => fxStateChangeListAnimIDs;
        #endregion

        #region IFxStateController
        public override void BindEntityFxStateController(IDataViewerFxStateController viewerFxStateController, FxHandle handle)
        {
            BindEntityFxStateControllerInternal(viewerFxStateController);

            // Registration comes after the internal bind and uses the handle passed in.
            viewerFxStateController.RegisterMotionFxInstance(handle);
        }

        public override void UnbindEntityController()
        {
            // Skips clearing the registration when the viewer controller is null or destroyed,
            // then unbinds as usual.
            if(BoundViewerFxStateController.IsNullOrDestroyed() == false)
            {
                BoundViewerFxStateController.RegisterMotionFxInstance(FxHandle.Invalid);
            }

            UnbindEntityControllerInternal();
        }

        public override void OnAnimationServiceInitialized()
        {
        }

        public override void OnAnimationServiceDeinitialized()
        {
        }

        /// <summary>
        /// Called when the clip service starts a clip. A listed clip that is already active is
        /// ignored, so repeated starts of the same clip do not re-activate it.
        /// </summary>
        public override void OnAnimationServiceClipStarted(AnimationClip clip)
        {
            if(fxStateChangeListAnimIDs.HasFxState(clip) == true)
            {
                if (fxStateChangeListAnimIDs.IsFxStateActive(clip) == true)
                {
                    // Already active in this same state, so ignore for now
                    return;
                }

                // Exclusive activation is requested together with persistent activation for the
                // matched state.
                fxStateChangeListAnimIDs.ActivateFxState(clip, PredictionId.Invalid, FxStateOption.PersistentActivation | FxStateOption.ExclusiveActivation);
            }
            else
            {
                // A clip without an fx state clears all fx states, so unlisted motions show no
                // motion effects.
                fxStateChangeListAnimIDs.DeactivateAllFxStates();
            }
        }

        public override void OnAnimationServiceClipFinished(string stateName, AnimationClip clip)
        {
        }

        /// <summary>
        /// Same matching as OnAnimationServiceClipStarted, but only for non-looping clips. A looped
        /// state start changes nothing.
        /// </summary>
        public override void OnAnimationServiceAnimatorStateStarted(int stateShortNameHash, int stateFullPathHash, AnimationClip clip, bool looped)
        {
            //
            //  NOTE - only reacts to clip registration changes for non-looping clips
            //
            if (looped == false)
            {
                if (fxStateChangeListAnimIDs.HasFxState(clip) == true)
                {
                    if (fxStateChangeListAnimIDs.IsFxStateActive(clip) == true)
                    {
                        // Already active in this same state, so ignore for now
                        return;
                    }

                    fxStateChangeListAnimIDs.ActivateFxState(clip, PredictionId.Invalid, FxStateOption.PersistentActivation | FxStateOption.ExclusiveActivation);
                }
                else
                {
                    fxStateChangeListAnimIDs.DeactivateAllFxStates();
                }
            }
        }
        #endregion
    }
}
