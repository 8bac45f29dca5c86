/*
 * Moves a projectile effect from its targeting start point to its end point with a CoreTween. Play
 * places it at the start and snapshots a transform origin if one is set. It then computes the
 * flight time as distance divided by velocity and starts the tween. UpdateFxPositionRotation
 * advances the tween and turns the effect to face its motion. OnArrived stops movement and hides
 * parts according to onArrivedOptions. IsDone reports when that hide behaviour has finished. Spawn
 * and Despawn reset the movement flags so a pooled instance starts fresh.
 */
using UnityEngine;

namespace LansaLix.Ares
{
    [AddComponentMenu("FxProjectile")]
    public class FxProjectile : FxController 
    {
        /// <summary>
        /// Linear and Parabolic both interpolate in a straight line. Parabolic also adds a height
        /// offset based on tween progress.
        /// </summary>
        public enum Trajectory
        {
            Linear,
            Parabolic,
            Bouncy
        }

        /// <summary>
        /// On arrival, HideAll hides everything and HideSubObject hides only the assigned object
        /// and mesh. HideAfterParticlesDone stops emission and waits for the particles, and
        /// HideAfterTimeDelay waits timeDelayOnArrived seconds.
        /// </summary>
        public enum OnArrivedOptions
        {
            HideAll,
            HideAfterParticlesDone,
            HideSubObject,
            HideAfterTimeDelay
        }

        [Tooltip(""), SerializeField, Space]  
        private OnArrivedOptions onArrivedOptions = OnArrivedOptions.HideAll;

        [Tooltip("If TRUE, projectile will face direction of movement each update, otherwise will face target when spawned but keep same orientation"), SerializeField, Space]  
        private bool faceMovementDirection = true;

        [Tooltip("Hide this Object (and all its children) when projectile hits target"), SerializeField, Space]
        private Transform hideObjectOnArrived = null;
        [Tooltip("Hide this Mesh when projectile hits target"), SerializeField]
        private MeshRenderer hideMeshOnArrived = null;

        /// <summary>
        /// Used only by HideAfterTimeDelay, limited to 0 to 2 seconds.
        /// </summary>
        [Tooltip(""), SerializeField, Space, Range(0, 2)]  
        private float timeDelayOnArrived = 0f;

        /// <summary>
        /// These size roots are optional, which is why SetGenericFxSize skips any that are
        /// unassigned.
        /// </summary>
        [Tooltip("Optional Assets for Small sized Fx should be embedded under this root (toggled on when spawned)"), SerializeField, Space]
        private Transform smallAssetsRoot = null;
        [Tooltip("Optional Assets for Medium sized Fx are embedded under this root (toggled on when spawned)"), SerializeField]
        private Transform mediumAssetsRoot = null;
        [Tooltip("Optional Assets for Large sized Fx are embedded under this root (toggled on when spawned)"), SerializeField]
        private Transform largeAssetsRoot = null;
        [Tooltip("Optional Assets for XLarge sized Fx are embedded under this root (toggled on when spawned)"), SerializeField]
        private Transform extraLargeAssetsRoot = null;
        [Tooltip("Optional Assets for XXLarge sized Fx are embedded under this root (toggled on when spawned)"), SerializeField]
        private Transform extraExtraLargeAssetsRoot = null;

        /// <summary>
        /// Runs on game time. OnArrived starts it and Despawn stops it.
        /// </summary>
        ExpirationTimer waitTimerDespawn = new ExpirationTimer(useRealTime: false);

        public bool FaceMovementDirection
        { get { return faceMovementDirection; } }
        /// <summary>
        /// Tracks flight progress. StartMoving resets it with the flight time.
        /// </summary>
        private CoreTween        projectileTweener;
        /// <summary>
        /// Distance per second. A value of zero or less gives a flight time of 0, so Play never
        /// starts movement.
        /// </summary>
        public float             ProjectileVelocity { get; set; }
        public Trajectory        ProjectileTrajectory { get; set; }
        public float             ProjectileMaxHeight { get; set; }
        public float             StartDelayTime { get; set; }
        public VisualEffectsSystem.AbilityPlayedInfo.TargetUnitInfo TargetedUnitData { get; set; }
        public CoreTween         ProjectileTweener { get { return projectileTweener; } }
        public bool              MissedTarget { get; set; }
        public bool              IsFirstUpdate { get; set; }
        public bool              IsMoving { get; set; }
        /// <summary>
        /// This requires IsMoving, so it reads false again as soon as OnArrived clears IsMoving.
        /// </summary>
        public bool              HasArrived { get { return this.IsMoving && projectileTweener.IsCompleted(); } }
        public bool              CanReturnHome { get; set; }
        public bool              IsReturningHome { get; set; }
        /// <summary>
        /// Always false while moving. After that, the result depends on the arrival option. HideAll
        /// and HideSubObject are done when the tween is complete.
        /// </summary>
        public bool              IsDone                      // true when movement is done and destruction countdown completed (or no destruction behavior)
        {
            get
            {
                if (!this.IsMoving)
                {
                    switch (onArrivedOptions)
                    {
                        case OnArrivedOptions.HideAll:
                        case OnArrivedOptions.HideSubObject:                            
                            return projectileTweener.IsCompleted();
                        case OnArrivedOptions.HideAfterParticlesDone:
                            return !IsParticleSystemPlaying();
                        case OnArrivedOptions.HideAfterTimeDelay:
                            return waitTimerDespawn.IsTimerExpired();
                    }
                }
                return false;
            }
        }
        
        /// <summary>
        /// Restarts the tween over flightTime seconds and marks the projectile as moving, which
        /// arms HasArrived.
        /// </summary>
        public void StartMoving(float flightTime)
        {
            this.projectileTweener.Reset(flightTime);
            this.IsMoving = true;
        }
        
        /// <summary>
        /// Measures the current targeting endpoints. For example, start and end 12 units apart at
        /// velocity 4 give 3 seconds.
        /// </summary>
        public float GetTargetedFlightTime()
        {
            float flightTime = 0f;
            if (this.ProjectileVelocity > 0f)
            {
                Vector3 startPosition, endPosition;
                this.GetTargetingEndpoints(out startPosition, out endPosition);
                flightTime = this.GetFlightTime(startPosition, endPosition);
            }
            return flightTime;
        }

        /// <summary>
        /// Uses the straight-line distance even for Parabolic, so the arc height does not lengthen
        /// the flight.
        /// </summary>
        public float GetFlightTime(Vector3 startPosition, Vector3 endPosition)
        {
            float flightTime = 0f;
            if (this.ProjectileVelocity > 0f)
            {
                flightTime = (endPosition - startPosition).magnitude / this.ProjectileVelocity;
            }
            return flightTime;
        }
        
        /// <summary>
        /// Clearing IsMoving ends HasArrived and lets IsDone start checking the chosen hide
        /// behaviour.
        /// </summary>
        public void OnArrived()
        {
            this.TargetedUnitData = VisualEffectsSystem.AbilityPlayedInfo.TargetUnitInfo.Null;          // opportunity to prevent possible overlap with opening target of next targeted projectile hit
            this.IsMoving = false;

            switch (onArrivedOptions)
            {
                case OnArrivedOptions.HideAll:
                    this.SetVisible(false);                         // for particle system going to stop and clear,we want everything hidden in case we're still parented to a rapidly moving projectile
                    break;
                case OnArrivedOptions.HideSubObject:
                    if (hideObjectOnArrived != null) { hideObjectOnArrived.gameObject.SetActive(false); }
                    if (hideMeshOnArrived != null) { hideMeshOnArrived.enabled = false; }
                    break;
                case OnArrivedOptions.HideAfterParticlesDone:
                    StopParticleSystems(ParticleSystemStopBehavior.StopEmitting);
                    break;
                case OnArrivedOptions.HideAfterTimeDelay:
                    waitTimerDespawn.StartTimer(timeDelayOnArrived);
                    break;
            }
        }

        /// <summary>
        /// Each call advances the tween by deltaTime, except the first call after spawn, which
        /// returns the start point without advancing.
        /// </summary>
        public Vector3 TweenFxPosition(float deltaTime)
        {
            Vector3 start, end;
            this.GetTargetingEndpoints(out start,out end);

            if (this.IsFirstUpdate)
            {
                this.IsFirstUpdate = false;     // parametric solution would return zero deltaTime (first update still may play a little from the spawn animation but soooo close)
                return start;
            }

            Vector3 position = Vector3.zero;
            switch(this.ProjectileTrajectory)
            {
                case Trajectory.Linear:
                    position = this.projectileTweener.Update(CoreTween.Linear, start, end, deltaTime);
                    break;
                case Trajectory.Parabolic:
                    // The linear position comes first, then the arc height is added on y from the
                    // tween's percent completed.
                    position = this.projectileTweener.Update(CoreTween.Linear, start, end, deltaTime);
                    position.y += CoreTween.ParabolicHeight(this.ProjectileMaxHeight, this.projectileTweener.GetPercentCompleted());
                    break;
                case Trajectory.Bouncy:
                    break;
            }

            return position;
        }

        /// <summary>
        /// If the tween did not move the effect, position and rotation are left unchanged, so the
        /// last heading is kept. Taking upwards from the current rotation keeps the existing roll
        /// while facing the new motion.
        /// </summary>
        public void UpdateFxPositionRotation(float deltaTime)
        {
            var curPos = this.GetFxPosition();
            var nextPos = this.TweenFxPosition(deltaTime);
            var deltaPos = nextPos - curPos;
            if (Mathf.Approximately(deltaPos.magnitude, 0f))
            { return; }

            this.SetFxPosition(nextPos);
            if (this.faceMovementDirection)
            {
                var forward = deltaPos.normalized;
                var upwards = this.transform.rotation * Vector3.up;
                this.SetFxRotation(Quaternion.LookRotation(forward, upwards));
            }
        }

        /// <summary>
        /// Gives the projectile its initial facing toward the target, using world up, before the
        /// targeting params are stored.
        /// </summary>
        public override void BindTargetingParams(Vector3 originPosition, Vector3 targetPosition)
        {
            // The starting orientation is determined from where it's going
            Quaternion orientation = Quaternion.LookRotation((targetPosition - originPosition).normalized, Vector3.up);
            SetFxRotation(orientation);

            BindTargetingParamsInternal(originPosition, targetPosition);
        }

        /// <summary>
        /// Restores the object and mesh that HideSubObject hid on the previous arrival. It then
        /// resets the flags so the first update returns the start point.
        /// </summary>
        public override void Spawn(bool isVisible = true)
        {
            this.SpawnInternal(isVisible);

            switch (onArrivedOptions)
            {
                case OnArrivedOptions.HideAll:
                    break;
                case OnArrivedOptions.HideSubObject:
                    if (hideObjectOnArrived != null) { hideObjectOnArrived.gameObject.SetActive(true); }
                    if (hideMeshOnArrived != null) { hideMeshOnArrived.enabled = true; }
                    break;
                case OnArrivedOptions.HideAfterParticlesDone:
                    break;
                case OnArrivedOptions.HideAfterTimeDelay:
                    break;
            }

            this.IsFirstUpdate = true;
            this.IsMoving = false;
            this.CanReturnHome = true;
            this.IsReturningHome = false;
        }

        /// <summary>
        /// Clears the target data and stops the despawn timer, so a HideAfterTimeDelay countdown
        /// cannot carry over into the next use.
        /// </summary>
        public override void Despawn(bool isVisible = true)
        {
            this.TargetedUnitData.Clear();
            this.IsFirstUpdate = false;
            this.IsMoving = false;
            this.CanReturnHome = true;
            this.IsReturningHome = false;

            waitTimerDespawn.StopTimer();

            this.DespawnInternal(isVisible);
        }

        /// <summary>
        /// The effect is placed at the start point before playing. A flight time of 0, from zero
        /// velocity or zero distance, leaves it there without moving.
        /// </summary>
        public override void Play()
        {
            this.SetFxPosition(this.GetTargetingStartPosition());
            if (this.TargetingTransformOrigin != null)
            {
                // The origin transform's position is captured once. After that the tween uses the
                // fixed point, so later moves of that transform do not bend the flight.
                this.TargetingPositionOrigin = this.TargetingTransformOrigin.position;	// if movement tweening is based at a transform, take a snapshot for the tweening
                this.TargetingTransformOrigin = null;                                   // every play overrides previous targeting, independent of tween solver
            }
            this.PlayInternal();

            float flightTime = this.GetTargetedFlightTime();
            if (flightTime > 0f)
            {
                this.StartMoving(flightTime);
            }
        }

        public override void PlayDelayed(float delaySecs)
        {
            base.PlayDelayed(delaySecs);
        }
        /// <summary>
        /// The null-conditional calls skip unassigned roots. Assigned roots are switched so only
        /// the one matching size stays active.
        /// </summary>
        public override void SetGenericFxSize(GenericEntitySize size)
        {
            smallAssetsRoot?.gameObject.SetActive(size == GenericEntitySize.Small);
            mediumAssetsRoot?.gameObject.SetActive(size == GenericEntitySize.Medium);
            largeAssetsRoot?.gameObject.SetActive(size == GenericEntitySize.Large);
            extraLargeAssetsRoot?.gameObject.SetActive(size == GenericEntitySize.ExtraLarge);
            extraExtraLargeAssetsRoot?.gameObject.SetActive(size == GenericEntitySize.ExtraExtraLarge);
        }
      }
}
