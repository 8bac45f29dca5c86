/*
 * Drives one cast ability's visuals. It binds to a caster unit and keeps a private copy of the
 * ability's target list, then plays a default or override timeline. It also spawns impact,
 * damage-victim and projectile-miss effects through the VFX request interface, and flies a
 * built-in projectile unless a child extension supplies its own projectile visuals. Setup runs in
 * this order: VfxSystemInitController resolves asset handles and scans extensions, then the bind
 * calls, then OnParamBindingComplete. Play, SynchronizePlaybackSpeed and the marker callbacks come
 * next, and Despawn restores shared state. Most methods read abilityPlayedInfo and
 * defaultTargetedUnitInfo, which are filled while binding and cleared by
 * UnbindAbilityTargetingParams.
 */
using Cinemachine;
using LansaLix.Ares.SharedSOs;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Serialization;
using UnityEngine.Timeline;
using LansaLix.Playables;


namespace LansaLix.Ares
{
    /// <summary>
    /// Serialized options choose when each piece fires: at cast start, on the first animation
    /// impact marker, or when the projectile arrives. Runtime fields hold the bound camera, asset
    /// handles and target data between binding and despawn.
    /// </summary>
    [AddComponentMenu("FxAbilityCast")]
    public sealed class FxAbilityCast : FxAbility
    {
        #region Serialized Fields

        /// <summary>
        /// With Channeled, BindEntityController and Play register the handle with the unit
        /// controller, Kill unbinds the controller, and the update loop ticks the nested line
        /// renderer. OneShot does none of these.
        /// </summary>
        [SerializeField]
        [FormerlySerializedAs("fxPlaybackMode")]
        [Tooltip("Affects behavior when this effect is triggered")]
        private FxPlaybackMode playbackMode; // defaults to OneShot


        /// <summary>
        /// OnStart hides the weapon in OnAbilityCastPlay, and OnAnimImpactMarker hides it on the
        /// first impact marker. Any value other than Never makes Despawn show the weapon again.
        /// </summary>
        [Space]
        [SerializeField]
        [Tooltip("Options to temporarily hide caster's equipped weapon")]
        FxHideWeaponOptions hideWeaponOption;  // default: never

        /// <summary>
        /// Activated in Play and deactivated in Despawn. Both steps tolerate a null reference.
        /// </summary>
        [Space]
        [SerializeField]
        [AssertNotNull]
        [Tooltip("Root for embedded visual assets")]
        private Transform visualsRoot; // parent objecct for particles, meshes, etc.

        /// <summary>
        /// Exposed as Director. SynchronizePlaybackSpeed rescales it while it plays.
        /// </summary>
        [Space]
        [SerializeField]
        [AssertNotNull]
        [Tooltip("Timeline played when this effect is triggered")]
        private PlayableDirector timelineDefault; // default set from indexed asset, if any

        /// <summary>
        /// Exposed as OverrideDirector. Its impact marker drives synchronization only when the
        /// default director is not playing.
        /// </summary>
        [SerializeField]
        [AssertNotNull]
        [Tooltip("Optional Timeline to play that overrides the Default")]
        private PlayableDirector timelineCustom;

        [Space]
        [SerializeField]
        [Tooltip("Required condition for this effect to play")]
        private FxTriggerMode abilityFxTrigger;

        [SerializeField]
        [Tooltip("Optional conditions needed for this effect to play")]
        private FxTriggerFilters abilityFxTriggerFilter;

        /// <summary>
        /// OnStart and OnAnimImpactMarker spawn impacts for every eligible target through
        /// SpawnImpactFxAll. OnProjectileArrived spawns one impact for the arriving projectile's
        /// target. None spawns nothing here.
        /// </summary>
        [SerializeField]
        [FormerlySerializedAs("splashFxTrigger")]
        [Tooltip("Controls when ImpactFX spawn")]
        private FxImpactTriggerOptions impactFxTrigger = FxImpactTriggerOptions.OnAnimImpactMarker;

        /// <summary>
        /// Its AssetGUID becomes assetGuidHandleImpactFx during init. With no reference assigned,
        /// the handle is never built and SpawnImpactFx returns early.
        /// </summary>
        [Space]
        [SerializeField]
        [FormerlySerializedAs("optionalSplashFx")]
        private ComponentReferenceFxAbilityImpact optionalImpactFx;

        /// <summary>
        /// Of these values, only OnProjectileArrived is acted on in this class: the victim effect
        /// spawns when a projectile that did not miss arrives.
        /// </summary>
        [SerializeField]
        [FormerlySerializedAs("victimFxTrigger")]
        [Tooltip("")]
        private FxVictimTriggerOptions damageVictimFxTrigger = FxVictimTriggerOptions.OnDamagedEvent;

        /// <summary>
        /// Resolved to assetGuidHandleVictimFx during init. TryGetDamageFxAssetGuid also exposes it
        /// to other code.
        /// </summary>
        [Tooltip("Optional FX to spawn when Ability has resolved its Impact event for each target affected")]
        [Space]
        [SerializeField]
        [FormerlySerializedAs("optionalVictimFx")]
        private ComponentReferenceFxDamageVictim optionalDamageVictimFx;

        /// <summary>
        /// None stops PrepareDefaultProjectile. OnStart fires from OnAbilityCastPlay and
        /// OnAnimImpactMarker fires from the first impact marker. Both values also select the
        /// formula used by the wait-duration estimates.
        /// </summary>
        [SerializeField]
        [Tooltip("Determines when projectiles are triggered")]
        [Space]
        private FxProjectileTriggerOption projectileTriggerOption;

        /// <summary>
        /// When not None and the viewer's FX state controller has this locator,
        /// BindAbilityTargetParams replaces TargetingTransformOrigin with the locator.
        /// </summary>
        [Tooltip("Projectiles will be emitted from this Locator on the Caster")]
        [FormerlySerializedAs("constraintLocationProjectile")]
        [SerializeField]
        FxConstraintLocationOption projectileSourceConstraint;

        /// <summary>
        /// When not None, every target's destination transform is set from this locator. A target
        /// without one then counts as a miss, and the projectile flies level at its origin height.
        /// </summary>
        [Tooltip("Projectile will travel to this Locator on the Target, if there is one.\n\nIf 'None' or no Target, projectile will travel to the Ability targeted world position")]
        [SerializeField]
        private FxConstraintLocationOption projectileDestinationConstraint = FxConstraintLocationOption.Body;

        /// <summary>
        /// ReturnToCaster makes the default projectile swap its endpoints on arrival and fly back
        /// once. IsReturningHome stops a second return.
        /// </summary>
        [Tooltip("Protectile behavior after arriving at final target")]
        [SerializeField]
        private FxProjectileReturnOptions projectileReturnOption;

        /// <summary>
        /// Only Parabolic reads the min and max values below.
        /// </summary>
        [Space]
        [SerializeField]
        [Tooltip("Interpolation style")]
        private FxProjectile.Trajectory projectileTrajectory;

        /// <summary>
        /// A Parabolic projectile gets a random max height between this value and
        /// projectileTrajectoryValueMax each time SetProjectileParams runs, for example 2 to 3 with
        /// the defaults.
        /// </summary>
        [Tooltip("")]
        [SerializeField]
        [Range(0, 10f)]
        private float projectileTrajectoryValueMin = 2f;

        [SerializeField]
        [Range(0, 10f)]
        [Tooltip("")]
        private float projectileTrajectoryValueMax = 3f;

        /// <summary>
        /// Divides the straight-line distance to give flight time. The inspector range keeps it at
        /// 0.1 or above, but GetDefaultProjectileFlightTime still checks for a positive value.
        /// </summary>
        [Space]
        [SerializeField]
        [Tooltip("Interpolation speed")]
        [Range(.1f, 50f)]
        private float projectileVelocity = 5f;

        /// <summary>
        /// Built-in projectile, used only while no extension reports custom projectile visuals.
        /// PrepareDefaultProjectile spawns it hidden, FireDefaultProjectile plays it and
        /// UpdateDefaultProjectileVisuals moves it each frame.
        /// </summary>
        [Space]
        [SerializeField]
        [AssertNotNull]
        [Tooltip("Embedded visual assets enabled when projectile is triggered")]
        private FxProjectile defaultProjectileVisuals;

        #endregion Serialized Fields

        #region StateUtils

        /// <summary>
        /// Searches children lazily, inactive ones included. If nothing is found the field stays
        /// null, so every later access searches again.
        /// </summary>
        private FxElementLineRenderer NestedLineRenderer
        {
            get
            {
                if (nestedLineRenderer == null)
                    nestedLineRenderer = GetComponentInChildren<FxElementLineRenderer>(true);
                return nestedLineRenderer;
            }
        }
        #endregion StateUtils

        #region Properties

        /// <summary>
        /// Read-only views of the serialized options for the systems that schedule and spawn this
        /// effect.
        /// </summary>
        public FxPlaybackMode AbilityPlaybackMode { get { return playbackMode; } }
        public FxTriggerMode AbilityFxTriggerMode => abilityFxTrigger;
        public FxTriggerFilters AbilityFxTriggerFilter => abilityFxTriggerFilter;
        public FxVictimTriggerOptions DamageVictimFxTrigger => damageVictimFxTrigger;
        public FxProjectileTriggerOption ProjectileTriggerOption { get { return projectileTriggerOption; } }
        public FxProjectileReturnOptions ProjectileReturnOption { get { return projectileReturnOption; } }
        public FxConstraintLocationOption ProjectileSourceConstraint { get { return projectileSourceConstraint; } }
        public FxConstraintLocationOption ProjectileDestinationConstraint { get { return projectileDestinationConstraint; } }
        public FxProjectile.Trajectory ProjectileTrajectory => projectileTrajectory;
        public float ProjectileTrajectoryValueMin { get { return projectileTrajectoryValueMin; } }
        public float ProjectileTrajectoryValueMax { get { return projectileTrajectoryValueMax; } }
        public float ProjectileVelocity { get { return projectileVelocity; } }
        public FxImpactTriggerOptions ImpactTrigger => impactFxTrigger;

        // Load-once address of Asset created in Unity Editor
        public string AssetAddressOptionalImpactFx { get { return optionalImpactFx?.AssetGUID ?? string.Empty; } }
        /// <summary>
        /// Returns an empty string when no victim FX reference is assigned; callers test it with
        /// IsNullOrEmpty.
        /// </summary>
        public string AssetAddressOptionalVictimFx { get { return optionalDamageVictimFx?.AssetGUID ?? string.Empty; } }
        public VisualEffectsSystem.AbilityPlayedInfo AbilityPlayed => abilityPlayedInfo;
        public VisualEffectsSystem.AbilityPlayedInfo.TargetUnitInfo DefaultTargetedUnitInfo => defaultTargetedUnitInfo;
        /// <summary>
        /// Reset to Medium in OnParamBindingComplete, replaced by the default target unit's size
        /// when its data resolves, and passed to every spawned impact.
        /// </summary>
        public GenericEntitySize AbilityTargetingSize { get; set; }

        // Wingsuit FX Chain
        public List<FxExtensionAbilityCast> FxAbilityCastExtensions => fxAbilityCastExtensions;
        /// <summary>
        /// Set when any scanned extension has custom projectile visuals. While true, the default
        /// projectile is never prepared, fired or updated, and wait durations come from the
        /// extensions.
        /// </summary>
        public bool HasExtensionProjectileVisuals { get; private set; }
        /// <summary>
        /// Consumed by RefreshAbilityCastExtensions, which clears it and rescans the children.
        /// </summary>
        public bool ExtensionsChanged { get; set; }

        // Start scheduling override

        private EventOrchestrationSystem.State.IScheduleRequest scheduling;

        #endregion Properties

        #region Fields

        /// <summary>
        /// Set by BindCamera and passed to every impact and damage-victim effect spawned here.
        /// </summary>
        private Cinemachine.CinemachineVirtualCamera vfxCamera;
        private FxElementLineRenderer nestedLineRenderer;

        /// <summary>
        /// Built from the serialized GUIDs during init and invalidated during deinit. An invalid
        /// handle silences the matching spawn method.
        /// </summary>
        private Guid128Handle assetGuidHandleImpactFx;
        private Guid128Handle assetGuidHandleVictimFx;

        /// <summary>
        /// Filled by BindAbilityPlayedInfo, its target destinations updated in place by the bind
        /// methods and channeled additions, and reset by UnbindAbilityTargetingParams.
        /// </summary>
        private VisualEffectsSystem.AbilityPlayedInfo abilityPlayedInfo = new VisualEffectsSystem.AbilityPlayedInfo();
        /// <summary>
        /// Taken from the first target in abilityPlayedInfo. It feeds the default projectile, the
        /// first impact and the destination transform.
        /// </summary>
        private VisualEffectsSystem.AbilityPlayedInfo.TargetUnitInfo defaultTargetedUnitInfo;

        /// <summary>
        /// The same list is reused; InitializeAbilityCastExtensions clears it and refills it from
        /// the children.
        /// </summary>
        List<FxExtensionAbilityCast> fxAbilityCastExtensions = new List<FxExtensionAbilityCast>();

        /// <summary>
        /// Seconds until the unit animation's AbilityImpact event, written by
        /// SynchronizePlaybackSpeed and zeroed in Play.
        /// </summary>
        private float animationImpactTime;
        /// <summary>
        /// Stored on bind so Play can register the channeled effect again; invalidated on unbind.
        /// </summary>
        private FxHandle fxHandle;

        #endregion Fields

        #region Interface
        /// <summary>
        /// Builds a new handle from the serialized GUID on each call instead of reading the cached
        /// field, so it does not depend on init. With no reference it returns false and an Invalid
        /// handle.
        /// </summary>
        public bool TryGetDamageFxAssetGuid(out Guid128Handle assetGuidDamagedFx)
        {
            if (!string.IsNullOrEmpty(AssetAddressOptionalVictimFx))
            {
                assetGuidDamagedFx = new Guid128Handle(AssetAddressOptionalVictimFx);
                return true;
            }
            assetGuidDamagedFx = Guid128Handle.Invalid;
            return false;
        }

        /// <summary>
        /// Speeds up or slows down the playing timeline so its AbilityImpactMarker lands together
        /// with the unit animation's AbilityImpact event. Example: marker at 0.6 s and animation
        /// impact at 0.4 s give speed 0.6 / 0.4 = 1.5, so the marker is reached after 0.4 s.
        /// Nothing changes without a bound unit, when the event is not found, or when its time is
        /// not positive.
        /// </summary>
        public override void SynchronizePlaybackSpeed(AbilityAnimationType animationType = AbilityAnimationType.MeleeAttack, string customAnimationTag = "",
            EventOrchestrationSystem.State.IScheduleRequest scheduling = null)
        {
            if (BoundUnitController == null || BoundViewerEntityHandle.IsInvalid)
                return;

            this.scheduling = scheduling; // Cache scheduling for Impact evt


            // Get projected impact anim time
            if (BoundUnitController.TryGetAbilityAnimationEventTime(new AbilityAnimationTypeTag(animationType, customAnimationTag),
                    "AbilityImpact", out animationImpactTime))
            {
                // A non-positive event time returns before SynchronizeInternal, so the timelines
                // stay unsynchronized.
                if (animationImpactTime <= 0)
                    return;

                // set timelines based on this value
                SynchronizeInternal(animationType, customAnimationTag);

                // set playback speed for timelines
                IMarker markerTimeline = null;
                double desiredPlaybackSpeed = 0;
                // Only the default director's marker is used when it is playing; the override
                // director's marker is read only otherwise. The resulting speed is then applied to
                // every director that is playing.
                if (IsDirectorPlaying())
                {
                    if (GetMarker<AbilityImpactMarker>(Director, out markerTimeline))
                    {
                        desiredPlaybackSpeed = animationImpactTime > 0 ? markerTimeline.time / animationImpactTime : 0;
                    }
                }
                else if (IsOverrideDirectorPlaying())
                {
                    if (GetMarker<AbilityImpactMarker>(OverrideDirector, out markerTimeline))
                    {
                        desiredPlaybackSpeed = animationImpactTime > 0 ? (markerTimeline.time / animationImpactTime) : 0;
                    }
                }

                // Zero means no marker was found or no director is playing, and the current speeds
                // are kept.
                if (desiredPlaybackSpeed > 0)
                {
                    if (IsDirectorPlaying())
                        SetPlaybackSpeed(Director, desiredPlaybackSpeed);

                    if (IsOverrideDirectorPlaying())
                        SetPlaybackSpeed(OverrideDirector, desiredPlaybackSpeed);
                }
            }
        }        

        /// <summary>
        /// Runs three steps in order. It resolves the target's size through two lookups, unit
        /// handle to GUID and GUID to UnitData; if either fails the size stays Medium. It then
        /// prepares the default projectile, and finally notifies the extensions.
        /// </summary>
        public override void OnParamBindingComplete(VisualEffectsSystem.Components comps)
        {
            AbilityTargetingSize = GenericEntitySize.Medium;

            // Get boundUnit's asset def data
            if (comps.scriptableObjectDbRo.TryGetGuid(defaultTargetedUnitInfo.unitHandle, out string unitGuid, false))
                if (comps.assetLibrary.TryGetData<UnitData>(unitGuid, out UnitData unitData, true))
                    AbilityTargetingSize = unitData.GetGenericSize();

            // PrepareDefaultProjectile reads defaultTargetedUnitInfo and the targeting endpoints,
            // so BindAbilityTargetParams must already have run.
            if (!HasExtensionProjectileVisuals) PrepareDefaultProjectile();

            foreach (var effect in fxAbilityCastExtensions)
            {
                effect.OnParamBindingComplete(comps);
            }
        }

        /// <summary>
        /// Cast start in order: fire the default projectile if configured, notify extensions and
        /// the coordinator, spawn start-time impacts, then hide the weapon if configured.
        /// </summary>
        public override void OnAbilityCastPlay()
        {
            if (!HasExtensionProjectileVisuals && projectileTriggerOption == FxProjectileTriggerOption.OnStart)
                FireDefaultProjectile();

            foreach (var effect in fxAbilityCastExtensions)
            {
                effect.OnAbilityCastPlay();
            }

            AbilityCoordinator?.OnAbilityCastPlay(this);

            if (impactFxTrigger == FxImpactTriggerOptions.OnStart)
                SpawnImpactFxAll();

            if (hideWeaponOption == FxHideWeaponOptions.OnStart)
                VfxRequest?.SetUnitWeaponVisible(VisualEffectsSystem.State.RequestContext.Ability, BoundViewerEntityHandle, false);
        }

        /// <summary>
        /// Only the first impact marker is acted on. Without a bound unit or with an invalid handle
        /// it just sets the flag, so later markers are ignored too.
        /// </summary>
        public override void OnAnimImpactMarker()
        {
            if (!ReceivedImpactMarkerEvent)
            {
                if (BoundUnitController == null || BoundViewerEntityHandle.IsInvalid)
                {
                    ReceivedImpactMarkerEvent = true;
                    return;
                }

                // Restore playback speed to original timing values
                ResetPlaybackSpeed(Director);
                // Resetting both directors first lets the rest of each timeline run at its
                // authored rate after SynchronizePlaybackSpeed stretched it up to this point.
                ResetPlaybackSpeed(OverrideDirector);

                if (hideWeaponOption == FxHideWeaponOptions.OnAnimImpactMarker)
                    VfxRequest?.SetUnitWeaponVisible(VisualEffectsSystem.State.RequestContext.Ability, BoundViewerEntityHandle, false);

                OnAnimImpactMarkerInternal();

                if (impactFxTrigger == FxImpactTriggerOptions.OnAnimImpactMarker)
                    SpawnImpactFxAll();

                // Extensions receive the marker only when they own the projectile visuals.
                // Otherwise the default projectile fires here if configured for the impact marker.
                if (HasExtensionProjectileVisuals)
                {
                    foreach (var effect in fxAbilityCastExtensions)
                    {
                        effect.OnAnimImpactMarker();
                    }
                }
                else if (projectileTriggerOption == FxProjectileTriggerOption.OnAnimImpactMarker)
                {
                    FireDefaultProjectile();
                }
                
                // start scheduling override request
                if (TryGetScheduledWaitDurationOnAnimImpactMarker(out float totalWaitDuration))
                    scheduling?.RequestAbilityFxScheduledWaitDuration(BoundViewerEntityHandle, false, totalWaitDuration);
            }
        }

        /// <summary>
        /// Ignored once ReceivedFireMarkerEvent is set.
        /// </summary>
        public override void OnTimelineFireMarker()
        {
            if (!ReceivedFireMarkerEvent)
            {
                OnTimelineFireMarkerInternal();
            }
        }

        /// <summary>
        /// Used for marker receivers
        /// </summary>
        /// <param name="origin"></param>
        /// <param name="notification"></param>
        /// <param name="context"></param>
        public override void OnNotifyTimelineMarker(Playable origin, INotification notification, object context)
        {
            // The two type checks are independent; a notification matches at most one of them.
            if (notification is AbilityFireMarker fireMarker)
            {
                OnTimelineFireMarker();
            }

            if (notification is AbilityImpactMarker impactMarker)
            {
                OnAnimImpactMarker();
            }
        }

        /// <summary>
        /// Runs when a projectile arrives. Impacts spawn here only for this projectile's target. A
        /// miss on the outbound leg plays the common miss effect, while a miss on the return leg
        /// plays nothing. A hit spawns the victim effect when configured. projectile.OnArrived runs
        /// last in every case.
        /// </summary>
        public override void OnProjectileArrived(FxProjectile projectile)
        {
            if (impactFxTrigger == FxImpactTriggerOptions.OnProjectileArrived)
            {
                SpawnImpactFx(projectile.TargetedUnitData, out FxAbilityImpact.PositioningOption notUsed);
            }

            if (projectile.MissedTarget)
            {
                if (!projectile.IsReturningHome)
                {
                    SpawnProjectileMissedFx(projectile);
                }
            }
            else if (damageVictimFxTrigger == FxVictimTriggerOptions.OnProjectileArrived)
            {
                SpawnDamageVictimFx(projectile.TargetedUnitData);
            }

            projectile.OnArrived();
        }

        /// <summary>
        /// Estimates the seconds from play until the projectile work ends. With extensions, the
        /// first one that reports a duration wins. Example for the default projectile: impact at
        /// 0.5 s, distance 10, velocity 5 give flight 1.8 s. OnStart gives max(0.5, 1.8) = 1.8
        /// because the projectile flies while the animation runs; OnAnimImpactMarker gives 0.5 +
        /// 1.8 = 2.3. Any other option leaves 0 and returns false.
        /// </summary>
        public bool TryGetScheduledWaitDurationOnPlayed(float animImpactTime, out float totalWaitDuration)
        {
            totalWaitDuration = 0f;

            if (HasExtensionProjectileVisuals)
            {
                foreach (var effect in fxAbilityCastExtensions)
                {
                    if (effect.TryGetScheduledWaitDurationOnPlayed(animImpactTime, out totalWaitDuration))
                    {
                        return true;
                    }
                }
                return false;
            }
            else
            {
                switch (projectileTriggerOption)
                {
                    case FxProjectileTriggerOption.OnStart:
                        float projectileFlightTime = GetDefaultProjectileFlightTime();
                        totalWaitDuration = animImpactTime > projectileFlightTime ? animImpactTime : projectileFlightTime;
                        break;
                    case FxProjectileTriggerOption.OnAnimImpactMarker:
                        projectileFlightTime = GetDefaultProjectileFlightTime();
                        totalWaitDuration = animImpactTime + projectileFlightTime;
                        break;
                };
            }

            return totalWaitDuration > 0;
        }
        /// <summary>
        /// Estimates the wait from the impact marker onward. An OnStart projectile already in
        /// flight waits only for its unfinished share: 1.8 s flight with 25% remaining gives 0.45
        /// s. If it is not moving, the result is 0 and the method returns false. An
        /// OnAnimImpactMarker projectile waits its full flight time.
        /// </summary>
        public bool TryGetScheduledWaitDurationOnAnimImpactMarker(out float totalWaitDuration)
        {
            totalWaitDuration = 0f;

            if (HasExtensionProjectileVisuals)
            {
                foreach (var effect in fxAbilityCastExtensions)
                {
                    if (effect.TryGetScheduledWaitDurationOnAnimImpactMarker(out totalWaitDuration))
                    {
                        return true;
                    }
                }
                return false;
            }
            else
            {
                switch (projectileTriggerOption)
                {
                    case FxProjectileTriggerOption.OnStart:
                        if (defaultProjectileVisuals.IsMoving)
                        {
                            totalWaitDuration = GetDefaultProjectileFlightTime() * defaultProjectileVisuals.ProjectileTweener.GetPercentRemaining();
                        }
                        break;
                    case FxProjectileTriggerOption.OnAnimImpactMarker:
                        totalWaitDuration = GetDefaultProjectileFlightTime();
                        break;
                };
            }

            return totalWaitDuration > 0;
        }
        /// <summary>
        /// Straight-line distance between the targeting endpoints divided by velocity, scaled to
        /// 0.9 and ignoring trajectory shape. Example: distance 10 and velocity 5 give 2 s,
        /// returned as 1.8 s. A non-positive velocity returns 0.
        /// </summary>
        public float GetDefaultProjectileFlightTime()
        {
            // can't use duration :(
            float flightTime = 0f;
            if (projectileVelocity > 0)
            {
                GetTargetingEndpoints(out var origin, out var destination);
                flightTime = (destination - origin).magnitude / projectileVelocity;
            }

            return 0.9f * flightTime;
        }

        #endregion Interface

        #region Internal

        /// <summary>
        /// Spawns the projectile hidden and binds its parameters so a later Play only starts it.
        /// Returns without doing anything when the trigger is None or no projectile is assigned.
        /// </summary>
        private void PrepareDefaultProjectile()
        {
            if (projectileTriggerOption == FxProjectileTriggerOption.None)
                return;

            var projectile = defaultProjectileVisuals;
            if (projectile != null)
            {
                projectile.Spawn(false);
                SetProjectileParams(projectile, defaultTargetedUnitInfo);
            }
        }

        /// <summary>
        /// Resets the start delay and copies speed and trajectory. A miss is flagged only when a
        /// destination locator is configured and the target has no destination transform, so with
        /// None nothing is ever a miss. A miss flattens the destination to the origin height:
        /// origin y 1.5 and destination (4, 0, 8) give (4, 1.5, 8).
        /// </summary>
        public void SetProjectileParams(FxProjectile projectile, VisualEffectsSystem.AbilityPlayedInfo.TargetUnitInfo targetedUnitData)
        {
            projectile.StartDelayTime = 0f;
            projectile.ProjectileVelocity = projectileVelocity;
            projectile.ProjectileTrajectory = projectileTrajectory;
            // Linear and Bouncy need no extra values; only Parabolic draws a height.
            switch (projectileTrajectory)
            {
                default:
                case FxProjectile.Trajectory.Linear:
                    break;
                case FxProjectile.Trajectory.Parabolic:
                    projectile.ProjectileMaxHeight = UnityEngine.Random.Range(ProjectileTrajectoryValueMin, ProjectileTrajectoryValueMax);
                    break;
                case FxProjectile.Trajectory.Bouncy:
                    break;
            };
            projectile.TargetedUnitData = defaultTargetedUnitInfo;
            projectile.MissedTarget = false;
            if (projectileDestinationConstraint != FxConstraintLocationOption.None)
            {
                projectile.MissedTarget = targetedUnitData.targetingDestination == null;
            }

            // Endpoints come from this component's targeting state, not from the targetedUnitData
            // argument.
            GetTargetingEndpoints(out var projectileOrigin, out var projectileDest);
            if (projectile.MissedTarget)
            {
                var projectileHeight = projectileOrigin.y;
                projectileDest.y = projectileHeight;
            }
            projectile.BindTargetingParams(projectileOrigin, projectileDest);
            projectile.TargetingTransformOrigin = TargetingTransformOrigin;
            projectile.TargetingTransformDestination = TargetingTransformDestination;
        }

        /// <summary>
        /// Plays whatever PrepareDefaultProjectile set up; a null projectile is skipped.
        /// </summary>
        private void FireDefaultProjectile()
        {
            var projectile = defaultProjectileVisuals;
            if (projectile != null)
                projectile.Play();
        }

        /// <summary>
        /// The first target always gets an impact. Further targets get one only when more than one
        /// target exists and that first impact places itself at a unit position or unit locator.
        /// When the spawn fails, the positioning stays AtAbilityTargetedPosition, so only one
        /// impact is spawned.
        /// </summary>
        private void SpawnImpactFxAll()
        {
            SpawnImpactFx(defaultTargetedUnitInfo, out FxAbilityImpact.PositioningOption targetedePositioning);

            // Impacts should only spawn on enemies within bounds
            using (GenericPools.GetList<EntityHandle>(out List<EntityHandle> processedHandles))
            {
                // Seeding the list with the first target's handle, and skipping handles already
                // seen, gives each unit at most one impact. The loop starts at index 1.
                processedHandles.Add(defaultTargetedUnitInfo.unitHandle);
                if (abilityPlayedInfo.targets.Count > 1)
                {
                    switch (targetedePositioning)
                    {
                        case FxAbilityImpact.PositioningOption.AtTargetedUnitPosition:
                        case FxAbilityImpact.PositioningOption.AtTargetedUnitConstraintLocator:
                            {
                                for (int idx = 1; idx < abilityPlayedInfo.targets.Count; idx++)
                                {
                                    var confirmedTarget = abilityPlayedInfo.targets[idx];
                                    if (!processedHandles.Contains(confirmedTarget.unitHandle))
                                    {
                                        processedHandles.Add(confirmedTarget.unitHandle);
                                        SpawnImpactFx(confirmedTarget, out targetedePositioning);
                                    }
                                }
                            }
                            break;
                    }
                }
                // The list is rented from a pool and handed back when the using block ends.
                processedHandles.Clear();
            }
        }

        /// <summary>
        /// positioningStyle is set first, so every early return reports AtAbilityTargetedPosition.
        /// Spawning stops without a request interface, without a valid asset handle, or when the
        /// viewer's FX state controller is null or destroyed. The effect is bound to the unit
        /// controller when one is bound, otherwise to the viewer's FX state controller, and it is
        /// released automatically.
        /// </summary>
        private void SpawnImpactFx(VisualEffectsSystem.AbilityPlayedInfo.TargetUnitInfo targetedUnit, out FxAbilityImpact.PositioningOption positioningStyle)
        {
            positioningStyle = FxAbilityImpact.PositioningOption.AtAbilityTargetedPosition;
            if (VfxRequest == null)
                return;
            if (!assetGuidHandleImpactFx.IsValid)
                return;

            if (BoundViewerFxStateController.IsNullOrDestroyed())
                return;

            if (VfxRequest.TrySpawnFx<FxAbilityImpact>(
                FxAssetCategory.UnitAbilities, assetGuidHandleImpactFx, FxDespawnMode.AutoRelease, LansaLix.PredictionId.Invalid, out FxHandle handle, out FxAbilityImpact impactFx))
            {
                positioningStyle = impactFx.PositioningStyle;
                if (BoundUnitController != null)
                    impactFx.BindEntityController(BoundUnitController, handle);
                else
                    impactFx.BindEntityFxStateController(BoundViewerFxStateController, handle);

                impactFx.BindCamera(vfxCamera, null);
                impactFx.BindAbilityTargetParams(TargetingPositionOrigin, TargetingPositionDestination, FxTargetingInfo, targetedUnit); // don't need a params obj since it is just one track

                impactFx.SetGenericFxSize(AbilityTargetingSize);

                impactFx.Play();
            }
        }

        /// <summary>
        /// Attaches to the victim's controller when it has one. Otherwise the effect is placed at
        /// the targeting end position with this component's rotation.
        /// </summary>
        private void SpawnDamageVictimFx(VisualEffectsSystem.AbilityPlayedInfo.TargetUnitInfo victim)
        {
            if (VfxRequest == null)
                return;
            if (!assetGuidHandleVictimFx.IsValid)
                return;

            if (VfxRequest.TrySpawnFx<FxDamageVictim>(
                FxAssetCategory.Damage, assetGuidHandleVictimFx, FxDespawnMode.AutoRelease, LansaLix.PredictionId.Invalid, out FxHandle handle, out FxDamageVictim damageVictimFx))
            {
                if (victim.controller != null)
                    damageVictimFx.BindEntityController(victim.controller, handle);
                else
                {
                    damageVictimFx.SetFxPosition(GetTargetingEndPosition());
                    damageVictimFx.SetFxRotation(transform.rotation);
                }

                damageVictimFx.BindCamera(vfxCamera, null);
                damageVictimFx.Play();
            }
        }

        /// <summary>
        /// Plays the common ProjectileMiss effect at the projectile's position with identity
        /// rotation; the result is not checked.
        /// </summary>
        private void SpawnProjectileMissedFx(FxProjectile projectile)
        {
            if (VfxRequest == null)
                return;

            VfxRequest.TryPlayFx(FxAssetCategory.Common, FxAssetTag.ProjectileMiss, projectile.GetFxPosition(), Quaternion.identity, LansaLix.PredictionId.Invalid);
        }

        /// <summary>
        /// Unbinds the targeting parameters and drops the cached scheduling request, so a later
        /// impact marker sends no schedule request.
        /// </summary>
        private void Clear()
        {
            UnbindAbilityTargetingParams();

            scheduling = null;
        }

        #endregion Internal

        #region Overrides
        /// <summary>
        /// Channeled effects register their handle with the unit. The handle is kept so Play can
        /// register it again after a channel restarts.
        /// </summary>
        public override void BindEntityController(WorldUnitController unitController, FxHandle handle)
        {
            BindEntityControllerInternal(unitController, handle);

            if (AbilityPlaybackMode == FxPlaybackMode.Channeled)
                unitController.RegisterChanneledVfx(handle);

            fxHandle = handle;
        }

        /// <summary>
        /// The unit is unregistered only when one is still bound, and before the base unbind runs.
        /// </summary>
        public override void UnbindEntityController()
        {
            fxHandle.Invalidate();

            if (AbilityPlaybackMode == FxPlaybackMode.Channeled)
                if (BoundUnitController != null)
                    BoundUnitController.UnregisterChanneledVfx();

            UnbindEntityControllerInternal();
        }

        /// <summary>
        /// Must run before BindAbilityTargetParams, which reads abilityPlayedInfo.targets.
        /// </summary>
        public void BindAbilityPlayedInfo(VisualEffectsSystem.AbilityPlayedInfo abilityPlayed)
        {
            abilityPlayed.CopyTo(abilityPlayedInfo);
        }

        /// <summary>
        /// The camera is cached here so spawned impact and victim effects can receive it.
        /// </summary>
        public override void BindCamera(CinemachineVirtualCamera setCamera, CinemachineBrain worldCameraBrain = null)
        {
            vfxCamera = setCamera;

            BindCameraInternal(setCamera, worldCameraBrain);
        }

        public override void UnbindCamera()
        {
            UnbindCameraInternal();
            vfxCamera = null;
        }

        /// <summary>
        /// Previous targeting is unbound first. The rotation faces from origin to target; equal
        /// positions give a zero direction, for which Unity's LookRotation returns identity.
        /// </summary>
        public void BindAbilityTargetParams(Vector3 abilityOriginPosition, Vector3 abilityTargetPosition, TargetInfo.IReadonly targetInfo)
        {
            UnbindTargetingParamsInternal();
            var dirNormalized = (abilityTargetPosition - abilityOriginPosition).normalized;
            var abilityRotation = Quaternion.LookRotation(dirNormalized, Vector3.up);
            BindAbilityTargetParamsInternal(abilityOriginPosition, abilityTargetPosition, abilityRotation, targetInfo);

            if (projectileSourceConstraint != FxConstraintLocationOption.None
                && !BoundViewerFxStateController.IsNullOrDestroyed() 
                && BoundViewerFxStateController.TryGetFxConstraintLocation(projectileSourceConstraint, out Transform desiredProjectileOrigin))
                TargetingTransformOrigin = desiredProjectileOrigin;

            // Each target is read, given the locator-based destination and written back into the
            // list.
            if (projectileDestinationConstraint != FxConstraintLocationOption.None)
            {
                for (var iTarget = 0; iTarget < abilityPlayedInfo.targets.Count; iTarget++)
                {
                    var targetedUnit = abilityPlayedInfo.targets[iTarget];
                    targetedUnit.SetTargetingDestination(projectileDestinationConstraint);
                    abilityPlayedInfo.targets[iTarget] = targetedUnit;
                }
            }

            // The first target becomes the default, and its destination transform, possibly null,
            // becomes the ability's destination transform.
            abilityPlayedInfo.TryGetFirstTarget(out defaultTargetedUnitInfo);
            TargetingTransformDestination = defaultTargetedUnitInfo.targetingDestination;

            if (NestedLineRenderer != null)
            {
                NestedLineRenderer.TargetingPositionOrigin = abilityOriginPosition;
                NestedLineRenderer.TargetingPositionDestination = abilityTargetPosition;
                NestedLineRenderer.TargetingTransformOrigin = TargetingTransformOrigin;
                NestedLineRenderer.TargetingTransformDestination = TargetingTransformDestination;
            }

            // Extensions get the same endpoints plus the played info, after the destinations above
            // are updated.
            foreach (var effect in fxAbilityCastExtensions)
            {
                effect.BindAbilityTargetParams(abilityOriginPosition, abilityTargetPosition, targetInfo, abilityPlayedInfo);
            }
        }

        /// <summary>
        /// Refreshes the destinations after the target list changes, as
        /// OnChanneledStatusEffectChange does. The destination position is copied from the
        /// transform only when one exists. The origin is left untouched, and nothing happens
        /// without valid ability data.
        /// </summary>
        public void RebindCurrentAbilityTargetParams()
        {
            if (!abilityPlayedInfo.HasValidAbilityData)
                return;

            if (projectileDestinationConstraint != FxConstraintLocationOption.None)
            {
                for (var iTarget = 0; iTarget < abilityPlayedInfo.targets.Count; iTarget++)
                {
                    var targetedUnit = abilityPlayedInfo.targets[iTarget];
                    targetedUnit.SetTargetingDestination(projectileDestinationConstraint);
                    abilityPlayedInfo.targets[iTarget] = targetedUnit;
                }
            }

            abilityPlayedInfo.TryGetFirstTarget(out defaultTargetedUnitInfo);
            TargetingTransformDestination = defaultTargetedUnitInfo.targetingDestination;
            if (TargetingTransformDestination != null)
                TargetingPositionDestination = TargetingTransformDestination.position;
            if (NestedLineRenderer != null)
            {
                if (TargetingTransformDestination != null)
                    NestedLineRenderer.TargetingPositionDestination = TargetingTransformDestination.position;
                NestedLineRenderer.TargetingTransformOrigin = TargetingTransformOrigin;
                NestedLineRenderer.TargetingTransformDestination = TargetingTransformDestination;
            }
        }

        /// <summary>
        /// Extensions are unbound first. ClearTrackedAbility reads abilityPlayedInfo.trackerHandle
        /// before Reset is called on abilityPlayedInfo.
        /// </summary>
        public void UnbindAbilityTargetingParams()
        {
            foreach (var effect in fxAbilityCastExtensions)
            {
                effect.UnbindAbilityTargetingParams();
            }

            defaultTargetedUnitInfo.Clear();
            VfxRequest?.ClearTrackedAbility(abilityPlayedInfo.trackerHandle);
            abilityPlayedInfo.Reset();
            UnbindTargetingParamsInternal();
        }

        public override PlayableDirector Director => timelineDefault;
        public override PlayableDirector OverrideDirector => timelineCustom;

        /// <summary>
        /// Stays true while any director plays, while the default projectile is visible and not yet
        /// arrived, or while any extension plays, so the effect is not seen as finished mid-flight.
        /// </summary>
        public override bool IsPlaying
        {
            get
            {
                bool isAnyDirectorPlaying = base.IsPlaying;
                if (isAnyDirectorPlaying)
                    return isAnyDirectorPlaying;

                if (defaultProjectileVisuals.IsVisible && !defaultProjectileVisuals.HasArrived)
                    return true;

                // Wingsuit FX: check if any extensions are
                foreach (var effect in fxAbilityCastExtensions)
                {
                    if (effect.IsPlaying)
                        return true;
                }

                return false;
            }
        }

        /// <summary>
        /// Acts only when not yet spawned, so repeated calls are ignored until Despawn. The line
        /// renderer spawns before the base spawn.
        /// </summary>
        public override void Spawn(bool isVisible = true)
        {
            if (!IsSpawned)
            {
                IsSynchronized = false; // resets after prowess anim
                if (NestedLineRenderer != null)
                    NestedLineRenderer.Spawn();

                SpawnAbilityInternal(isVisible);
            }
        }

        /// <summary>
        /// Acts only while spawned. It shows the weapon again if any hide option is set, zeroes the
        /// stack count, hides the visuals and default projectile, clears the targeting, and finally
        /// runs the base despawn.
        /// </summary>
        public override void Despawn(bool isVisible = true)
        {
            if (IsSpawned)
            {
                if (hideWeaponOption != FxHideWeaponOptions.Never)
                    VfxRequest?.SetUnitWeaponVisible(VisualEffectsSystem.State.RequestContext.Ability, BoundViewerEntityHandle, true);

                TrackedStatusEffectStackCount = 0;
                if (NestedLineRenderer != null)
                    NestedLineRenderer.Despawn();

                if (visualsRoot != null)
                    visualsRoot.gameObject.SetActive(false);

                defaultProjectileVisuals.Despawn(false);

                Clear();
                DespawnAbilityInternal(isVisible);
            }
        }

        /// <summary>
        /// A channeled effect with no targets does not play. Otherwise the channeled handle is
        /// registered again, the visuals root is shown and the stale impact time is cleared before
        /// the base play. Afterwards the tracked ability is marked as started.
        /// </summary>
        public override void Play()
        {
            if (AbilityPlaybackMode == FxPlaybackMode.Channeled)
            {
                if (!abilityPlayedInfo.HasTargets)
                    return;

                if (BoundUnitController != null)
                    BoundUnitController.RegisterChanneledVfx(fxHandle);
            }

            if (visualsRoot != null)
                visualsRoot.gameObject.SetActive(true);

            animationImpactTime = 0;

            PlayAbilityInternal();

            VfxRequest?.SetTrackedAbilityStartedFxPlaying(abilityPlayedInfo.trackerHandle);
        }

        /// <summary>
        /// Clears the destination transform and the line renderer. A channeled effect also unbinds
        /// its controller, which unregisters it, before the base kill with the given stop behavior.
        /// </summary>
        public override void Kill(ParticleSystemStopBehavior behavior = ParticleSystemStopBehavior.StopEmitting)
        {
            TargetingTransformDestination = null;

            if (NestedLineRenderer != null)
                NestedLineRenderer.Despawn();

            if (AbilityPlaybackMode == FxPlaybackMode.Channeled)
                UnbindEntityController();

            KillInternal(behavior);
        }

        /// <summary>
        /// Runs only while not yet initialized. It scans the extensions, turns non-empty GUIDs into
        /// asset handles, initializes the line renderer and then runs the base init.
        /// </summary>
        public override void VfxSystemInitController(VisualEffectsSystem.State.IFxRequest fxRequest = null, VisualEffectsSystem.Components comps = null)
        {
            // call to init all children
            if (!IsVfxInitialized)
            {
                InitializeAbilityCastExtensions();

                if (!string.IsNullOrEmpty(AssetAddressOptionalImpactFx))
                    assetGuidHandleImpactFx = new Guid128Handle(AssetAddressOptionalImpactFx);

                if (!string.IsNullOrEmpty(AssetAddressOptionalVictimFx))
                    assetGuidHandleVictimFx = new Guid128Handle(AssetAddressOptionalVictimFx);

                if (NestedLineRenderer != null)
                    NestedLineRenderer.VfxSystemInitController(null);

                OnVfxSystemInitAbilityInternal(fxRequest, comps);
            }
        }

        /// <summary>
        /// Clears and refills the list from children, inactive ones included.
        /// HasExtensionProjectileVisuals ends true if at least one extension has custom projectile
        /// visuals.
        /// </summary>
        void InitializeAbilityCastExtensions()
        {
            HasExtensionProjectileVisuals = false;

            fxAbilityCastExtensions.Clear();
            GetComponentsInChildren(true, fxAbilityCastExtensions);

            foreach (var effect in fxAbilityCastExtensions)
            {
                if (effect.HasCustomProjectileVisuals)
                    HasExtensionProjectileVisuals = true;
            }
        }

        /// <summary>
        /// Rescans only when a change was flagged or forceUpdate is true, and clears the flag
        /// first.
        /// </summary>
        public void RefreshAbilityCastExtensions(bool forceUpdate = false)
        {
            if (ExtensionsChanged || forceUpdate)
            {
                ExtensionsChanged = false;
                InitializeAbilityCastExtensions();
            }
        }

        /// <summary>
        /// Runs only while initialized. It clears targeting, invalidates both asset handles and
        /// then runs the base deinit.
        /// </summary>
        public override void VfxSystemDeinitController()
        {
            if (IsVfxInitialized)
            {
                Clear();

                assetGuidHandleImpactFx.Invalidate();
                assetGuidHandleVictimFx.Invalidate();


                OnVfxSystemDeinitInternal();
            }
        }

        /// <summary>
        /// Channeled mode also ticks the line renderer. The default projectile is moved only when
        /// no extension owns the projectile visuals.
        /// </summary>
        public override void VfxSystemUpdateController(VisualEffectsSystem.Components comps, float deltaTime)
        {
            switch (AbilityPlaybackMode)
            {
                default:
                case FxPlaybackMode.OneShot:
                    break;

                case FxPlaybackMode.Channeled:
                    if (NestedLineRenderer != null)
                        NestedLineRenderer.VfxSystemUpdateController(comps, deltaTime);

                    break;
            }

            VfxSystemUpdateAbilityControllerInternal(comps, deltaTime);

            if (!HasExtensionProjectileVisuals)
                UpdateDefaultProjectileVisuals(deltaTime);
        }

        /// <summary>
        /// Each frame while the projectile is visible it is moved. On arrival OnProjectileArrived
        /// runs and a return leg may start, and once done the projectile is hidden.
        /// </summary>
        private void UpdateDefaultProjectileVisuals(float deltaTime)
        {
            var projectile = defaultProjectileVisuals;
            if (projectile.IsVisible)
            {
                projectile.UpdateFxPositionRotation(deltaTime);

                if (projectile.HasArrived)
                {
                    OnProjectileArrived(projectile);

                    // primary projectile return
                    if (ProjectileReturnOption == FxProjectileReturnOptions.ReturnToCaster
                        && projectile.CanReturnHome && !projectile.IsReturningHome)
                    {
                        // Setting IsReturningHome before replaying stops a second return and makes
                        // a missed return arrival skip the miss effect.
                        projectile.IsReturningHome = true;
                        // Swap endpoints: the old destination becomes the start and the caster's
                        // origin transform becomes the destination.
                        projectile.TargetingTransformOrigin = projectile.TargetingTransformDestination;
                        projectile.TargetingTransformDestination = TargetingTransformOrigin;
                        projectile.Play();
                    }
                }

                if (projectile.IsDone)
                {
                    projectile.Despawn(false);
                }
            }
        }

        /// <summary>
        /// A positive stack count with a unit adds that unit as a target, when ability data is
        /// valid and the unit is not already a target, then rebinds, prepares the projectile and
        /// plays. Example: count 2 with a unit plays; count 0 or no unit calls Kill.
        /// </summary>
        public override void OnChanneledStatusEffectChange(int currentStackCount, WorldUnitController targetUnitController = null)
        {
            TrackedStatusEffectStackCount = currentStackCount;
            if (targetUnitController != null && TrackedStatusEffectStackCount > 0)
            {
                if (abilityPlayedInfo.HasValidAbilityData && !abilityPlayedInfo.HasTarget(targetUnitController))
                    abilityPlayedInfo.AddTargetUnit(targetUnitController, VisualEffectsSystem.AbilityPlayedInfo.STATUS_EFFECT);

                RebindCurrentAbilityTargetParams();
                PrepareDefaultProjectile();
                Play();
            }
            else
            {
                Kill();
            }
        }

        #endregion Overrides

        #region Editor
        /// <summary>
        /// Handled in OnAbilityCastPlay (OnStart), OnAnimImpactMarker and OnProjectileArrived; None
        /// spawns no impact here.
        /// </summary>
        public enum FxImpactTriggerOptions
        {
            None = FxOptions.None,
            OnAnimImpactMarker,
            OnProjectileArrived,
            OnStart,
        };

        /// <summary>
        /// Only OnProjectileArrived triggers a spawn in this class.
        /// </summary>
        public enum FxVictimTriggerOptions
        {
            None = FxOptions.None,
            OnDamagedEvent,
            OnProjectileArrived,
        };

        public enum FxPlaybackMode
        {
            OneShot,    // plays FX and automatically cleans up 
            Channeled,  // waits until manual callback 
        }
        
        public enum FxHideWeaponOptions
        {
            Never,
            OnStart,
            OnAnimImpactMarker,
        }

        public enum FxProjectileReturnOptions
        {
            None = FxOptions.None,
            ReturnToCaster, // determeined by whether or not unit has a weapon/projectile enabled
        }

        /// <summary>
        /// OnStart and OnAnimImpactMarker fire the default projectile here; None also stops it from
        /// being prepared.
        /// </summary>
        public enum FxProjectileTriggerOption
        {
            None = FxOptions.None,
            OnStart,
            OnAnimImpactMarker,
            OnTimelineFireMarker,
        }

        public enum FxTriggerFilters
        {
            None = FxOptions.None,
            PlayOnlyIfHitsTargets,
        }

        public enum FxTriggerMode
        {
            PlayedByInstigatorUnitOnly,
            PlayedByActionNodeOnly,
        }

        #endregion Editor
    }
}
