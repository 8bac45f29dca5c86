/*
 * Plays a portal's outro and walks player units into the portal. Once spawned, the update loop
 * follows the bound controller's fx states: it waits until Activated and then Opened are no longer
 * active. It then starts a staggered tween for each remote player unit in the party, plus the
 * local player, toward the stored portal centre. It goes idle once no tween is still moving a
 * unit. Binding caches the portal extension, whose icon is bound to timeline tracks and used as
 * the targeting origin; unbinding clears those tracks. If the fx state controller disappears, the
 * effect despawns itself.
 */
using LansaLix.Ares.Networking;
using LansaLix.Playables;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Timeline;

namespace LansaLix.Ares
{
    [AddComponentMenu("FxOutro WorldPortal")]
    public class FxOutroWorldPortal : FxOutro
    {        
        /// <summary>
        /// Order the update loop moves through: Activated, then Opened, then Exit, then Idle. Idle
        /// is the only state that makes IsPlaying false.
        /// </summary>
        public enum InternalState
        {
            Activated,
            Opened,
            Exit,
            Idle,
        }

        #region Public
        /// <summary>
        /// The position is only taken while a portal extension is bound. Otherwise the call has no
        /// effect and the previous centre is kept.
        /// </summary>
        public void SetFxPositionPortalOpened(Vector3 portalOpenedPlacementPosition)
        {
            if (ioControllerExtensionPortal != null)
            {
                portalCenterPosition = portalOpenedPlacementPosition;
            }
        }
        #endregion Public

        private InteractableControllerExtensionPortal ioControllerExtensionPortal { get; set; }

        private InternalState iState;
            
        /// <summary>
        /// Target of every player tween and the point each unit turns to face.
        /// </summary>
        private Vector3 portalCenterPosition = Vector3.zero;

        /// <summary>
        /// One entry per player walked into the portal, in trigger order; cleared on Despawn.
        /// </summary>
        private List<TweenOut> playerOutroTweens = new List<TweenOut>(4);

        /// <summary>
        /// Kept so that unbinding can tell this updater it is leaving the timeline.
        /// </summary>
        private AnimatorUpdater animatorUpdaterBoundToTimeline;

        #region BaseFx Implements

        public override void BindEntityController(WorldInteractableController iactController, FxHandle handle)
        {
            // Only portal extensions are cached; any other extension leaves the field as it was.
            if (iactController.InteractableControllerExtension is InteractableControllerExtensionPortal portalExt)
            {
                ioControllerExtensionPortal = portalExt;
            }
            base.BindEntityController(iactController, handle);
        }

        protected override void BindEntityControllerToTimeline()
        {
            PlayableDirector director = GetValidDirector();
            if (director == null)
            {
                return;
            }

            if (BoundViewerFxStateController != null)
            {
                if (BoundViewerFxStateController is WorldEntityFxStateController)
                {
                    VisualEffectsSystem.TryBindAvailableTrack<WorldEntityFxStateTrack>(director, BoundViewerFxStateController as WorldEntityFxStateController);
                }

                // Add portal icon to timeline
                if (ioControllerExtensionPortal != null && ioControllerExtensionPortal.VisualsPortalIcon != null)
                {
                    // The icon's transform drives the tween track, so the timeline animates the
                    // icon itself.
                    VisualEffectsSystem.TryBindAvailableTrack<TransformTweenExTrack>(director, ioControllerExtensionPortal.VisualsPortalIcon);

                    // support animated vfx in portals
                    AnimatorUpdater animatorUpdater = ioControllerExtensionPortal.VisualsPortalIcon.gameObject.GetComponentInChildren<AnimatorUpdater>(true);
                    if (animatorUpdater != null)
                    {
                        // The updater is only recorded and notified when the animation track
                        // actually accepted its Animator.
                        if (VisualEffectsSystem.TryBindAvailableTrack<AnimationTrack>(director, animatorUpdater.Animator))
                        {
                            animatorUpdaterBoundToTimeline = animatorUpdater;
                            animatorUpdaterBoundToTimeline.OnBindToTimeline();
                        }
                    }
                }
            }
        }

        protected override void UnbindEntityControllerFromTimeline()
        {
            PlayableDirector director = GetValidDirector();
            if (director == null)
            {
                return;
            }

            // remove animator from timeline
            if (animatorUpdaterBoundToTimeline != null)
            {
                // Notified before the track bindings are cleared, so the updater learns it is
                // leaving the timeline while the director is still valid.
                animatorUpdaterBoundToTimeline.OnUnbindFromTimeline();
                animatorUpdaterBoundToTimeline = null;
            }

            // Remove portal icon from timeline
            VisualEffectsSystem.TryClearTrackBindings<WorldEntityFxStateTrack>(director);
            VisualEffectsSystem.TryClearTrackBindings<TransformTweenExTrack>(director);
            VisualEffectsSystem.TryClearTrackBindings<AnimationTrack>(director);
        }

        public override void BindTargetingParams(Vector3 originPosition, Vector3 targetPosition)
        {
            if (ioControllerExtensionPortal != null && ioControllerExtensionPortal.VisualsPortalIcon != null)
            {
                // With a portal icon bound, the icon's position replaces the given origin.
                originPosition = ioControllerExtensionPortal.VisualsPortalIcon.position;
            }

            BindTargetingParamsInternal(originPosition, targetPosition);
        }

        public override bool IsPlaying => iState != InternalState.Idle;

        public override void Spawn(bool isVisible = true)
        {
            base.Spawn(isVisible);
            iState = InternalState.Activated;
        }

        public override void Despawn(bool isVisible = true)
        {
            Log.Info(LogGroups.Gameflow, $"[VfxSystem] Portal OutroFx - Finished Playback: {DebugName} removing from {BoundViewerFxStateController?.DebugName ?? "(null)"} {BoundViewerEntityHandle}");
            // Reset to Activated rather than Idle, so a reused instance starts the sequence over
            // when it is spawned again.
            iState = InternalState.Activated;
            ioControllerExtensionPortal = null;
            playerOutroTweens.Clear();
            base.Despawn(isVisible);
        }

        public override void Play()
        {
            Log.Info(LogGroups.Gameflow, $"[VfxSystem] Portal OutroFx - Begin Playback: {DebugName} attached to {BoundViewerFxStateController?.DebugName ?? "(null)"} {BoundViewerEntityHandle}");
            base.Play();
        }

        public override void VfxSystemUpdateController(VisualEffectsSystem.Components comps, float deltaTime)
        {
            if (BoundViewerFxStateController.IsNullOrDestroyed())
            {
                Log.Info(LogGroups.Gameflow, "[VfxSystem] Portal OutroFx - TERMINATING, no bound portal Interactable for Fx");
                // Without a state controller no state can change, so the outro despawns instead of
                // waiting forever.
                Despawn(true);
                return;
            }

            switch (iState)
            {
                case InternalState.Activated:
                    if (!BoundViewerFxStateController.IsFxStateActive(FxState.Activated))
                    {
                        iState = InternalState.Opened;
                    }
                    break;
                case InternalState.Opened:
                    if (!BoundViewerFxStateController.IsFxStateActive(FxState.Opened))
                    {
                        iState = InternalState.Exit;
                        // Tweens and player outro states start only after the portal has finished
                        // opening.
                        TriggerPlayerOutros(comps);
                        Log.Info(LogGroups.Gameflow, $"[VfxSystem] Portal OutroFx - Begin Sequencing Player Outros: " + BoundViewerFxStateController.DebugName);
                    }
                    break;
                case InternalState.Exit:
                    // The sequence ends once a frame passes with no tween moving a unit.
                    if (!ProcessingPlayerOutros(comps, deltaTime))
                    {
                        iState = InternalState.Idle;
                        Log.Info(LogGroups.Gameflow, "[VfxSystem] Portal OutroFx - Finished Sequencing Player Outros: " + BoundViewerFxStateController.DebugName);
                    }
                    break;
            }
        }

        private void TriggerPlayerOutros(VisualEffectsSystem.Components comps)
        {
            const float distance = 6f;
            const float moveSpeed = 1.5f;
            float timeDelta;
            float maxAdditionalTimeDelta = 0;

            float totalMovementTime = 0;
            // Solo parties skip the remote-player pass; only the local player is moved.
            if (comps.partySystemRo.IsInSoloParty() == false)
            {
                if (comps.viewersDb.TryGetViewers(out IList<IDataViewerUnitRemotePlayer> dataOtherPlayerUnits))
                {
                    foreach (IDataViewerUnitRemotePlayer otherPlayerUnit in dataOtherPlayerUnits)
                    {
                        // Only remote players found among the party members are walked in.
                        if (PartyMemberHelper.Find(comps.partySystemRo.Members, otherPlayerUnit.EntityHandle, comps.unitCombatDbRo) != null)
                        {
                            if (otherPlayerUnit as WorldUnitController is WorldUnitController remotePlayerUnitController)
                            {
                                remotePlayerUnitController.SetUnitRotationToFaceForCutscene(portalCenterPosition);

                                Vector3 playerPosition = remotePlayerUnitController.transform.position;

                                // Travel time is proportional to distance: 4 units away gives 4 /
                                // 6 * 1.5 = 1.0 second.
                                timeDelta = (portalCenterPosition - playerPosition).magnitude / distance * moveSpeed;
                                
                                maxAdditionalTimeDelta = totalMovementTime + timeDelta;

                                playerOutroTweens.Add(new TweenOut(remotePlayerUnitController.EntityHandle, playerPosition, timeDelta));
                                // Each player's outro state starts at 80% of their cumulative
                                // start time plus their own travel time.
                                VisualEffectsSystem.UpdateHandler_TriggerPlayerOutroFxState(remotePlayerUnitController, PredictionId.Invalid,
                                                                                            (0.8f * maxAdditionalTimeDelta),
                                                                                            comps, false);
                                // Later players are offset by 30% of each earlier travel time.
                                // With times 2, 3 and then the local player at 1: the delays are
                                // 0.8*2 = 1.6, 0.8*(0.6+3) = 2.88 and 0.8*(1.5+1) = 2.0.
                                totalMovementTime += (0.3f * timeDelta);
                            }
                        }
                    }
                }
            }
            // Move local player
            {
                // The local player always goes last, taking the offset built up by the party
                // members before it.
                WorldUnitController localPlayerUnitController = comps.entitiesSystem.GetWorldUnitController(comps.networkSystemRo.LocalEntityHandleInWorld);
                if (localPlayerUnitController != null)
                {
                    localPlayerUnitController.SetUnitRotationToFaceForCutscene(portalCenterPosition);

                    Vector3 playerPosition = localPlayerUnitController.transform.position;

                    timeDelta = (portalCenterPosition - playerPosition).magnitude / distance * moveSpeed;

                    maxAdditionalTimeDelta = totalMovementTime + timeDelta;

                    playerOutroTweens.Add(new TweenOut(localPlayerUnitController.EntityHandle, playerPosition, timeDelta));
                    VisualEffectsSystem.UpdateHandler_TriggerPlayerOutroFxState(localPlayerUnitController,
                                                                                PredictionId.Invalid,
                                                                                (0.8f * maxAdditionalTimeDelta),
                                                                                comps, false);
                }
            }
        }

        private bool ProcessingPlayerOutros(VisualEffectsSystem.Components comps, float deltaTime)
        {
            bool foundActiveTween = false;
            for (int i = 0; i < playerOutroTweens.Count; ++i)
            {
                TweenOut playerOutroTween = playerOutroTweens[i];
                if (playerOutroTween.arrived == false)
                {
                    // A tween whose unit no longer exists is skipped and does not count as active.
                    WorldUnitController worldUnitController = comps.entitiesSystem.GetWorldUnitController(playerOutroTween.handle);
                    if (worldUnitController != null)
                    {
                        foundActiveTween = true;

                        Vector3 newPos = playerOutroTween.UpdatePosition(CoreTween.CubicEaseInOut, portalCenterPosition, deltaTime);
                        worldUnitController.SetUnitWorldPositionForCutscene(newPos.ToFixVec2());

                        if (playerOutroTween.IsCompleted() == false)
                        {
                            // While this tween is under 30% done, later tweens are not advanced
                            // this frame. That is what staggers the walk into the portal.
                            if (playerOutroTween.tweener.GetPercentCompleted() < 0.3f) 
                            {
                                break;
                            }
                        }
                        else
                        {
                            // Arrived tweens are skipped on later frames, letting the loop reach
                            // the ones behind them.
                            playerOutroTween.arrived = true;
                        }
                    }
                }
            }

            return foundActiveTween;
        }
        #endregion BaseFx Implements
    }
}
