/*
 * Drives FxState changes on a bound controller from Timeline clips. ProcessFrame resolves the
 * binding, then walks the inputs and acts only on the one at full weight. When an active clip has
 * not yet fired, earlier clips that are active, unfired and still at time 0 are activated first,
 * in index order, and the current clip last. Each clip's wasActivated flag stops it from firing
 * twice. Interaction states on an interactable controller become visual overrides instead of
 * FxStates.
 */
using LansaLix.Ares;
using UnityEngine;
using UnityEngine.Playables;

namespace LansaLix.Playables {
    public class WorldEntityFxStateMixerBehaviour : PlayableBehaviour {
        /// <summary>
        /// Cached between frames. It is filled in OnBehaviourPlay, or later from playerData when
        /// that left it empty.
        /// </summary>
        private WorldEntityFxStateController trackBinding;

        public override void OnBehaviourPlay(Playable playable, FrameData info) {
            // this can be null when previewing playables using the Timeline window
            trackBinding = info.output.GetUserData() as WorldEntityFxStateController;
        }

        public override void ProcessFrame(Playable playable, FrameData info, object playerData) {
            // The Unity object check is false for null or destroyed bindings, so the playerData
            // fallback also covers a destroyed binding.
            if (!trackBinding) {
                trackBinding = playerData as WorldEntityFxStateController;
            }

            if (!trackBinding) {
                return;
            }

            int inputCount = playable.GetInputCount();
            for (int i = 0; i < inputCount; i++) {
                var clip = (ScriptPlayable<WorldEntityFxStateBehaviour>)playable.GetInput(i);
                var b = clip.GetBehaviour();
                // Clips are not blended, so a weight of exactly 1 marks the clip under the
                // playhead. Inputs at partial or zero weight are skipped.
                if (playable.GetInputWeight(i) == 1.0f) {
                    // Activate / Deactivate FxState based on playable clip's isActive property
                    if (b.isActive) {
                        // Example: when clip 3 first becomes active, clips 0–2 are handled first,
                        // then clip 3. With exclusive activation, clip 3's state is the one left
                        // on.
                        if (!b.wasActivated) {
                            ActivateFxStateClipsInRange(playable, 0, i - 1);
                            ActivateFxState(i, b);
                        }
                    }
                    else {
                        // This has no once-only guard, so it repeats on every frame that the
                        // inactive clip stays at full weight.
                        DeactivateFxState(i, b);
                    }
                }
            }
        }

        /// Preceding clips may have an active FxState state, but that wouldn't have been evaluated before the current clip due to time-skipping.
        /// We're guaranteed at this point that none of the clips before this point will have unique FxState clip in-points.  When this
        /// is the case, we force activation of the FxState regardless of its state.
        private void ActivateFxStateClipsInRange(Playable playable, int firstIndex, int lastIndex) {
            // When the current clip is index 0, lastIndex is -1 and the range is empty.
            if (firstIndex < 0) {
                return;
            }

            if (lastIndex < firstIndex) {
                return;
            }

            for (int i = firstIndex; i <= lastIndex; i++) {
                var clip = (ScriptPlayable<WorldEntityFxStateBehaviour>)playable.GetInput(i);
                var b = clip.GetBehaviour();
                if (b.isActive && !b.wasActivated) {
                    // Only earlier clips still at time 0, which the playhead skipped over, are
                    // forced on here.
                    if (clip.GetPreviousTime() == 0.0) {
                        ActivateFxState(i, b);
                    }
                }
            }
        }

        private void ActivateFxState(int index, WorldEntityFxStateBehaviour input) {
            // The flag is set before any check, so a clip that fails validation below is not
            // retried on later frames.
            input.wasActivated = true;
            
            if (input.interactionState != null) {
                // The interaction path applies only to interactable bindings. Other bindings fall
                // through to plain FxState handling.
                if (trackBinding is WorldInteractableFxStateController worldInteractableFxStateController) {
                    if (!worldInteractableFxStateController.HasFxState(input.interactionState.GetHandle())) {
                        Log.Warning(LogGroups.Gameplay, $"[EntityFxStateTimeline] Bound InteractableFxStateController does not have '{input.interactionState}' slotted for Clip[{index}]:  {trackBinding.gameObject.name} (objID: {trackBinding.gameObject.GetInstanceID()})");
                        return;
                    }

                    if (worldInteractableFxStateController.InteractableController != null) {
                        worldInteractableFxStateController.InteractableController.SetVisualOverrideState(input.interactionState.GetHandle());
                    }
                    // This returns even when no InteractableController is present, so the clip's
                    // FxState is not used.
                    return;
                }
            }
            
            if (input.FxState == FxState.INVALID) {
                Log.Warning(LogGroups.Gameplay, $"[EntityFxStateTimeline] Clip[{index}] has an invalid FxState param:  {trackBinding.gameObject.name} (objID: {trackBinding.gameObject.GetInstanceID()})");
                return;
            }

            if (!trackBinding.HasFxState(input.FxState)) {
                Log.Warning(LogGroups.Gameplay, $"[EntityFxStateTimeline] Bound FxStateController does not have '{input.fxStateName}' slotted for Clip[{index}]:  {trackBinding.gameObject.name} (objID: {trackBinding.gameObject.GetInstanceID()})");
                return;
            }

            trackBinding.ActivateFxState(input.FxState, PredictionId.Invalid, FxStateOption.PersistentActivation | FxStateOption.ExclusiveActivation);
        }

        private void DeactivateFxState(int index, WorldEntityFxStateBehaviour input) {
            // This mirrors activation: interactable bindings clear the visual override, and all
            // other bindings deactivate the FxState.
            if (input.interactionState != null) {
                if (trackBinding is WorldInteractableFxStateController worldInteractableFxStateController) {
                    if (worldInteractableFxStateController.InteractableController != null) {
                        worldInteractableFxStateController.InteractableController.ClearVisualOverrideState();
                    }
                    return;
                }
            }
            
            trackBinding.DeactivateFxState(input.FxState);
        }
    }
}
