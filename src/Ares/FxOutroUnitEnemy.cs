/*
 * Drives an enemy unit's outro effect as a per-frame state machine advanced by
 * VfxSystemUpdateController. Play gives the puddle a random yaw and scale, then takes one of two
 * paths: a death outro activates the Died state, waits for the bound unit's Rigidbody to start
 * moving and then to settle, and keeps the effect on the body's ground position; any other outro
 * activates the Outro state, waits for it to end and can send the unit fleeing. Both paths restart
 * the director from time zero in FadingToInk. When nothing is playing, the fx states are
 * deactivated and the unit is unbound. If the bound controller is lost, CheckBindingIntegrity
 * resets everything.
 */
using UnityEngine;
using UnityEngine.Playables;

namespace LansaLix.Ares
{
    [AddComponentMenu("FxOutro Unit Enemy")]
    public class FxOutroUnitEnemy : FxOutro
    {
        /// <summary>
        /// Update steps through these in order. Spawn sets Spawned, and Play picks
        /// WaitingForRagdollToStart or WaitingForOutroFxState. Both paths end in FadingToInk and
        /// then NONE. Spawned and NONE do nothing per frame.
        /// </summary>
        public enum InternalState
        {
            NONE,
            Spawned,
            WaitingForRagdollToStart,
            WaitingForRagdollToFinish,
            WaitingForOutroFxState,
            FadingToInk,
        }

        /// <summary>
        /// Only read on the non-death path, when the Outro state ends.
        /// </summary>
        [SerializeField] private bool canFlee = false;
        /// <summary>
        /// Percent of full size. Play divides a random value between min and max by 100 and applies
        /// it to the X and Z scale, so min 50 and max 100 can give 75, which becomes 0.75.
        /// </summary>
        [SerializeField, Range(0f, 100f)] private float splatScalePercentMin = 100f;
        [SerializeField, Range(0f, 100f)] private float splatScalePercentMax = 100f;
        [SerializeField, Tooltip("Puddle visual placed under victim (REQUIRED)"), AssertNotNull, Space()]
        private Transform splat = null;

        private const float splatScalePercentDefault = 100.0f;
        /// <summary>
        /// Current step of the outro; read and advanced once per frame by
        /// VfxSystemUpdateController.
        /// </summary>
        private InternalState internalSeq = InternalState.NONE;

        /// <summary>
        /// Caps how long the death path waits for the ragdoll to start moving (0.1 seconds, set in
        /// Play).
        /// </summary>
        private ExpirationTimer waitForRagdollStart = new ExpirationTimer(useRealTime:false, minTimeBetween:-1f);
        /// <summary>
        /// Caps how long the death path waits for the ragdoll to settle (3 seconds, set when the
        /// start wait ends).
        /// </summary>
        private ExpirationTimer waitForRagdollEnd = new ExpirationTimer(useRealTime: false, minTimeBetween: -1f);

        /// <summary>
        /// Single tween reused for the flee move: started by TriggerFleeingSequence, advanced by
        /// ProcessFleeingSequence.
        /// </summary>
        private FxOutro.TweenOut tweenOut = new FxOutro.TweenOut();
        /// <summary>
        /// First Rigidbody found under the bound unit; set on bind and cleared on unbind and
        /// deinit, so every use checks for null.
        /// </summary>
        private Rigidbody boundRigidBody = null;

        /// <summary>
        /// Set from TriggerFleeingSequence's result; FadingToInk only advances the flee tween while
        /// this is true.
        /// </summary>
        private bool isFleeing = false;
        private Vector3 fleeToPosition = Vector3.zero;

        /// <summary>
        /// Puts the effect and its audio on the ragdoll's X and Z with Y forced to 0, so a body at
        /// (2, 1.5, 4) places the effect at (2, 0, 4). Does nothing once the Rigidbody is unbound.
        /// </summary>
        private void SnapPositionToRagdoll()
        {
            if (boundRigidBody != null)
            {
                Vector3 vfxPosition = new Vector3(boundRigidBody.position.x, 0.0f, boundRigidBody.position.z);
                AudioEventPosition = vfxPosition;
                SetFxPosition(vfxPosition);
            }
        }

        /// <summary>
        /// Something bad happened, nuke the FX move no state anchored
        /// </summary>
        /// <returns>whether or not this is a valid FX to continue management of</returns>
        private bool CheckBindingIntegrity()
        {
            // A lost controller stops the director and unbinds. UnbindEntityController also clears
            // boundRigidBody, so a later SnapPositionToRagdoll in the same frame does nothing.
            // Returning false makes the callers skip their step.
            if (BoundUnitController == null)
            {
                // If this outro has a bound controller, then it has a ragdoll
                // possibility attached to it and needs to be protected if
                // the controller is destroyed (probably because it died).
                GetValidDirector()?.Stop();
                UnbindEntityController();

                internalSeq = InternalState.NONE;
                return false;
            }

            return true;
        }

        private bool TriggerFleeingSequence(VisualEffectsSystem.Components comps)
        {
            // Without a unit there is nothing to move, so fleeing is reported as not started.
            if (BoundUnitController == null)
            {
                return false;
            }

            const float fleeDistance = 6f;
            const float moveSpeed = 2.5f;

            Vector3 selfPos = BoundUnitController.transform.position;
            Vector3 combatZoneCenter = selfPos;
            // Fleeing needs the local entity to have a combat entry. The point to flee from is the
            // combat zone's position, else the local player's position, else the unit's own
            // position.
            if (comps.unitCombatDbRo.GetHasEntity(comps.networkSystemRo.LocalEntityHandleInWorld))
            {
                EntityHandle combatZoneEntityHandle = comps.unitCombatDbRo.GetCombatZoneEntityHandle(comps.networkSystemRo.LocalEntityHandleInWorld);
                if (comps.viewersDb.TryGetViewer(combatZoneEntityHandle, out IDataViewerEntityTransform combatZoneTransform))
                {
                    combatZoneCenter = combatZoneTransform.GetEntityWorldPosition().ToVector3();
                }
                else if (comps.viewersDb.TryGetViewer(comps.networkSystemRo.LocalEntityHandleInWorld, out IDataViewerEntityTransform localPlayerTransform))
                {
                    combatZoneCenter = localPlayerTransform.GetEntityWorldPosition().ToVector3();
                }

                // If the centre equals the unit's position, the normalized direction is zero, so
                // the target stays at selfPos.
                Vector3 directionFromCombatZoneCenter = (selfPos - combatZoneCenter).normalized;
                fleeToPosition = selfPos + (fleeDistance * directionFromCombatZoneCenter);

                // Duration grows with the distance to the centre: a unit 3 units away takes 3 / 6
                // * 2.5 = 1.25 seconds.
                float timeDelta = (combatZoneCenter - selfPos).magnitude / fleeDistance * moveSpeed;
                tweenOut.Set(BoundViewerEntityHandle, selfPos, timeDelta);

                // The unit turns to face where it will run before the tween starts.
                BoundUnitController.SetUnitRotationToFaceForCutscene(fleeToPosition);
                tweenOut.arrived = false;

                return true;
            }
            else
            {
                // Without a combat entry the unit stays put and the tween counts as finished, so
                // the caller gets false and no flee runs.
                fleeToPosition = selfPos;
                tweenOut.arrived = true;
            }

            return false;
        }

        private void ProcessFleeingSequence(float deltaTime, VisualEffectsSystem.Components comps)
        {
            if (BoundUnitController == null)
            {
                return;
            }
            
            {
                if (!tweenOut.arrived)
                {
                    // Sine-eased step from the recorded start toward fleeToPosition. The result is
                    // passed on as a 2D fixed vector, and arrival is taken from the tween's own
                    // completion.
                    Vector3 newPos = tweenOut.UpdatePosition(CoreTween.SineEaseInOut, fleeToPosition, deltaTime);
                    BoundUnitController.SetUnitWorldPositionForCutscene(newPos.ToFixVec2());
                    tweenOut.arrived = tweenOut.IsCompleted();
                }
            }
        }

        #region Public Interface

        public override void BindEntityController(WorldUnitController unitCtrl, FxHandle handle)
        {
            base.BindEntityController(unitCtrl, handle);
            // Caches the unit's Rigidbody for the ragdoll waits and for snapping the effect to the
            // body.
            boundRigidBody = unitCtrl.GetComponentInChildren<Rigidbody>();
        }

        public override void UnbindEntityController()
        {
            // Cleared before the base unbind so no ragdoll step can follow a body that is no
            // longer bound.
            boundRigidBody = null;
            base.UnbindEntityController();
        }

        public override bool IsPlaying
        {
            get
            {
                // Counts as playing while either the main director or the override director is
                // running; FadingToInk waits for both to stop.
                return (IsDirectorPlaying() || IsOverrideDirectorPlaying());
            }
        }

        public override void Spawn(bool isVisible)
        {
            if (!IsSpawned)
            {
                // Spawned stays idle in the update loop until Play chooses a path.
                internalSeq = InternalState.Spawned;
                base.SpawnInternal(isVisible);
            }
        }

        public override void Despawn(bool isVisible = true)
        {
            // Resetting to NONE stops any per-frame work before the base despawn runs.
            internalSeq = InternalState.NONE;
            base.DespawnInternal(isVisible);
        }
        
        public override void Play()
        {
            // Guarded so a repeated Play while a director runs doesn't subscribe the stopped
            // handler twice or re-roll the puddle.
            if (!IsPlaying)
            {
                var director = GetValidDirector();
                if (director != null)
                {
                    // Removed again in Stop and when FadingToInk completes.
                    director.stopped += OnDespawnPlayableDirectorStopped;
                }

                splat.rotation = Quaternion.Euler(0.0f, UnityEngine.Random.Range(0.0f, 360.0f), 0.0f);

                // Bad settings are repaired at runtime: max is raised to min, so the scale becomes
                // exactly min / 100.
                if (this.splatScalePercentMax < this.splatScalePercentMin)
                {
                    Log.Warning(LogGroups.GameData, $"Unit Death Fx {name} has an invalid Splat Scale Percent Max < Min setting!");
                    this.splatScalePercentMax = this.splatScalePercentMin;
                }
                float randomScaleValue = UnityEngine.Random.Range(this.splatScalePercentMin, this.splatScalePercentMax) / splatScalePercentDefault;
                // Y keeps 1, so only the puddle's footprint changes size.
                this.transform.localScale = new Vector3(randomScaleValue, 1.0f, randomScaleValue);

                // Cleared here because only the non-death path can set it again.
                isFleeing = false;
                
                if (IsDeathOutro)
                {
                    internalSeq = InternalState.WaitingForRagdollToStart;

                    // wait at most this long before even trying to see if the ragdoll moved or not
                    waitForRagdollStart.StartTimer(0.1f);

                    // The Died state is only requested while the state controller still exists.
                    // The ragdoll wait proceeds either way.
                    if (!BoundViewerFxStateController.IsNullOrDestroyed())
                    {
                        BoundViewerFxStateController.ActivateFxState(
                            FxState.Died,
                            PredictionId.Invalid,
                            FxStateOption.PersistentActivation | FxStateOption.ExclusiveActivation);
                    }
                }
                else
                {
                    // Entity will be deactivated when its state is completed or exited
                    internalSeq = InternalState.WaitingForOutroFxState;

                    // Activating Outro is what WaitingForOutroFxState later waits on to finish.
                    if (!BoundViewerFxStateController.IsNullOrDestroyed())
                    {
                        BoundViewerFxStateController.ActivateFxState(
                            FxState.Outro,
                            PredictionId.Invalid,
                            FxStateOption.PersistentActivation | FxStateOption.ExclusiveActivation);
                    }
                }
            }
        }

        public override void Stop()
        {
            var director = GetValidDirector();
            if (director != null)
            {
                // Unsubscribes before the base stop so the despawn handler does not run on this
                // stop.
                director.stopped -= OnDespawnPlayableDirectorStopped;
            }
            base.StopInternal();
        }

        

        #endregion Public Interface


        #region Animation

        /// <summary>
        /// This is (only) called when the actor has passed our very first
        /// cleanup loop and has an IDataViewerAvatarFx binding.
        /// </summary>
        /// <param name="fxRequest">the request that's calling this update</param>
        public override void VfxSystemInitController(VisualEffectsSystem.State.IFxRequest fxRequest = null, VisualEffectsSystem.Components comps = null)
        {
            // I made a slight change here, was getting double inits if you reloaded via
            // fxEditor and reloaded and didn't save, which wasted memory
            if (!IsVfxInitialized)
            {
                OnVfxSystemInitInternal(fxRequest, comps);
            }
        }

        public override void VfxSystemDeinitController()
        {
            // Resets the state and the cached Rigidbody before the base deinit, so a later update
            // finds nothing to continue.
            if (IsVfxInitialized)
            {
                internalSeq = InternalState.NONE;
                boundRigidBody = null;
                OnVfxSystemDeinitInternal();
            }
        }

        public override void VfxSystemUpdateController(VisualEffectsSystem.Components comps, float deltaTime)
        {
            switch (internalSeq)
            {
                case InternalState.WaitingForRagdollToStart:
                    if (CheckBindingIntegrity())
                    {
                        // Ready as soon as the body has any speed. The value is passed by
                        // reference to the replay call, and whatever it holds afterward decides
                        // the step.
                        bool isReady = boundRigidBody != null && boundRigidBody.velocity.magnitude > 0.0f;
                        LansaLix.ReplaySystem.ReplayHelper.Replay.RecPlayRagdollReady(ref isReady);
                        if (isReady)
                        {
                            waitForRagdollStart.StopTimer(); // ragdoll started, do not wait for it anymore
                        }

                        // ragdoll does not move, or we already force timer started, snap to ragdoll location, advance
                        if (waitForRagdollStart.IsTimerExpired())
                        {
                            // Starts the settle cap so a body that never comes to rest cannot keep
                            // the outro waiting forever.
                            waitForRagdollEnd.StartTimer(3f); // longest time a ragdoll takes to settle, 3 seconds
                            internalSeq = InternalState.WaitingForRagdollToFinish;
                        }
                    }
                    break;
                case InternalState.WaitingForRagdollToFinish:
                    {
                        if (CheckBindingIntegrity())
                        {
                            // Ready once there is no body, the body is slower than 0.3, or the
                            // 3-second cap has passed.
                            bool isReady = boundRigidBody == null || boundRigidBody.velocity.magnitude < 0.3f || waitForRagdollEnd.IsTimerExpired();
                            LansaLix.ReplaySystem.ReplayHelper.Replay.RecPlayRagdollReady(ref isReady);
                            if (isReady)
                            {
                                internalSeq = InternalState.FadingToInk;

                                // for Ink Fade-ins; reset the timeline now, to restart the death tweens from the beginning
                                var director = GetValidDirector();
                                if (director != null)
                                {
                                    // Rewinding to 0 before Play makes the death tweens start from
                                    // the beginning even if the director had already advanced.
                                    director.time = 0;
                                    director.Play();
                                }
                            }
                        }

                        // if a bound ragdoll is still rolling, snap to it
                        SnapPositionToRagdoll();
                    }
                    break;
                case InternalState.WaitingForOutroFxState:
                    {
                        // Also moves on if the state controller is gone, so a destroyed owner
                        // cannot leave the outro stuck waiting.
                        if (BoundViewerFxStateController.IsNullOrDestroyed() || !BoundViewerFxStateController.IsFxStatePlaying(FxState.Outro))
                        {
                            internalSeq = InternalState.FadingToInk;

                            var director = GetValidDirector();
                            if (director != null)
                            {
                                director.time = 0;
                                director.Play();
                            }

                            if (canFlee)
                            {
                                // Only a true result turns on the per-frame flee updates in
                                // FadingToInk.
                                isFleeing = TriggerFleeingSequence(comps);
                            }
                        }
                    }
                    break;
                case InternalState.FadingToInk:
                    // The flee tween keeps moving the unit for as long as the fade lasts.
                    if (isFleeing)
                    {
                        ProcessFleeingSequence(deltaTime, comps);
                    }
                    // Finishes only when the unit is still bound and neither director runs. A lost
                    // binding is reset inside CheckBindingIntegrity instead.
                    if (CheckBindingIntegrity() && !IsPlaying)
                    {
                        // If this outro was bound to an entity we now remove the entity for it
                        internalSeq = InternalState.NONE;
                        var director = GetValidDirector();
                        if (director != null)
                        {
                            director.stopped -= OnDespawnPlayableDirectorStopped;
                        }
                        if (!BoundViewerFxStateController.IsNullOrDestroyed())
                        {
                            // Both states are cleared because only one was activated, depending on
                            // the path Play took.
                            BoundViewerFxStateController.DeactivateFxState(FxState.Died);
                            BoundViewerFxStateController.DeactivateFxState(FxState.Outro);
                        }

                        UnbindEntityController();
                    }
                    break;

                case InternalState.NONE:
                case InternalState.Spawned:
                    break;
            }
        }

        #endregion
    }
}
