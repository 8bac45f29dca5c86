/*
 * Extends FxController with the ability lifecycle. Spawn and Despawn act only when the spawned
 * state would change. They hook the director's stopped event, and on despawn they reset both
 * directors to normal speed, drop the coordinator and clear the sync flag before the base
 * teardown. Play clears the fire and impact flags that the marker callbacks later raise, then
 * calls the OnAbilityCastPlay hook. Target binding turns the origin and target positions into a
 * facing rotation and copies the target info into an object the instance owns. GetAllMarkers
 * flattens the markers of nested timelines into the parent timeline's time.
 */
using System.Collections.Generic;
using LansaLix.Ares.SharedSOs;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Serialization;
using UnityEngine.Timeline;

namespace LansaLix.Ares {
    [AddComponentMenu("")]
    public class FxAbility : FxController {
        [Space]
        [SerializeField]
        [Tooltip("Controls how the VfxSystem will manage the lifetime of this effect")]
        private FxDespawnMode defaultDespawnMode;

        public FxDespawnMode DefaultDespawnMode => defaultDespawnMode;

        /// <summary>
        /// Set by BindAbilityCoordinator and cleared on despawn and on VFX deinit. Impact markers
        /// are forwarded to it while it is bound.
        /// </summary>
        protected FxAbilityCoordinator abilityCoordinator;

        public FxAbilityCoordinator AbilityCoordinator => abilityCoordinator;

        public LansaLix.Ares.SharedSOs.TargetInfo FxTargetingInfo => targetingInfo;

        /// <summary>
        /// Allocated once per instance and filled by CopyTo on each bind, so the reference that
        /// FxTargetingInfo returns stays the same across binds.
        /// </summary>
        protected LansaLix.Ares.SharedSOs.TargetInfo targetingInfo = new ();


        /// <summary>
        /// Set by SynchronizeInternal and cleared only in DespawnAbilityInternal.
        /// </summary>
        public bool IsSynchronized { set; get; } = false;

        public bool ReceivedFireMarkerEvent { set; get; } = false;

        public bool ReceivedImpactMarkerEvent { set; get; } = false;

        public int TrackedStatusEffectStackCount { set; get; } = 0;

        public double TimelineClipDuration { set; get; } = 1.0;

        /// <summary>
        /// The base version ignores the scheduling request, and SynchronizeInternal ignores the
        /// animation type and tag, so this only raises IsSynchronized.
        /// </summary>
        public virtual void SynchronizePlaybackSpeed(AbilityAnimationType animationType = AbilityAnimationType.MeleeAttack,
            string animationTag = "", EventOrchestrationSystem.State.IScheduleRequest scheduling = null) {
            SynchronizeInternal(animationType, animationTag);
        }

        protected void SynchronizeInternal(AbilityAnimationType animationType, string animationTag) {
            IsSynchronized = true;
        }

        //Sync the playback rate of effect timelines with rate of animation
        protected void SetPlaybackSpeed(PlayableDirector director, double speed) {
            // A speed of zero or below is ignored and leaves the current rate unchanged. Before
            // the director has built a valid graph the call does nothing. Only root playable 0 is
            // changed.
            if (director != null && director.playableAsset != null && speed > 0) {
                if (director.playableGraph.IsValid()) {
                    PlayableExtensions.SetSpeed(director.playableGraph.GetRootPlayable(0), speed);
                }
            }
        }

        //Put back to normal playback rate
        protected void ResetPlaybackSpeed(PlayableDirector director) {
            // Uses the same guards as SetPlaybackSpeed except the speed check, and sets the rate
            // back to 1.0.
            if (director != null && director.playableAsset != null) {
                if (director.playableGraph.IsValid()) {
                    PlayableExtensions.SetSpeed(director.playableGraph.GetRootPlayable(0), 1.0);
                }
            }
        }

        public virtual void OnParamBindingComplete(VisualEffectsSystem.Components comps) {
        }

        public virtual void OnAbilityCastPlay() {
        }

        public virtual void OnNotifyTimelineMarker(Playable origin, INotification notification, object context) {
        }

        public virtual void OnTimelineFireMarker() {
            OnTimelineFireMarkerInternal();
        }

        protected void OnTimelineFireMarkerInternal() {
            ReceivedFireMarkerEvent = true;
        }

        public virtual void OnAnimImpactMarker() {
            OnAnimImpactMarkerInternal();
        }

        protected void OnAnimImpactMarkerInternal() {
            // Raises the flag first, then forwards to the coordinator if one is bound. With no
            // coordinator bound, only the flag changes.
            ReceivedImpactMarkerEvent = true;
            AbilityCoordinator?.OnAnimImpactMarker();
        }

        public virtual void OnProjectileArrived(FxProjectile projectile) {
        }

        /// <summary>
        /// Appends to markers without clearing it, so callers pass an empty list. The director must
        /// be non-null. Top-level markers keep their own time. For each ControlTrack clip whose
        /// source object has a PlayableDirector, the child's markers are gathered recursively and
        /// mapped into this timeline's time. Example: with clip start 2, clipIn 0.5, timeScale 2
        /// and end 3, a child marker at 1.5 maps to (1.5-0.5)/2+2 = 2.5 and is kept, while one at
        /// 0.2 maps to 1.85, before the start, and is dropped.
        /// </summary>
        protected void GetAllMarkers(PlayableDirector director, List<FxGlobalMarker> markers) {
            var timeline = director.playableAsset as TimelineAsset;
            if (timeline == null) return;

            if (timeline.markerTrack != null) {
                foreach (var marker in timeline.markerTrack.GetMarkers()) {
                    markers.Add(new FxGlobalMarker() {
                        marker = marker,
                        time = marker.time,
                    });
                }
            }

            foreach (var track in timeline.GetOutputTracks()) {
                if (track is ControlTrack) {
                    foreach (var clip in track.GetClips()) {
                        // The clip's exposed reference is resolved against this director. An
                        // unresolved object, or one without a PlayableDirector, is skipped.
                        GameObject controlledObject = ((ControlPlayableAsset)clip.asset).sourceGameObject.Resolve(director);
                        if (controlledObject == null) continue;
                        PlayableDirector controlledVisualEffect = controlledObject.GetComponent<PlayableDirector>();
                        if (controlledVisualEffect == null) continue;

                        var childMarkers = new List<FxGlobalMarker>();
                        GetAllMarkers(controlledVisualEffect, childMarkers);

                        foreach (var childLocalMarker in childMarkers) {
                            double nestedClipTime = ((childLocalMarker.time - clip.clipIn) / clip.timeScale) + clip.start;
                            // Only times inside the half-open window [start, end) are kept, so a
                            // marker landing exactly on clip.end is dropped.
                            if (nestedClipTime < clip.start || nestedClipTime >= clip.end) continue;
                            markers.Add(new FxGlobalMarker() {
                                marker = childLocalMarker.marker,
                                time = nestedClipTime,
                            });
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Searches only the top-level marker track, not nested timelines, and returns the first
        /// marker of type T. With a null director, an asset that is not a timeline, or no match,
        /// marker becomes FxMarker.Empty and the result is false.
        /// </summary>
        protected bool GetMarker<T>(PlayableDirector director, out IMarker marker) where T : IMarker {
            if (director != null) {
                var timeline = director.playableAsset as TimelineAsset;
                if (timeline != null && timeline.markerTrack != null) {
                    foreach (IMarker m in timeline.markerTrack.GetMarkers()) {
                        if (m is T) {
                            marker = m;
                            return true;
                        }
                    }
                }
            }

            marker = FxMarker.Empty;
            return false;
        }


        private void OnPlayableDirectorStopped(PlayableDirector director) { }

        public void BindAbilityCoordinator(FxAbilityCoordinator coordinator) {
            abilityCoordinator = coordinator;
        }

        public void UnbindAbilityCoordinator() {
            abilityCoordinator = null;
        }

        public virtual void BindAbilityTargetParams(Vector3 abilityOriginPosition, Vector3 abilityTargetPosition,
            LansaLix.Ares.SharedSOs.TargetInfo.IReadonly targetInfo, VisualEffectsSystem.AbilityPlayedInfo.TargetUnitInfo targetedUnitData) {
            // Faces from the origin toward the target with world up. When the two points coincide,
            // the direction is the zero vector. This base version does not use targetedUnitData.
            var rotToTargetingPos = Quaternion.LookRotation((abilityTargetPosition - abilityOriginPosition).normalized, Vector3.up);
            BindAbilityTargetParamsInternal(abilityOriginPosition, abilityTargetPosition, rotToTargetingPos, targetInfo);
        }

        protected void BindAbilityTargetParamsInternal(Vector3 abilityOriginPosition, Vector3 abilityTargetPosition,
            Quaternion rotToTargetingPos, LansaLix.Ares.SharedSOs.TargetInfo.IReadonly targetInfo) {
            // The order is: bind the positions, set the rotation, then copy the target info into
            // the instance's own object. Last, a set attachment transform replaces the targeting
            // origin.
            BindTargetingParamsInternal(abilityOriginPosition, abilityTargetPosition);
            SetFxRotation(rotToTargetingPos);

            targetInfo.CopyTo(FxTargetingInfo);

            if (FxControllerAttachmentTransform != null) {
                TargetingTransformOrigin = FxControllerAttachmentTransform;
            }
        }

        public override void Spawn(bool isVisible = true) {
            // The IsSpawned guard keeps repeated calls from subscribing the stopped handler twice.
            if (!IsSpawned) {
                SpawnAbilityInternal(isVisible);
            }
        }

        protected void SpawnAbilityInternal(bool isVisible) {
            SpawnInternal(isVisible);
            if (Director != null) {
                // Subscribed after SpawnInternal and removed in DespawnAbilityInternal, which
                // keeps one subscription per spawn.
                Director.stopped += OnPlayableDirectorStopped;
            }
        }

        public override void Despawn(bool isVisible = true) {
            if (IsSpawned) {
                DespawnAbilityInternal(isVisible);
            }
        }

        protected void DespawnAbilityInternal(bool isVisible) {
            // The speed resets, coordinator release, handler removal and sync flag reset all run
            // before DespawnInternal.
            ResetPlaybackSpeed(Director);
            ResetPlaybackSpeed(OverrideDirector);
            UnbindAbilityCoordinator();

            if (Director != null) {
                Director.stopped -= OnPlayableDirectorStopped;
            }

            IsSynchronized = false;

            DespawnInternal(isVisible);
        }

        public override void Play() {
            PlayAbilityInternal();
        }

        protected void PlayAbilityInternal() {
            PlayInternal();
            // The marker flags are cleared after PlayInternal and before OnAbilityCastPlay, so
            // overrides of that hook see both flags as false.
            ReceivedFireMarkerEvent = false;
            ReceivedImpactMarkerEvent = false;
            OnAbilityCastPlay();
        }

        public override void Stop() {
            // Stop does nothing unless the effect is playing.
            if (IsPlaying) {
                StopInternal();
            }
        }

        public override void VfxSystemInitController(VisualEffectsSystem.State.IFxRequest fxRequest = null,
            VisualEffectsSystem.Components comps = null) {
            OnVfxSystemInitAbilityInternal(fxRequest, comps);
        }

        protected void OnVfxSystemInitAbilityInternal(VisualEffectsSystem.State.IFxRequest fxRequest,
            VisualEffectsSystem.Components comps, OnCreateBehavior behavior = OnCreateBehavior.TrackChildParticleSystems) {
            // Runs the base init once; later calls are skipped while IsVfxInitialized holds. By
            // default, child particle systems are tracked.
            if (!IsVfxInitialized) {
                OnVfxSystemInitInternal(fxRequest, comps, behavior);
            }
        }

        public override void VfxSystemDeinitController() {
            // The coordinator is released before the base deinit runs.
            UnbindAbilityCoordinator();
            OnVfxSystemDeinitInternal();
        }

        public override void VfxSystemUpdateController(VisualEffectsSystem.Components comps, float deltaTime) {
            VfxSystemUpdateAbilityControllerInternal(comps, deltaTime);
        }

        protected void VfxSystemUpdateAbilityControllerInternal(VisualEffectsSystem.Components comps, float deltaTime) {
            VfxSystemUpdateControllerInternal(comps, deltaTime);
        }
    }
}
