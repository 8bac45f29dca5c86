/*
 * Turns world-state change events into calls on unit viewers: animation states, combat stance,
 * floating combat text, spawn, move, ability and death animations, and the position, rotation and
 * scale of the local and remote players. The event handlers record work in the shared State
 * object: queues of pending and active ability move animations, lists of units waiting for spawn
 * or move-path animations, a map of dying units to their time of death, and last-known rotations.
 * Each Update first runs the queued handlers, then polls viewers to post completion events,
 * release finished death animations, sync player transforms, and start, advance and retire ability
 * teleports and tweens. TryGetEcsAnimationEvent turns Unity animation events into the ECS events
 * that feed the impact, cancelable and translate handlers. Events are handled only in the World
 * state with a valid local entity; they are queued during WorldTransitionIn and discarded in any
 * other state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FixedPointy;
using LansaLix;
using LansaLix.Ares;
using LansaLix.Ares.Navigation;
using LansaLix.Ares.SharedSOs;
using LansaLix.EcsEventSystem;
using LansaLix.Logging;
using LansaLix.ReplaySystem;
using LansaLix.SharedDataLoader;
using UnityEngine;
using Time = LansaLix.ReplaySystem.UnityTime.Time;
using WorldHandle = LansaLix.Ares.WorldHandle;

namespace LansaLix
{
    /// <summary>
    /// Runs on the client and owns no world data itself; everything it reads comes from the
    /// Components snapshot, and everything it remembers between frames lives in State.
    /// </summary>
    public sealed class UnitAnimationSystem : EcsSystem<UnitAnimationSystem.Components>
    {
        /// <summary>
        /// Animation event names that TryGetEcsAnimationEvent matches against a clip event's
        /// function name or string parameter. The two translate names are also used in
        /// AddAbilityMoveAnimationAwaitState to look up when, within an ability clip, a tween
        /// should begin and end.
        /// </summary>
        public const string AnimEventNameImpact = "AbilityImpact";
        public const string AnimEventNameCancelable = "AbilityCancelable";
        public const string AnimEventNameTranslateBegin = "AbilityTranslateBegin";
        public const string AnimEventNameTranslateEnd = "AbilityTranslateEnd";

        /// <summary>
        /// References gathered by Init from the application state for one run of the system.
        /// Reference fields point at live objects, but progressToNextFrame and simFrameServer are
        /// value-type copies, so they hold the numbers read when Init last ran.
        /// </summary>
        public sealed class Components : EcsComponents
        {
            //client app state
            public NetworkSystem.State.IReadonly network;
            /// <summary>
            /// Used for client-only tuning such as the death animation duration and the recenter
            /// notification text key.
            /// </summary>
            public GlobalGameData globalGameData;
            /// <summary>
            /// Fraction between the previous and current predicted frames, used to interpolate the
            /// local player's displayed position.
            /// </summary>
            public float progressToNextFrame;
            public PreviousPredictedWorldState.IReadonly worldStatePredictedPrev;
            public WorldState.IReadonly worldStatePredicted;
            public WorldState.IReadonly worldState;
            public AssetLibrary assetLibrary;
            /// <summary>
            /// The most recent server frame the client has acknowledged; remote players are only
            /// re-synced when this exceeds the frame their viewer last applied.
            /// </summary>
            public int simFrameServer;
            public WorldStateNavigation.IReadonly navigationRo;
            public VisualEffectsSystem.State.IFxRequest vfxRequest;
            public LocalizationSystem.State.IReadonly localizationRo;
            public ClientAssetDB clientAssetDB;

            // systems
            public AppViewersDB viewers;
            /// <summary>
            /// Shared mutable state for this system; the event handlers and the per-frame steps
            /// read and write the same lists through this reference.
            /// </summary>
            public UnitAnimationSystem.State unitAnimation;
            public CreateUnityEntitiesSystem.State.IControllerRemovalRequest unityEntities;
            public EventSystemState events;
            public ClientUnitState.IReadOnly clientUnitStateRo;
            public EventOrchestrationSystem.State.IScheduleRequest scheduling;
            public StatusEffectDB.IReadonly statusEffectDb;

            public override void Init(ClientApplicationState appState, GameState gameState)
            {
                network = appState.GetNetworkRo();
                // Read once here, so the interpolation in UpdateLocalPlayerMovement uses the value
                // from the moment Init ran.
                progressToNextFrame = appState.WorldClient.GetProgressToNextFrame();
                globalGameData = appState.GetAssetLibrary().GetOrLoadGlobalGameData();
                worldStatePredictedPrev = appState.WorldClient.GetPreviousPredictedWorldStateRo();
                worldStatePredicted = appState.WorldClient.GetPredictedWorldStateRo();
                worldState = appState.WorldClient.GetWorldStateRo();
                assetLibrary = appState.AssetLibrary;
                // Copied as an int, so later acknowledgements are not seen until Init runs again.
                simFrameServer = appState.WorldClient.GetMostRecentServerWorldStateFrameAckByClient();
                navigationRo = appState.WorldClient.GetNavigationRo();
                vfxRequest = appState.GetVisualEffectsStateRequest();
                localizationRo = appState.Localization;
                clientAssetDB = appState.ClientAssetDB;

                viewers = appState.AppViewersDB;
                unitAnimation = appState.UnitAnimation;
                unityEntities = appState.GetUnityEntitiesRemovalRequest();
                events = appState.EventSystemState;
                scheduling = appState.GetEventOrchestrationScheduleRequest();
                clientUnitStateRo = appState.EventOrchestration.ClientUnitStateRo;
                // Depends on worldState, which is assigned above, so this line must stay after
                // that assignment.
                statusEffectDb = worldState.GetStatusEffectDBRo();
            }

            /// <summary>
            /// Only the world-state references are dropped; the viewers, events, asset and system
            /// references stay set.
            /// </summary>
            public override void Deinit()
            {
                worldStatePredictedPrev = null;
                worldStatePredicted = null;
                worldState = null;
                statusEffectDb = null;
            }
        }

        /// <summary>
        /// Per-world animation bookkeeping. The public lists are mutated directly by the system's
        /// static helpers and handlers, while other code reads them through the IReadonly views.
        /// </summary>
        public class State : State.IReadonly
        {
            /// <summary>
            /// Handler registry tagged with this system's id; Initialize and OnEnterState_World
            /// register into it and Update decides each frame whether its events are handled,
            /// queued or discarded.
            /// </summary>
            public EcsEventSystem.EventHandlers<UnitAnimationSystem.Components> eventHandlers =
                new EcsEventSystem.EventHandlers<Components>(SystemId.UnitAnimation, true, LogGroups.Engine, nameof(UnitAnimationSystem));

            /// <summary>
            /// Maps each unit whose death animation is running to Time.realtimeSinceStartupAsDouble
            /// at the moment it started. While a unit is in this map, controller removal for it is
            /// delayed on behalf of this system; the entry is removed once AnimationOnDeathDuration
            /// has passed or when the unit respawns.
            /// </summary>
            public Dictionary<EntityHandle, double> DyingUnitToTimeOfDeathMap = new Dictionary<EntityHandle, double>();
            public IReadOnlyDictionary<EntityHandle, double> DyingUnitToTimeOfDeathMapRo => DyingUnitToTimeOfDeathMap;

            /// <summary>
            /// Last rotation pushed to each local player viewer, so rotation is written only when
            /// it changes. Cleared by Clear when leaving the world.
            /// </summary>
            Dictionary<EntityHandle, Fix> lastKnownRotation = new Dictionary<EntityHandle, Fix>();

            /// <summary>
            /// Teleport-style ability moves waiting to land. Each entry leaves the list either when
            /// the unit's impact animation event arrives or, failing that, when its main ability
            /// animation is complete.
            /// </summary>
            public List<AbilityTeleportAnimation> AbilityTeleportAnimationsPending = new List<AbilityTeleportAnimation>();
            /// <summary>
            /// Tween-style ability moves waiting to start. Entries with HasStartTag wait for the
            /// translate-begin animation event; entries without it start as soon as the main
            /// ability animation is seen to have started.
            /// </summary>
            public List<AbilityTweenAnimation> AbilityTweenAnimationsPending = new List<AbilityTweenAnimation>();
            /// <summary>
            /// Tweens currently moving a unit. Update interpolates each one every frame; an entry
            /// is removed on the translate-end event, when the main animation completes, or when
            /// its duration has elapsed.
            /// </summary>
            public List<AbilityTweenAnimation> AbilityTweenAnimationsActive = new List<AbilityTweenAnimation>();
            /// <summary>
            /// Units whose spawn animation was started and which still owe gameplay an
            /// EventSpawnAnimationComplete.
            /// </summary>
            public List<EntityHandle> UnitsWaitingForSpawnAnimationComplete = new List<EntityHandle>();
            /// <summary>
            /// Units given a move path and which still owe gameplay an EventMoveAnimationComplete.
            /// </summary>
            public List<EntityHandle> UnitsWaitingForMovePathAnimationComplete = new List<EntityHandle>();

            public IReadOnlyList<AbilityTeleportAnimation> AbilityTeleportAnimationsPendingRo => AbilityTeleportAnimationsPending;
            public IReadOnlyList<AbilityTweenAnimation> AbilityTweenAnimationsPendingRo => AbilityTweenAnimationsPending;
            public IReadOnlyList<AbilityTweenAnimation> AbilityTweenAnimationsActiveRo => AbilityTweenAnimationsActive;
            public IReadOnlyList<EntityHandle> UnitsWaitingForSpawnAnimationCompleteRo => UnitsWaitingForSpawnAnimationComplete;
            public IReadOnlyList<EntityHandle> UnitsWaitingForMovePathAnimationCompleteRo => UnitsWaitingForMovePathAnimationComplete;

            /// <summary>
            /// Only the rotation cache is reset; the animation queues, waiting lists and dying-unit
            /// map keep their contents.
            /// </summary>
            public void Clear()
            {
                lastKnownRotation.Clear();
            }

            /// <summary>
            /// Queues the positional part of an ability whose animation moves the unit. Teleports
            /// store just the destination. Tweens derive their duration from the clip's translate
            /// events: if translate-begin is at 0.2 s and translate-end is missing but the main
            /// clip lasts 0.8 s, the duration is 0.8 − 0.2 = 0.6 s. With neither an end tag nor a
            /// clip duration, the end equals the start and the duration is 0, which makes the tween
            /// jump straight to the target.
            /// </summary>
            public void AddAbilityMoveAnimationAwaitState(EntityHandle unitHandle, IDataViewerUnitGeneral generalViewer,
                AbilityAnimationTypeTag abilityAnimationTypeTag, AbilityMoveAnimationType moveAnimationType, FixVec2 fromWorldPosition,
                FixVec2 targetWorldPosition, AbilityData abilityData)
            {
                switch (moveAnimationType)
                {
                    case AbilityMoveAnimationType.Teleport:
                        AbilityTeleportAnimationsPending.Add(new AbilityTeleportAnimation
                        {
                            UnitHandle = unitHandle,
                            TargetWorldPosition = targetWorldPosition
                        });
                        break;

                    case AbilityMoveAnimationType.Tween:
                        // Whether the clip has a translate-begin event decides later how the tween
                        // is activated: by that event, or by the main animation starting.
                        bool hasStartTag;
                        float startTime;
                        hasStartTag = generalViewer.TryGetAbilityAnimationEventTime(
                            abilityAnimationTypeTag, AnimEventNameTranslateBegin, out startTime);
                        // Without a begin tag the tween is measured from the start of the clip.
                        if (!hasStartTag) startTime = 0;

                        // End time falls back first to the main clip duration, then to the start
                        // time.
                        float endTime;
                        if (!generalViewer.TryGetAbilityAnimationEventTime(
                                abilityAnimationTypeTag, AnimEventNameTranslateEnd, out endTime))
                        {
                            float animDuration;
                            endTime = generalViewer.TryGetAbilityMainAnimationDuration(
                                abilityAnimationTypeTag, out animDuration)
                                ? animDuration
                                : startTime;
                        }
                        // Clamp so that endTime >= startTime
                        endTime = MathF.Max(startTime, endTime);
                        // With the clamp above, a begin tag at 0.5 s and an end tag at 0.3 s give
                        // an end of 0.5 s and a duration of 0 rather than a negative one.
                        float duration = endTime - startTime;

                        // StartTime is left at 0 here; the real start is stamped with
                        // WithStartTime when the tween moves to the active list.
                        AbilityTweenAnimationsPending.Add(new AbilityTweenAnimation
                        {
                            UnitHandle = unitHandle,
                            FromWorldPosition = fromWorldPosition,
                            TargetWorldPosition = targetWorldPosition,
                            StartTime = 0,
                            Duration = duration,
                            HasStartTag = hasStartTag,
                        });
                        break;

                    // Nothing is queued for NONE or unknown types, so this path moves the unit
                    // nowhere; the warning is the only effect.
                    case AbilityMoveAnimationType.NONE:
                        Log.Warning(LogGroups.Animation, $"AbilityMoveAnimationType was none when unit {unitHandle} triggered ability that had MovesToTarget set: {abilityData.DebugName}");
                        break;
                    default:
                        Log.Warning(LogGroups.Animation, $"AbilityMoveAnimationType not implemented, for unit: {unitHandle} moveAnimationType: {Enum.GetName(typeof (AbilityMoveAnimationType), moveAnimationType)} AbilityData: {abilityData.DebugName}");
                        break;
                }
            }

            /// <summary>
            /// Returns true only when a rotation was already stored for this entity; previousValue
            /// is then that old value, otherwise the default Fix. The new value is stored in either
            /// case, so the next call compares against it.
            /// </summary>
            public bool TryGetAndUpdateLastKnownRotation(EntityHandle entityHandle, Fix newValue, out Fix previousValue)
            {
                bool found = false;
                if (lastKnownRotation.TryGetValue(entityHandle, out previousValue))
                {
                    found = true;
                }

                lastKnownRotation[entityHandle] = newValue;
                return found;
            }

            /// <summary>
            /// Stored by value in the pending and active lists, so changes must be made on a copy
            /// and written back into a list, which is what WithStartTime is for.
            /// </summary>
            public struct AbilityTweenAnimation
            {
                public EntityHandle UnitHandle;
                public FixVec2 FromWorldPosition;
                public FixVec2 TargetWorldPosition;
                public double StartTime;
                public float Duration;
                public bool HasStartTag;

                /// <summary>
                /// Returns a modified copy and leaves the original untouched; callers add the copy
                /// to the active list.
                /// </summary>
                public AbilityTweenAnimation WithStartTime(double setStartTime)
                {
                    AbilityTweenAnimation copy = this;
                    copy.StartTime = setStartTime;
                    return copy;
                }
            }

            /// <summary>
            /// Only the destination is kept; a teleport has no timing of its own and fires on the
            /// impact event or when the main animation completes.
            /// </summary>
            public struct AbilityTeleportAnimation
            {
                public EntityHandle UnitHandle;
                public FixVec2 TargetWorldPosition;
            }

            /// <summary>
            /// Read-only view of State for other systems; it exposes the dying-unit map and the
            /// animation and waiting lists but not the rotation cache or any mutation.
            /// </summary>
            public interface IReadonly
            {
                IReadOnlyDictionary<EntityHandle, double> DyingUnitToTimeOfDeathMapRo { get; }
                IReadOnlyList<AbilityTeleportAnimation> AbilityTeleportAnimationsPendingRo { get; }
                IReadOnlyList<AbilityTweenAnimation> AbilityTweenAnimationsPendingRo { get; }
                IReadOnlyList<AbilityTweenAnimation> AbilityTweenAnimationsActiveRo { get; }
                IReadOnlyList<EntityHandle> UnitsWaitingForSpawnAnimationCompleteRo { get; }
                IReadOnlyList<EntityHandle> UnitsWaitingForMovePathAnimationCompleteRo { get; }
            }
        }

        /// <summary>
        /// Registers every handler that stays active for the whole life of the system. The remote
        /// player movement frame handler is not here; it is registered only on entering the World
        /// state.
        /// </summary>
        public override void Initialize(UnitAnimationSystem.Components comps)
        {
            comps.unitAnimation.eventHandlers.Subscribe<EventOnCharacterClassSet>(
                comps.events, HandleEventOnCharacterClassSet);
            comps.unitAnimation.eventHandlers.Subscribe<EventOnPlayerClassChanged>(
                comps.events, HandleEventOnPlayerClassChanged);
            comps.unitAnimation.eventHandlers.Subscribe<EventOnUnitEnterCombat>(
                comps.events, HandleEventOnUnitEnterCombat);
            comps.unitAnimation.eventHandlers.Subscribe<EventOnUnitExitCombat>(
                comps.events, HandleEventOnUnitExitCombat);
            comps.unitAnimation.eventHandlers.Subscribe<EventOnAISetIntent>(
                comps.events, HandleEventOnAISetIntent);
            comps.unitAnimation.eventHandlers.Subscribe<EventOnAISetDirectAttackIntent>(
                comps.events, HandleEventOnAISetDirectAttackIntent);
            comps.unitAnimation.eventHandlers.Subscribe<EventOnAIClearIntent>(
                comps.events, HandleEventOnAIClearIntent);
            comps.unitAnimation.eventHandlers.Subscribe<EventOnAIClearDirectAttackIntent>(
                comps.events, HandleEventOnAIClearSetDirectAttackIntent);
            comps.unitAnimation.eventHandlers.Subscribe<EventOnAIStateChanged>(
                comps.events, HandleEventOnAIStateChanged);
            comps.unitAnimation.eventHandlers.Subscribe<EventOnUnitPlayedAbility>(
                comps.events, HandleEventOnUnitPlayedAbility);
            comps.unitAnimation.eventHandlers.Subscribe<EventAbilityAnimationOnTranslateBegin>(
                comps.events, HandleEventAbilityAnimationOnTranslateBegin);
            comps.unitAnimation.eventHandlers.Subscribe<EventAbilityAnimationOnTranslateEnd>(
                comps.events, HandleEventAbilityAnimationOnTranslateEnd);
            comps.unitAnimation.eventHandlers.Subscribe<EventAbilityAnimationOnImpact>(
                comps.events, HandleEventAbilityAnimationOnImpact);
            comps.unitAnimation.eventHandlers.Subscribe<EventAbilityAnimationOnCancelable>(
                comps.events, HandleEventAbilityAnimationOnCancelable);
            comps.unitAnimation.eventHandlers.Subscribe<EventAnimationComplete>(
                comps.events, HandleEventAnimationComplete);
            comps.unitAnimation.eventHandlers.Subscribe<EventOnUnitMoved>(
                comps.events, HandleEventOnUnitMoved);
            comps.unitAnimation.eventHandlers.Subscribe<EventOnUnitRotated>(
                comps.events, HandleEventOnUnitRotated);
            comps.unitAnimation.eventHandlers.Subscribe<EventOnUnitTeleported>(
                comps.events, HandleEventOnUnitTeleported);
            comps.unitAnimation.eventHandlers.Subscribe<EventOnUnitDamaged>(
                comps.events, HandleEventOnUnitDamaged);
            comps.unitAnimation.eventHandlers.Subscribe<EventOnUnitHealed>(
                comps.events, HandleEventOnUnitHealed);
            comps.unitAnimation.eventHandlers.Subscribe<EventOnUnitResourceModified>(
                comps.events, HandleEventOnUnitResourceModified);
            comps.unitAnimation.eventHandlers.Subscribe<EventOnUnitGainedEnergyShield>(
                comps.events, HandleEventOnUnitGainedEnergyShield);
            comps.unitAnimation.eventHandlers.Subscribe<EventOnUnitGainedCurrency>(
                comps.events, HandleEventOnUnitGainedCurrency);
            comps.unitAnimation.eventHandlers.Subscribe<EventOnUnitDied>(
                comps.events, HandleEventOnUnitDied);
            comps.unitAnimation.eventHandlers.Subscribe<EventOnUnitRespawned>(
                comps.events, HandleEventOnUnitRespawned);
            comps.unitAnimation.eventHandlers.Subscribe<EventOnUnitStatusEffectStacksAdded>(
                comps.events, HandleEventOnUnitStatusEffectStacksAdded);
            comps.unitAnimation.eventHandlers.Subscribe<EventOnUnitStatusEffectStacksRemoved>(
                comps.events, HandleEventOnUnitStatusEffectStacksRemoved);
            comps.unitAnimation.eventHandlers.Subscribe<EventControllerQueuedForDestruction>(
                comps.events, HandleEventControllerQueuedForDestruction);
            comps.unitAnimation.eventHandlers.Subscribe<EventOnTotemMoved>(
                comps.events, HandleEventOnTotemMoved);
            comps.unitAnimation.eventHandlers.Subscribe<EventOnTotemAuraAdded>(
                comps.events, HandleEventOnTotemAuraAdded);
            comps.unitAnimation.eventHandlers.Subscribe<EventOnTotemAuraRemoved>(
                comps.events, HandleEventOnTotemAuraRemoved);
            comps.unitAnimation.eventHandlers.Subscribe<EventAdjustWorldScreenUIVisibility>(
                comps.events, HandleEventAdjustWorldScreenUIVisibility);
            comps.unitAnimation.eventHandlers.Subscribe<EventOnUnitAdded>(
                comps.events, HandleEventOnUnitAdded);
            comps.unitAnimation.eventHandlers.Subscribe<EventOnUnitStatusEffectAction>(
                comps.events, HandleEventOnUnitStatusEffectAction);
            comps.unitAnimation.eventHandlers.Subscribe<EventOnInteractableTransitionFailed>(
                comps.events, HandleEventOnInteractableTransitionFailed);
            comps.unitAnimation.eventHandlers.Subscribe<EventOnPickupActivationFailed>(
                comps.events, HandleEventOnPickupActivationFailed);
            comps.unitAnimation.eventHandlers.Subscribe<EventOnLootInteractionBlocked>(
                comps.events, HandleEventOnLootInteractionBlocked);
            comps.unitAnimation.eventHandlers.Subscribe<EventOnUnitPreSpawningDone>(
                comps.events, HandleEventOnUnitPreSpawningDone);
            comps.unitAnimation.eventHandlers.Subscribe<EventFireUnusableCombatOnlyConsumableNotification>(
                comps.events, HandleEventFireUnusableCombatOnlyConsumableNotification);
            comps.unitAnimation.eventHandlers.Subscribe<EventInvalidAbilityTargetNotification>(
                comps.events, HandleEventInvalidAbilityTargetNotification);
            comps.unitAnimation.eventHandlers.Subscribe<EventOnRecenterPlayerNotification>(
                comps.events, HandleEventOnRecenterPlayerNotification);
            comps.unitAnimation.eventHandlers.Subscribe<EventOnTurnPhaseWorldSync>(
                comps.events, HandleEventOnTurnPhaseWorldSync);
            comps.unitAnimation.eventHandlers.Subscribe<EventGenericNotification>(
                comps.events, HandleEventGenericNotification);
        }

        /// <summary>
        /// Removes every subscription made through this registry, including the world-only one if
        /// still present.
        /// </summary>
        public override void Deinitialize(UnitAnimationSystem.Components comps)
        {
            comps.unitAnimation.eventHandlers.UnsubscribeAll(comps.events);
        }

        /// <summary>
        /// Remote player movement frames are only listened to while in the world.
        /// </summary>
        public override void OnEnterState_World(UnitAnimationSystem.Components comps)
        {
            comps.unitAnimation.eventHandlers.Subscribe<EventOnRemotePlayerMovementFrame>(
                comps.events, HandleEventOnRemotePlayerMovementFrame, false);
        }

        /// <summary>
        /// Drops the world-only subscription and resets the rotation cache, so a later world starts
        /// with no remembered rotations.
        /// </summary>
        public override void OnEnterState_WorldTransitionOut(UnitAnimationSystem.Components comps, bool transitionInFailed)
        {
            comps.unitAnimation.eventHandlers.Unsubscribe<EventOnRemotePlayerMovementFrame>(comps.events);
            comps.unitAnimation.Clear();
        }

        /// <summary>
        /// Order matters: handlers run first so that waits and tweens they queue are processed this
        /// same frame; tweens are activated before they are advanced, so a new tween is positioned
        /// on its first frame; and they are advanced before removal, so a tween whose time ran out
        /// is written at full progress before it is dropped.
        /// </summary>
        public override void Update(UnitAnimationSystem.Components comps, GameState gameState)
        {
            // Skip processing events if there is not a valid network handle
            if (gameState != GameState.World && gameState != GameState.WorldTransitionIn)
            {
                // Outside the world states the events are thrown away rather than kept for later.
                comps.unitAnimation.eventHandlers.DiscardEvents(comps.events);
                return;
            }

            if (gameState == GameState.WorldTransitionIn || comps.network.LocalEntityHandle.IsInvalid)
            {
                // During transition-in, or before the local entity is known, events are held so
                // they can be handled once the world is ready.
                comps.unitAnimation.eventHandlers.QueueEvents(comps.events);
                return;
            }

            comps.unitAnimation.eventHandlers.HandleEvents(comps.events, comps);

            EventDB eventDB = comps.events.GetEventDB();

            UnitCombatDB.IReadonly unitCombatDbRo = comps.worldState.GetUnitCombatDBRo();
            WorldBoardDB.IReadonly worldBoardDbRo = comps.worldState.GetWorldBoardDBRo();
            WorldStateNavigation.IReadonly navigationRo = comps.navigationRo;

            // Real time since startup is used only for death timing; the tween steps below read
            // Time.timeAsDouble, a separate clock.
            double currentTime = Time.realtimeSinceStartupAsDouble;
            CheckAndNotifySpawnAnimationComplete(comps, eventDB);
            CheckAndNotifyMoveAnimationComplete(comps, eventDB);
            RemoveGameObjectsOnFinishedUnitDeathAnimations(comps, currentTime);
            UpdateLocalPlayerMovement(comps);
            UpdateRemotePlayerMovement(comps, unitCombatDbRo, worldBoardDbRo, navigationRo);

            TriggerPendingTeleportsOnFinishedAbilityAnimations(comps);
            ActivatePendingTweensOnStartedAbilityAnimations(comps);
            UpdateTweensForActiveAbilityAnimations(comps);
            RemoveTweensOnFinishedAbilityAnimations(comps);
        }

        /// <summary>
        /// Posts EventSpawnAnimationComplete for each waiting unit whose spawn animation has
        /// finished, or that died, or whose viewer is gone, so gameplay is never left waiting on a
        /// unit that cannot finish. Completed units are gathered first and removed afterwards
        /// because the waiting list cannot be changed while it is enumerated. A handle listed twice
        /// produces two events and two removals.
        /// </summary>
        private static void CheckAndNotifySpawnAnimationComplete(Components comps, EventDB eventDB)
        {
            // This is fire and forget for spawned in units, 
            // Spawning on as they are recreated should send an event when the Animation is complete as maybe they are not spawning on
            using (GenericPools.GetList(out List<EntityHandle> completedSpawningUnits))
            {
                // add units that have complete their SPAWN animations
                foreach (EntityHandle unitHandle in comps.unitAnimation.UnitsWaitingForSpawnAnimationComplete)
                {
                    // A dead or dying unit counts as finished.
                    if (IsUnitDead(unitHandle, comps.unityEntities, comps.clientUnitStateRo, comps.worldState))
                    {
                        Log.Info(LogGroups.Animation, $"Unit died while wating for spawn animation event to be reached: {unitHandle}");
                        completedSpawningUnits.Add(unitHandle);
                    }
                    else if (comps.viewers.TryGetViewer(unitHandle, out IDataViewerUnitGeneral generalUnitViewer))
                    {
                        if (generalUnitViewer.IsSpawnAnimationComplete())
                        {
                            completedSpawningUnits.Add(unitHandle);
                        }
                    }
                    else
                    {
                        // No viewer means the animation can no longer be observed, so the unit is
                        // released as complete.
                        Log.Warning(LogGroups.Gameplay, $"Data Viewer for unit animation was removed while wating for spawn animation event to be reached: {unitHandle}");
                        completedSpawningUnits.Add(unitHandle);
                    }
                }

                // clear those units from the encountered lists & inform the gameplay
                foreach (EntityHandle entityHandle in completedSpawningUnits)
                {
                    var eventSpawnAnimationComplete = EventSpawnAnimationComplete.Create(entityHandle);
                    eventDB.AddEvent(eventSpawnAnimationComplete);
                    comps.unitAnimation.UnitsWaitingForSpawnAnimationComplete.Remove(entityHandle);
                }
            }
        }

        /// <summary>
        /// Same pattern as the spawn check, for move paths: dead units, units without a viewer, and
        /// units whose viewer is not an AI viewer all count as complete immediately; only an AI
        /// viewer still walking its path keeps the unit in the list.
        /// </summary>
        private static void CheckAndNotifyMoveAnimationComplete(Components comps, EventDB eventDB)
        {
            using (GenericPools.GetList(out List<EntityHandle> completedMoveUnits))
            {
                // add units that have complete their MOVE animations
                foreach (EntityHandle unitHandle in comps.unitAnimation.UnitsWaitingForMovePathAnimationComplete)
                {
                    if (IsUnitDead(unitHandle, comps.unityEntities, comps.clientUnitStateRo, comps.worldState))
                    {
                        Log.Info(LogGroups.Animation, $"Unit died while wating for move animation event to be reached: {unitHandle}");
                        completedMoveUnits.Add(unitHandle);
                    }
                    else if (comps.viewers.TryGetViewer(unitHandle, out IDataViewerUnitGeneral generalUnitViewer))
                    {
                        // Only an AI viewer reports move-path progress; any other viewer type
                        // falls through to the else branch and is treated as finished.
                        if (generalUnitViewer is IDataViewerUnitAI unitAI && !unitAI.IsUnitMovePathAnimationComplete())
                        {
                            // intentional noop
                        }
                        else
                        {
                            completedMoveUnits.Add(unitHandle);
                        }
                    }
                    else
                    {
                        Log.Warning(LogGroups.Gameplay, $"Data Viewer for unit animation was removed while wating for move animation event to be reached: {unitHandle}");
                        completedMoveUnits.Add(unitHandle);
                    }
                }

                // clear those units from the encountered lists & inform the gameplay
                foreach (EntityHandle move in completedMoveUnits)
                {
                    // One completion event per finished unit, then the unit is taken out of the
                    // waiting list.
                    EventMoveAnimationComplete eventMoveAnimationComplete = EventMoveAnimationComplete.Create(move);
                    eventDB.AddEvent(eventMoveAnimationComplete);
                    comps.unitAnimation.UnitsWaitingForMovePathAnimationComplete.Remove(move);
                }
            }
        }

        /// <summary>
        /// Checks in order: the controller is dead or dying; the unit is not known to the client
        /// unit state; or the client unit state reports it as dead. If the last lookup fails, the
        /// unit is treated as alive.
        /// </summary>
        private static bool IsUnitDead(EntityHandle unitHandle, CreateUnityEntitiesSystem.State.IControllerRemovalRequest unityEntities, ClientUnitState.IReadOnly clientUnitState, WorldState.IReadonly worldStateRo)
        {
            bool found = false;
            //  `ClientUnitState.IReadOnly clientUnitState` will not be cleaned up yet in this scenario.
            if (unityEntities.IsEntityControllerDeadOrDying(unitHandle))
            {
                found = true;
            }
            else if (!clientUnitState.HasUnit(unitHandle, false))
            {
                found = true;
            }
            else if (clientUnitState.TryGetIsDead(unitHandle, worldStateRo, out var isDead))
            {
                found = isDead;
            }
            return found;
        }

        /// <summary>
        /// Releases units whose death animation has had time to play. For example, with
        /// AnimationOnDeathDuration 2.5 and a death at 100.0, the unit stays at 102.4 and is
        /// released at 102.5: its entry is removed and the removal delay this system placed on its
        /// controller is cleared.
        /// </summary>
        private static void RemoveGameObjectsOnFinishedUnitDeathAnimations(Components comps, double currentTime)
        {
            // Read each frame from global data, so a change to the configured duration also
            // applies to units already dying.
            float deathAnimDurationSeconds = (float) comps.globalGameData.GetClientOnlyPropertiesData().AnimationOnDeathDuration;

            using (GenericPools.GetList(out List<EntityHandle> recentlyDeadUnits))
            {
                // Matches are collected first because the map cannot be modified while it is
                // enumerated.
                foreach (KeyValuePair<EntityHandle, double> unitHandleToTimeOfDeathPair in comps.unitAnimation.DyingUnitToTimeOfDeathMap)
                {
                    EntityHandle unitHandle = unitHandleToTimeOfDeathPair.Key;
                    double timeOfDeath = unitHandleToTimeOfDeathPair.Value;
                    if (currentTime - timeOfDeath >= deathAnimDurationSeconds)
                    {
                        recentlyDeadUnits.Add(unitHandle);
                    }
                }

                foreach (EntityHandle unitHandle in recentlyDeadUnits)
                {
                    Log.Info(LogGroups.Animation, $"[UnitAnimationSystem] Clear DelayControllerRemoval for Unit: {unitHandle}");
                    comps.unitAnimation.DyingUnitToTimeOfDeathMap.Remove(unitHandle);
                    comps.unityEntities.SetDelayEntityControllerRemovalForSystem(SystemId.UnitAnimation, unitHandle, false);
                }
            }
        }

        /// <summary>
        /// Drives local player viewers from the predicted world state rather than the authoritative
        /// one, interpolated toward the next frame. For example, a previous position (0, 0), a
        /// current position (4, 2) and progress 0.25 give (0, 0) + (4, 2) × 0.25 = (1, 0.5).
        /// </summary>
        private static void UpdateLocalPlayerMovement(Components comps)
        {
            if (comps.viewers.TryGetViewers(out IList<IDataViewerUnitLocalPlayer> localPlayerUnits))
            {
                WorldBoardDB.IReadonly worldBoardDbPredictedRo = comps.worldStatePredicted.GetWorldBoardDBRo();
                UnitCombatDB.IReadonly unitCombatPredictedRo = comps.worldStatePredicted.GetUnitCombatDBRo();

                foreach (IDataViewerUnitLocalPlayer localPlayerUnit in localPlayerUnits)
                {
                    EntityHandle entityHandle = localPlayerUnit.EntityHandle;
                    // Units missing from either the predicted board or the combat DB are left
                    // untouched this frame.
                    if (worldBoardDbPredictedRo.GetHasEntity(entityHandle) && unitCombatPredictedRo.GetHasEntity(entityHandle))
                    {
                        FixVec2 worldPos = worldBoardDbPredictedRo.GetEntityPosition(entityHandle);
                        Fix worldRot = worldBoardDbPredictedRo.GetEntityRotation(entityHandle);
                        FixVec3 worldScale = worldBoardDbPredictedRo.GetEntityScale(entityHandle);

                        // Previous predicted state
                        if (comps.worldStatePredictedPrev.GetHasEntity(entityHandle))
                        {
                            FixVec2 worldposPrev = comps.worldStatePredictedPrev.GetEntityPosition(entityHandle);

                            // Linear interpolation to be displayed between the previous and current frames
                            worldPos = worldposPrev + ((worldPos - worldposPrev) * comps.progressToNextFrame.FloatToFix());
                        }

                        localPlayerUnit.SetUnitWorldPositionWithMoveAnimation(worldPos);

                        // Rotation is written when there is no stored value yet or when it differs
                        // from the stored one; scale is written every frame.
                        if (localPlayerUnit.EntityHandle.IsValid)
                        {
                            if (!comps.unitAnimation.TryGetAndUpdateLastKnownRotation(localPlayerUnit.EntityHandle, worldRot, out Fix previousRotation) 
                                || worldRot != previousRotation)
                            {
                                localPlayerUnit.SetEntityRotation(worldRot);
                            }
                        }
                        
                        localPlayerUnit.SetEntityScale(worldScale);
                    }
                }
            }
        }
        
        /// <summary>
        /// Syncs remote player viewers from the authoritative world state, at most once per
        /// acknowledged server frame. For example, a viewer last set at frame 10 is skipped while
        /// simFrameServer is 10 and is updated and stamped with 11 once it reaches 11.
        /// </summary>
        private static void UpdateRemotePlayerMovement(Components comps, UnitCombatDB.IReadonly unitCombatDbRo, WorldBoardDB.IReadonly worldBoardDbRo, WorldStateNavigation.IReadonly navigationRo)
        {
            if (comps.viewers.TryGetViewers(out IList<IDataViewerUnitRemotePlayer> remotePlayerUnits))
            {
                foreach (IDataViewerUnitRemotePlayer remotePlayerUnit in remotePlayerUnits)
                {
                    EntityHandle entityHandle = remotePlayerUnit.EntityHandle;
                    if (worldBoardDbRo.GetHasEntity(entityHandle) && unitCombatDbRo.GetHasEntity(entityHandle) && comps.simFrameServer > remotePlayerUnit.GetSimFrameSet())
                    {
                        remotePlayerUnit.SetUnitWorldPositionWithMoveAnimation(worldBoardDbRo.GetEntityPosition(entityHandle));
                        remotePlayerUnit.SetEntityRotation(worldBoardDbRo.GetEntityRotation(entityHandle)); 
                        remotePlayerUnit.SetEntityScale(worldBoardDbRo.GetEntityScale(entityHandle));

                        remotePlayerUnit.SetSimFrameSet(comps.simFrameServer);
                    }
                }
            }
        }

        /// <summary>
        /// Fallback for teleports whose impact event never fired: once the main ability animation
        /// is complete the unit is placed at its destination. Indexes are collected in ascending
        /// order and removed from the end, so earlier removals do not shift later ones; indexes [1,
        /// 3] remove 3 and then 1.
        /// </summary>
        private static void TriggerPendingTeleportsOnFinishedAbilityAnimations(Components comps)
        {
            using (GenericPools.GetList(out List<int> indexesToRemove))
            {
                int index = 0;
                foreach (State.AbilityTeleportAnimation animation in comps.unitAnimation.AbilityTeleportAnimationsPending)
                {
                    // A teleport whose viewer is missing stays pending.
                    if (comps.viewers.TryGetViewer(animation.UnitHandle, out IDataViewerUnitGeneral unitViewer) && unitViewer.IsAbilityMainAnimationComplete())
                    {
                        UpdateTeleportViewers(comps, animation.UnitHandle, animation.TargetWorldPosition);
                        indexesToRemove.Add(index);
                    }
                    index++;
                }

                for (int i = indexesToRemove.Count - 1; i >= 0; i--)
                {
                    Log.Debug(LogGroups.Animation, $"Finished teleport anim: {Time.timeAsDouble}");
                    comps.unitAnimation.AbilityTeleportAnimationsPending.RemoveAt(indexesToRemove[i]);
                }
            }
        }

        /// <summary>
        /// Starts only tweens that have no translate-begin tag; tagged ones are started by
        /// HandleEventAbilityAnimationOnTranslateBegin. The start is stamped with the current
        /// Time.timeAsDouble, the same clock the update and removal steps use.
        /// </summary>
        private static void ActivatePendingTweensOnStartedAbilityAnimations(Components comps)
        {
            using (GenericPools.GetList(out List<int> indexesToRemove))
            {
                int index = 0;
                foreach (State.AbilityTweenAnimation animation in comps.unitAnimation.AbilityTweenAnimationsPending)
                {
                    if (!animation.HasStartTag && 
                        comps.viewers.TryGetViewer(animation.UnitHandle, out IDataViewerUnitGeneral unitViewer) && 
                        unitViewer.IsAbilityMainAnimationStarted())
                    {
                        comps.unitAnimation.AbilityTweenAnimationsActive.Add(animation.WithStartTime(Time.timeAsDouble));
                        indexesToRemove.Add(index);
                    }
                    index++;
                }

                for (int i = indexesToRemove.Count - 1; i >= 0; i--)
                {
                    Log.Debug(LogGroups.Animation, $"Started tween anim w/ no tag: {Time.timeAsDouble}");
                    comps.unitAnimation.AbilityTweenAnimationsPending.RemoveAt(indexesToRemove[i]);
                }
            }
        }

        /// <summary>
        /// Interpolates each active tween from its start to its target. For example, with duration
        /// 0.6 started at 10.0, at 10.3 progress is 0.3 / 0.6 = 0.5 and the unit is placed halfway;
        /// progress is clamped to 0..1, and a zero duration uses Fix.One so the unit lands on the
        /// target at once.
        /// </summary>
        private static void UpdateTweensForActiveAbilityAnimations(Components comps)
        {
            foreach (State.AbilityTweenAnimation animation in comps.unitAnimation.AbilityTweenAnimationsActive)
            {
                Fix progressDistance = animation.Duration > 0
                    ? MathF.Max(0, Math.Min(1, (float)(Time.timeAsDouble - animation.StartTime) / animation.Duration)).ToFix()
                    : Fix.One;

                FixVec2 updatedWorldPos = animation.FromWorldPosition + progressDistance * (animation.TargetWorldPosition - animation.FromWorldPosition);
                // The computed point is written as a direct position set through the same helper
                // used for teleports.
                UpdateTeleportViewers(comps, animation.UnitHandle, updatedWorldPos);
            }
        }

        /// <summary>
        /// Retires active tweens whose main animation has completed or whose duration has elapsed,
        /// whichever the check meets first. A tween whose viewer cannot be found is kept in the
        /// list. Removal runs back to front for the same index-shift reason as the teleport step.
        /// </summary>
        private static void RemoveTweensOnFinishedAbilityAnimations(Components comps)
        {
            using (GenericPools.GetList(out List<int> indexesToRemove))
            {
                int index = 0;
                foreach (State.AbilityTweenAnimation animation in comps.unitAnimation.AbilityTweenAnimationsActive)
                {
                    if (comps.viewers.TryGetViewer(animation.UnitHandle, out IDataViewerUnitGeneral unitViewer))
                    {
                        if (unitViewer.IsAbilityMainAnimationComplete())
                        {
                            Log.Debug(LogGroups.Animation, $"Tween anim completed without hitting end tag: {Time.timeAsDouble} {animation.UnitHandle}");
                            indexesToRemove.Add(index);
                        }
                        else if ((float)(Time.timeAsDouble - animation.StartTime) >= animation.Duration)
                        {
                            Log.Debug(LogGroups.Animation, $"Tween anim duration elapsed while still going: {Time.timeAsDouble} {animation.UnitHandle}");
                            indexesToRemove.Add(index);
                        }
                    }
                    index++;
                }

                for (int i = indexesToRemove.Count - 1; i >= 0; i--)
                {
                    comps.unitAnimation.AbilityTweenAnimationsActive.RemoveAt(indexesToRemove[i]);
                }
            }
        }

        /// <summary>
        /// Sets whether the player's animation service yields to animator commands, which is how
        /// ability animation canceling is switched on and off. Does nothing if the unit has no
        /// player viewer, the viewer is destroyed, or it has no animation service.
        /// </summary>
        private static void AllowUnitPlayerAnimationCanceling(bool setAllowed, EntityHandle entHandle, Components comps)
        {
            if (comps.viewers.TryGetViewer(entHandle, out IDataViewerUnitPlayer unitPlayerViewer) &&
                !unitPlayerViewer.IsNullOrDestroyed() && 
                unitPlayerViewer.AnimationService != null)
            {
                unitPlayerViewer.AnimationService.ServiceYieldToAnimatorCommands = setAllowed;
            }
        }

        #region Event Handlers
        /// <summary>
        /// Class changes from either event reach the player viewer through
        /// UpdateCharacterClassViewer.
        /// </summary>
        private void HandleEventOnCharacterClassSet(EventOnCharacterClassSet ev, bool wasQueued, Components comps)
        {
            UpdateCharacterClassViewer(comps, ev.WorldStateChange.UnitEntityHandle, ev.WorldStateChange.CharacterClassData);
        }

        private void HandleEventOnPlayerClassChanged(EventOnPlayerClassChanged ev, bool wasQueued, Components comps)
        {
            UpdateCharacterClassViewer(comps, ev.WorldStateChange.PlayerUnitHandle, ev.WorldStateChange.ClassData);
        }

        /// <summary>
        /// Sets combat stance for living player units in the given combat zone. The PlayerTurn and
        /// FINAL phases count as the player's own turn and show out of combat; every other phase
        /// shows the in-combat stance.
        /// </summary>
        private void HandleEventOnTurnPhaseWorldSync(EventOnTurnPhaseWorldSync ev, bool wasQueued, Components comps)
        {
            // Combat zone membership is read from the authoritative world state, not the predicted
            // one.
            UnitCombatDB.IReadonly unitCombatDbRo = comps.worldState.GetUnitCombatDBRo();
            bool isOpponentTurn;
            EntityHandle combatEncounterHandle = ev.WorldStateChange.CombatZoneEntityHandle;

            switch (ev.WorldStateChange.NewTurnPhase)
            {
                case TurnPhase.PlayerTurn:
                case TurnPhase.FINAL:
                    isOpponentTurn = false;
                    break;
                default:
                    isOpponentTurn = true;
                    break;
            }

            if (comps.viewers.TryGetViewers(out IList<IDataViewerUnitPlayer> unitPlayers))
            {
                foreach (IDataViewerUnitPlayer unitPlayer in unitPlayers)
                {
                    if (!IsUnitDead(unitPlayer.EntityHandle, comps.unityEntities, comps.clientUnitStateRo, comps.worldState))
                    {
                        EntityHandle unitZoneHandle = unitCombatDbRo.GetCombatZoneEntityHandle(unitPlayer.EntityHandle);
                        // Only player units in the combat zone named by the event change stance;
                        // players in other zones are left as they are.
                        if (unitZoneHandle == combatEncounterHandle)
                        {
                            // always reset first because of chained turn phase logic from AI quick playing to opponent turn
                            if (isOpponentTurn)
                            {
                                unitPlayer.SetUnitInCombatAnimation();
                            }
                            else
                            {
                                unitPlayer.SetUnitOutOfCombatAnimation();
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Enter and exit combat simply switch the player viewer's stance; non-player units have no
        /// player viewer and are ignored.
        /// </summary>
        private void HandleEventOnUnitEnterCombat(EventOnUnitEnterCombat ev, bool wasQueued, Components comps)
        {
            WorldStateChangeUnitEnterCombat change = ev.WorldStateChange;
            UpdateEnterCombatViewer(comps, change.UnitEntityHandle);
        }

        private void HandleEventOnUnitExitCombat(EventOnUnitExitCombat ev, bool wasQueued, Components comps)
        {
            WorldStateChangeUnitExitCombat change = ev.WorldStateChange;
            UpdateExitCombatViewer(comps, change.UnitEntityHandle);
        }

        /// <summary>
        /// Both intent-set events pass the ability so its custom intent animation tag, if any, can
        /// be shown; abilities without such a tag change nothing.
        /// </summary>
        private void HandleEventOnAISetIntent(EventOnAISetIntent ev, bool wasQueued, Components comps)
        {
            WorldStateChangeAiActionIntentSet change = ev.WorldStateChange;
            TriggerIntentAnimationStateChangeViewer(comps, change.OwnerUnitHandle, change.AbilityData);
        }

        private void HandleEventOnAISetDirectAttackIntent(EventOnAISetDirectAttackIntent ev, bool wasQueued, Components comps)
        {
            WorldStateChangeAiActionDirectAttackIntentSet change = ev.WorldStateChange;
            TriggerIntentAnimationStateChangeViewer(comps, change.OwnerUnitHandle, change.AbilityData);
        }
        
        /// <summary>
        /// Clearing an intent resets the viewer's intent state to an empty string.
        /// </summary>
        private void HandleEventOnAIClearIntent(EventOnAIClearIntent ev, bool wasQueued, Components comps)
        {
            WorldStateChangeAiActionIntentCleared change = ev.WorldStateChange;
            TriggerIntentAnimationStateClearViewer(comps, change.UnitEntityHandle);
        }

        private void HandleEventOnAIClearSetDirectAttackIntent(EventOnAIClearDirectAttackIntent ev, bool wasQueued, Components comps)
        {
            WorldStateChangeAiActionDirectAttackIntentCleared change = ev.WorldStateChange;
            TriggerIntentAnimationStateClearViewer(comps, change.UnitHandle);
        }

        /// <summary>
        /// The AI state name is passed straight through as the viewer's animation state.
        /// </summary>
        private void HandleEventOnAIStateChanged(EventOnAIStateChanged ev, bool wasQueued, Components comps)
        {
            WorldStateChangeAiStateChanged change = ev.WorldStateChange;
            TriggerAnimationStateChangeViewer(comps, change.UnitHandle, change.NewAIState);
        }

        /// <summary>
        /// Skips immobile units, abilities played from an action node, and units that are dying or
        /// no longer in the combat DB. Otherwise, if the ability has an animation tag, it plays
        /// through TriggerPlayAbilityViewer; without a tag, a moving ability snaps the unit to its
        /// modified target. When HasAnimation is false, nothing is done.
        /// </summary>
        private void HandleEventOnUnitPlayedAbility(EventOnUnitPlayedAbility ev, bool wasQueued, Components comps)
        {
            WorldStateChangeUnitPlayAbility change = ev.WorldStateChange;
            EventDB eventDB = comps.events.GetEventDB();
            UnitCombatDB.IReadonly unitCombatDbRo = comps.worldState.GetUnitCombatDBRo();
            if (change.IsUnitImmobile)
            {
                Log.Info(LogGroups.Animation, $"[UnitAnimationSystem] Received EventOnUnitPlayedAbility - skipping immobile Unit {change.UnitEntityHandle}");
            }
            else if (change.WasPlayedFromActionNode)
            {
                Log.Info(LogGroups.Animation, $"[UnitAnimationSystem] Received EventOnUnitPlayedAbility - skipping ability played from action node {change.UnitEntityHandle}");
            }
            else if (comps.unityEntities.IsEntityControllerDeadOrDying(change.UnitEntityHandle) || !unitCombatDbRo.GetHasEntity(change.UnitEntityHandle))
            {
                Log.Info(LogGroups.Animation, $"[UnitAnimationSystem] Received EventOnUnitPlayedAbility - skipping Dead/Dying Unit {change.UnitEntityHandle}");
            }
            else if (change.HasAnimation)
            {
                if (change.AbilityData.TryGetAnimationTypeTag(out AbilityAnimationTypeTag animationTypeTag))
                {
                    // TargetWorldPosition is used for facing and ModifiedTargetWorldPosition is
                    // where a moving ability places the unit.
                    if (TriggerPlayAbilityViewer(comps, change.UnitEntityHandle, animationTypeTag, 
                            change.FromWorldPosition, change.TargetWorldPosition, change.ModifiedTargetWorldPosition,
                            change.AbilityData.MovesToTarget, change.AbilityData, eventDB))
                    {
                        // disallow anim canceling once the attack animation sequence starts
                        AllowUnitPlayerAnimationCanceling(false, change.UnitEntityHandle, comps);
                    }
                }
                else
                {
                    // Just move the unit to the target instantly if no anim was found!
                    if (change.AbilityData.MovesToTarget)
                    {
                        UpdateTeleportViewers(comps, change.UnitEntityHandle, change.ModifiedTargetWorldPosition);
                    }

                    Log.Warning(LogGroups.Animation,
                        $"[UnitAnimationSystem] Received EventOnUnitPlayedAbility - Could not get animation tag type for ability - {change.AbilityData.DebugName}");
                }
            }
        }

        /// <summary>
        /// Starts the first pending tween belonging to this unit, stamping its start with the
        /// current time and moving it to the active list. The match uses the unit handle alone, so
        /// at most one tween starts per event.
        /// </summary>
        private void HandleEventAbilityAnimationOnTranslateBegin(EventAbilityAnimationOnTranslateBegin ev, bool wasQueued, Components comps)
        {
            // Look for pending tween animations for this unit and see if it's ready to fire
            int? indexToRemove = null;
            int index = 0;
            foreach (State.AbilityTweenAnimation animation in comps.unitAnimation.AbilityTweenAnimationsPending)
            {
                if (animation.UnitHandle == ev.UnitHandle)
                {
                    Log.Debug(LogGroups.Animation, $"Tween anim started w/ tag: {Time.timeAsDouble} {ev.UnitHandle}");
                    indexToRemove = index;
                    comps.unitAnimation.AbilityTweenAnimationsActive.Add(animation.WithStartTime(Time.timeAsDouble));
                    break;
                }
                index++;
            }

            if (indexToRemove.HasValue)
            {
                comps.unitAnimation.AbilityTweenAnimationsPending.RemoveAt(indexToRemove.Value);
            }
        }

        /// <summary>
        /// Stops the first active tween for this unit. No position is written here, so the unit
        /// stays wherever the last Update placed it.
        /// </summary>
        private void HandleEventAbilityAnimationOnTranslateEnd(EventAbilityAnimationOnTranslateEnd ev, bool wasQueued, Components comps)
        {
            // Look for active tween animations for this unit and see if it's ready to fire
            int? indexToRemove = null;
            int index = 0;
            foreach (State.AbilityTweenAnimation animation in comps.unitAnimation.AbilityTweenAnimationsActive)
            {
                if (animation.UnitHandle == ev.UnitHandle)
                {
                    Log.Debug(LogGroups.Animation, $"Finished tween anim w/ tag: {Time.timeAsDouble} {ev.UnitHandle}");
                    indexToRemove = index;
                    break;
                }
                index++;
            }

            if (indexToRemove.HasValue)
            {
                comps.unitAnimation.AbilityTweenAnimationsActive.RemoveAt(indexToRemove.Value);
            }
        }

        /// <summary>
        /// Places the unit at the destination of its first pending teleport and drops that entry,
        /// so the later completion fallback does not fire it again.
        /// </summary>
        private static void HandleEventAbilityAnimationOnImpact(EventAbilityAnimationOnImpact ev, bool wasQueued, Components comps)
        {
            // Look for pending teleport animations for this unit and see if it's ready to fire
            int? indexToRemove = null;
            int index = 0;
            foreach (State.AbilityTeleportAnimation animation in comps.unitAnimation.AbilityTeleportAnimationsPending)
            {
                if (animation.UnitHandle == ev.UnitEntityHandle)
                {
                    Log.Debug(LogGroups.Animation, $"Triggered teleport anim w/ impact tag: {Time.timeAsDouble} {ev.UnitEntityHandle}");
                    indexToRemove = index;
                    UpdateTeleportViewers(comps, animation.UnitHandle, animation.TargetWorldPosition);
                    break;
                }
                index++;
            }

            if (indexToRemove.HasValue)
            {
                comps.unitAnimation.AbilityTeleportAnimationsPending.RemoveAt(indexToRemove.Value);
            }
        }

        /// <summary>
        /// Canceling stays enabled from this point until EventAnimationComplete or the next ability
        /// play turns it off.
        /// </summary>
        private static void HandleEventAbilityAnimationOnCancelable(EventAbilityAnimationOnCancelable ev, bool wasQueued, Components comps)
        {
            // allow anim canceling
            AllowUnitPlayerAnimationCanceling(true, ev.UnitEntityHandle, comps);
        }

        private static void HandleEventAnimationComplete(EventAnimationComplete ev, bool wasQueued, Components comps)
        {
            // Don't allow anim canceling when the main idle animation is playing
            AllowUnitPlayerAnimationCanceling(false, ev.UnitEntityHandle, comps);
        }

        /// <summary>
        /// A unit counts as friendly only if its handle is valid, it exists in the combat DB and
        /// its team is Friendly; in any other case the enemy damage animation type is used. After
        /// the HP popup, the unit's FX controller, if it has one, also receives the raw event.
        /// </summary>
        private void HandleEventOnUnitDamaged(EventOnUnitDamaged ev, bool wasQueued, Components comps)
        {
            WorldStateChangeDamageUnit change = ev.WorldStateChange;
            UnitCombatDB.IReadonly unitCombatDbRo = comps.worldState.GetUnitCombatDBRo();
            EntityHandle unitEntHandle = change.UnitEntityHandle;
            bool isFriendlyUnit = unitEntHandle.IsValid && unitCombatDbRo.GetHasEntity(unitEntHandle) &&
                                  unitCombatDbRo.GetTeam(unitEntHandle) == Team.Friendly;
            UpdateHpViewers(comps, unitEntHandle, change.DamageAmount, change.PreviousHpEnergyShield, change.HpEnergyShield, 
                change.IsCriticalHit, change.WasDodged, isFriendlyUnit ? HpAnimationType.DamagePlayer : HpAnimationType.DamageEnemy);

            if (comps.viewers.TryGetViewer(unitEntHandle, out IDataViewerFxStateController ecsEventReactor))
            {
                ecsEventReactor.NotifyEcsEvent(ev, comps.worldState, comps.assetLibrary);
            }
        }

        private void HandleEventOnUnitHealed(EventOnUnitHealed ev, bool wasQueued, Components comps)
        {
            // Only the first send of a predicted heal is shown, so the same heal is not displayed
            // again on later sends.
            if (!ev.PredictionFlowType.IsSendingFirstTime())
            {
                return;
            }

            if (!ev.WorldStateChange.SuppressNotification)
            {
                WorldStateChangeHealUnit change = ev.WorldStateChange;
                // Heals carry no shield snapshots, so default values are passed for both.
                UpdateHpViewers(comps, change.UnitEntityHandle, change.HealAmount, default(HpEnergyShield), default(HpEnergyShield), false, false, HpAnimationType.Heal);
            }
        }

        /// <summary>
        /// The resource popup logic, including the local player and combat checks, lives in
        /// UpdateResourceViewers.
        /// </summary>
        private void HandleEventOnUnitResourceModified(EventOnUnitResourceModified ev, bool wasQueued, Components comps)
        {
            WorldStateChangeModifyResource change = ev.WorldStateChange;
            UpdateResourceViewers(comps, change.UnitEntityHandle, change.ResourceType, change.NewValue, change.PreviousValue, change.ResourceChangeContext);
        }

        /// <summary>
        /// Shield gains reuse the HP popup path with the AddArmor type and no before/after
        /// snapshots.
        /// </summary>
        private void HandleEventOnUnitGainedEnergyShield(EventOnUnitGainedEnergyShield ev, bool wasQueued, Components comps)
        {
            WorldStateChangeAddEnergyShieldToUnit change = ev.WorldStateChange;
            UpdateHpViewers(comps, change.UnitEntityHandle, change.AddEnergyShield, default(HpEnergyShield), default(HpEnergyShield), false, false,
                HpAnimationType.AddArmor);
        }

        private void HandleEventOnUnitGainedCurrency(EventOnUnitGainedCurrency ev, bool wasQueued, Components comps)
        {
            // Same first-send gating as heals, so a currency gain is shown once.
            if (!ev.PredictionFlowType.IsSendingFirstTime())
            {
                return;
            }
            WorldStateChangeAddCurrencyToUnit change = ev.WorldStateChange;
            UpdateCurrencyViewers(comps, change.UnitEntityHandle, change.CurrencyType, change.AmountAdded);
        }

        /// <summary>
        /// Shows the proc's override text above the local player when a status effect acts on them.
        /// Effects on other units are ignored, and so is a proc whose localized text is empty.
        /// </summary>
        private void HandleEventOnUnitStatusEffectAction(EventOnUnitStatusEffectAction ev, bool wasQueued, Components comps)
        {
            WorldStateChangeUnitStatusEffectAction change = ev.WorldStateChange;
            if (change.UnitEntityHandle == comps.network.LocalEntityHandleInWorld)
            {
                string message = comps.localizationRo.Localize(change.ProcEffect.ProcFloatingTextOverride);
                if (!string.IsNullOrEmpty(message))
                {
                    // OffscreenPosition is the fallback when the unit has no transform viewer, so
                    // the notification still fires but is placed offscreen.
                    FixVec3 entityWorldPos = FixedPointyUnityExtensions.OffscreenPosition;

                    if (comps.viewers.TryGetViewer(change.UnitEntityHandle, out IDataViewerEntityTransform unitViewer))
                    {
                        entityWorldPos = unitViewer.GetEntityWorldPosition();
                    }
                    if (comps.viewers.TryGetViewers(out IList<IDataViewerCombatNotification> notifyViewers))
                    {
                        foreach (IDataViewerCombatNotification viewer in notifyViewers)
                        {
                            viewer.TriggerRawNotification(ev.WorldStateChange.UnitEntityHandle, entityWorldPos, message, false);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Each notification viewer receives its own entity handle, not the unit's, together with
        /// the unit's world position; the message is flagged as an error.
        /// </summary>
        private void HandleEventFireUnusableCombatOnlyConsumableNotification(EventFireUnusableCombatOnlyConsumableNotification ev, bool wasQueued, Components comps)
        {
            var unitEntHandle = ev.UnitEntityHandle;
            FixVec3 entWorldPos = FixedPointyUnityExtensions.OffscreenPosition;

            if (comps.viewers.TryGetViewer(unitEntHandle, out IDataViewerEntityTransform unitViewer))
            {
                entWorldPos = unitViewer.GetEntityWorldPosition();
            }
            if (comps.viewers.TryGetViewers(out IList<IDataViewerCombatNotification> notifyViewers))
            {
                foreach (IDataViewerCombatNotification viewer in notifyViewers)
                {
                    viewer.TriggerRawNotification(viewer.EntityHandle, entWorldPos, ev.LocalizedDisplayMessage, true);
                }
            }
        }

        /// <summary>
        /// Same shape as the other notifications, but the error flag comes from the event.
        /// </summary>
        private void HandleEventGenericNotification(EventGenericNotification ev, bool wasQueued, Components comps)
        {
            var unitEntHandle = ev.EntityHandle;
            FixVec3 entWorldPos = FixedPointyUnityExtensions.OffscreenPosition;

            if (comps.viewers.TryGetViewer(unitEntHandle, out IDataViewerEntityTransform unitViewer))
            {
                entWorldPos = unitViewer.GetEntityWorldPosition();
            }
            if (comps.viewers.TryGetViewers(out IList<IDataViewerCombatNotification> notifyViewers))
            {
                foreach (IDataViewerCombatNotification viewer in notifyViewers)
                {
                    viewer.TriggerRawNotification(viewer.EntityHandle, entWorldPos, ev.Message, ev.IsError);
                }
            }
        }

        private void HandleEventInvalidAbilityTargetNotification(EventInvalidAbilityTargetNotification ev, bool wasQueued, Components comps)
        {
            var unitEntHandle = ev.UnitEntityHandle;
            FixVec3 entWorldPos = FixedPointyUnityExtensions.OffscreenPosition;

            if (comps.viewers.TryGetViewer(unitEntHandle, out IDataViewerEntityTransform unitViewer))
            {
                entWorldPos = unitViewer.GetEntityWorldPosition();
            }
            if (comps.viewers.TryGetViewers(out IList<IDataViewerCombatNotification> notifyViewers))
            {
                foreach (IDataViewerCombatNotification viewer in notifyViewers)
                {
                    viewer.TriggerRawNotification(viewer.EntityHandle, entWorldPos, ev.LocalizedDisplayMessage, true);
                }
            }
        }

        /// <summary>
        /// Placed at the recenter position carried by the event, with text from the localized key
        /// in global data; no unit viewer is consulted.
        /// </summary>
        private void HandleEventOnRecenterPlayerNotification(EventOnRecenterPlayerNotification ev, bool wasQueued, Components comps)
        {
            FixVec3 entWorldPos = ev.WorldStateChange.CenterPosition.FixVec2ToVector3().ToFixVec3();
            string message = comps.localizationRo.Localize(comps.globalGameData.RecenterPlayerNotifTextKey);
            if (comps.viewers.TryGetViewers(out IList<IDataViewerCombatNotification> notifyViewers))
            {
                foreach (IDataViewerCombatNotification viewer in notifyViewers)
                {
                    viewer.TriggerRawNotification(viewer.EntityHandle, entWorldPos, message, false);
                }
            }
        }

        /// <summary>
        /// Added stacks are passed as a positive delta.
        /// </summary>
        private void HandleEventOnUnitStatusEffectStacksAdded(EventOnUnitStatusEffectStacksAdded ev, bool wasQueued, Components comps)
        {
            WorldStateChangeUnitAddStatusEffectStacks change = ev.WorldStateChange;
            UpdateStatusEffectViewer(comps, change.TargetUnitEntityHandle, change.StatusEffectData, change.StacksAdded);
        }

        private void HandleEventOnUnitStatusEffectStacksRemoved(EventOnUnitStatusEffectStacksRemoved ev, bool wasQueued, Components comps)
        {
            WorldStateChangeUnitRemoveStatusEffectStacks change = ev.WorldStateChange;
            // Removal passes a negative delta, so removing 2 stacks reports −2.
            UpdateStatusEffectViewer(comps, change.TargetUnitEntityHandle, change.StatusEffectData, -change.StacksRemoved);
        }

        /// <summary>
        /// Runs once a pre-spawned unit's controller exists. Status effects applied while it was
        /// pre-spawned are shown now with their current stack counts, skipping any whose state or
        /// data can no longer be found, and then the spawn animation is triggered.
        /// </summary>
        private void HandleEventOnUnitPreSpawningDone(EventOnUnitPreSpawningDone ev, bool wasQueued, Components comps)
        {
            WorldStateChangeUnitPreSpawningDone change = ev.WorldStateChange;

            // Handle any prespawn applied status effects received by the event
            // We had to defer triggering these visual effects until the controller had been created
            foreach (WorldHandle.Handle<WorldHandle.StatusEffect> preSpawnedStatusHandle in change.PrespawnAppliedStatusEffects)
            {
                if (comps.statusEffectDb.TryFindStatusEffectStateRo(
                        change.UnitHandle, preSpawnedStatusHandle, out StatusEffectState.IReadOnly stateRo) &&
                    comps.assetLibrary.TryGetData(stateRo.StatusDataId, out StatusEffectData statusEffectData))
                {
                    UpdateStatusEffectViewer(comps, change.UnitHandle, statusEffectData, stateRo.Stacks);
                }
            }
            
            TriggerSpawnViewer(comps, change.UnitHandle);
        }
        
        /// <summary>
        /// Starts the move-path animation; gameplay is told when it ends through the move waiting
        /// list.
        /// </summary>
        private void HandleEventOnUnitMoved(EventOnUnitMoved ev, bool wasQueued, Components comps)
        {
            WorldStateChangeMoveUnit change = ev.WorldStateChange;
            TriggerMoveViewer(comps, change.UnitEntityHandle, change.MoveAnimationVelocity, change.PathIncludingStartAndEnd, change.TurnToFaceTargetPosition);
        }

        private void HandleEventOnUnitRotated(EventOnUnitRotated ev, bool wasQueued, Components comps)
        {
            // A rotation event without a target position does nothing.
            if (comps.viewers.TryGetViewer(ev.WorldStateChange.UnitEntityHandle, out IDataViewerEntityTransform unit))
            {
                if (ev.WorldStateChange.TurnToFaceTargetPosition != null)
                {
                    unit.SetEntityRotationToFace(ev.WorldStateChange.TurnToFaceTargetPosition.Value);
                }
            }
        }

        /// <summary>
        /// Dying units are not moved; everyone else is placed at the new position immediately.
        /// </summary>
        private void HandleEventOnUnitTeleported(EventOnUnitTeleported ev, bool wasQueued, Components comps)
        {
            WorldStateChangeTeleportUnit change = ev.WorldStateChange;

            if (comps.unityEntities.IsEntityControllerDeadOrDying(ev.WorldStateChange.UnitHandle))
            {
                Log.Info(LogGroups.Animation, $"[UnitAnimationSystem] Received EventOnUnitTeleported - skipping Dead/Dying Unit {change.UnitHandle}");
            }
            else
            {
                UpdateTeleportViewers(comps, change.UnitHandle, change.MoveToPosition);
            }
        }

        /// <summary>
        /// Starts the death animation for a visible unit that can trigger death animations, records
        /// when it started, and delays removal of its controller until
        /// RemoveGameObjectsOnFinishedUnitDeathAnimations releases it. A second death event for a
        /// unit already dying only replays the death viewer and keeps the original start time, so
        /// the release time does not move.
        /// </summary>
        private void HandleEventOnUnitDied(EventOnUnitDied ev, bool wasQueued, Components comps)
        {
            WorldStateChangeUnitDeath change = ev.WorldStateChange;
            EntityHandle entHandle = change.UnitEntityHandle;
            EntityHandle mostRecentAttackerHandle = change.MostRecentAttackerHandle;

            // Deaths flagged to skip effects get no animation and no removal delay.
            if (change.SkipDeathEffects)
            {
                return;
            }

            double currentTimestamp = Time.realtimeSinceStartupAsDouble;
            Log.Info(LogGroups.Animation, $"[UnitAnimationSystem] Received EventOnUnitDied {entHandle}");
            if (comps.unitAnimation.DyingUnitToTimeOfDeathMap.ContainsKey(entHandle))
            {
                Log.Info(LogGroups.Animation, $"[UnitAnimationSystem] EventOnUnitDied - Update death anim for dying unit: {entHandle}");
                UpdateDeathViewer(comps, entHandle, mostRecentAttackerHandle);
                return;
            }

            // No controller, an invisible unit, or one that cannot trigger death animations gets
            // no death animation and no delay.
            WorldUnitController.IReadonly unitController = comps.unityEntities.GetWorldUnitControllerRo(entHandle);
            // Some units (Totems) can die too, we only support death anims for enemies and villains for now
            if (unitController != null &&
                unitController.GetEntityVisible() &&
                unitController.GetCanTriggerDeathAnimations())
            {
                comps.unitAnimation.DyingUnitToTimeOfDeathMap.Add(entHandle, currentTimestamp);
                UpdateDeathViewer(comps, entHandle, mostRecentAttackerHandle);
                // set delay on removal
                Log.Info(LogGroups.Animation, $"[UnitAnimationSystem] EventOnUnitDied - Set DelayControllerRemoval for unit: {entHandle} {unitController.DebugName}");
                comps.unityEntities.SetDelayEntityControllerRemovalForSystem(SystemId.UnitAnimation, entHandle, true);
            }
        }
        
        /// <summary>
        /// If a controller is about to be destroyed and no death event has claimed it, a visible AI
        /// unit able to trigger death animations still gets the removal delay and a death
        /// timestamp. Unlike the death handler, this does not start the death animation.
        /// </summary>
        private void HandleEventControllerQueuedForDestruction(EventControllerQueuedForDestruction ev, bool wasQueued, Components comps)
        {
            EntityHandle entHandle = ev.EntityHandle;
            double currentTimestamp = Time.realtimeSinceStartupAsDouble;

            if (!comps.unitAnimation.DyingUnitToTimeOfDeathMap.ContainsKey(entHandle))
            {
                WorldUnitController.IReadonly unitController = comps.unityEntities.GetWorldUnitControllerRo(entHandle);
                // Some units (Totems) can die too, we only support death anims for enemies and villains for now
                if (unitController != null && 
                    unitController is IDataViewerUnitAI &&
                    unitController.GetEntityVisible() && 
                    unitController.GetCanTriggerDeathAnimations())
                {
                    comps.unitAnimation.DyingUnitToTimeOfDeathMap.Add(entHandle, currentTimestamp);
                    // set delay on removal
                    Log.Info(LogGroups.Animation, $"[UnitAnimationSystem] EventControllerQueuedForDestruction - Set DelayControllerRemoval: {entHandle} {unitController.DebugName}");
                    comps.unityEntities.SetDelayEntityControllerRemovalForSystem(SystemId.UnitAnimation, entHandle, true);
                }
            }
        }

        /// <summary>
        /// Undoes a death: restores the rigidbody snapshot, moves an AI viewer to its position in
        /// the world state, clears its move path and sets its initial AI state, then removes the
        /// unit from the dying map and lifts the removal delay, so the death timer cannot later
        /// release it. Class and combat stance are then reapplied as for a newly added unit.
        /// </summary>
        private void HandleEventOnUnitRespawned(EventOnUnitRespawned ev, bool wasQueued, Components comps)
        {
            WorldStateChangeUnitRespawned change = ev.WorldStateChange;
            WorldBoardDB.IReadonly worldBoardDb = comps.worldState.GetWorldBoardDBRo(); //must be the last predicted state because the respawned event doesn't have the resurrect position
            var content = comps.unityEntities.GetWorldUnitControllerContent(change.UnitEntityHandle);
            if (content != null)
            {
                content.RestoreRigidbodySnapshot();
            }

            WorldUnitController.IReadonly unitController = comps.unityEntities.GetWorldUnitControllerRo(change.UnitEntityHandle);
            if (unitController != null)
            {
                if (unitController is IDataViewerUnitAI unitViewer)
                {
                    FixVec2 resurrectPosition = worldBoardDb.GetEntityPosition(change.UnitEntityHandle);
                    unitViewer.SetEntityWorldPosition(resurrectPosition);
                    unitViewer.ClearUnitMovePath();
                    unitViewer.SetUnitAnimationState(change.InitialAIState);
                }
                
                // Done for any controller, AI or not, so a player unit's death timer is cancelled
                // too.
                comps.unitAnimation.DyingUnitToTimeOfDeathMap.Remove(change.UnitEntityHandle);
                comps.unityEntities.SetDelayEntityControllerRemovalForSystem(SystemId.UnitAnimation, change.UnitEntityHandle, false);
            }

            LookupCharacterClassAndUpdateViewer(comps, ev.WorldStateChange.UnitEntityHandle);

            // A valid combat zone handle means the unit comes back inside combat and shows the
            // in-combat stance.
            if (ev.WorldStateChange.CombatZoneHandle.IsValid)
            {
                UpdateEnterCombatViewer(comps, ev.WorldStateChange.UnitEntityHandle);
            }
        }

        /// <summary>
        /// Totems that are gone or being removed are not moved.
        /// </summary>
        private void HandleEventOnTotemMoved(EventOnTotemMoved ev, bool wasQueued, Components comps)
        {
            WorldStateChangeTotemMoved change = ev.WorldStateChange;
            TotemDB.IReadonly totemDbRo = comps.worldState.GetTotemDBRo();

            if (IsTotemRemoved(change.TotemHandle, comps.unityEntities, totemDbRo))
            {
                Log.Info(LogGroups.Animation, $"[UnitAnimationSystem] Received EventOnTotemMoved - skipping removed totem {change.TotemHandle}");
            }
            else
            {
                UpdateTeleportViewers(comps, change.TotemHandle, change.NewWorldPosition);
            }
        }

        /// <summary>
        /// Aura added and removed reuse the status popup with a delta of +1 and −1.
        /// </summary>
        private void HandleEventOnTotemAuraAdded(EventOnTotemAuraAdded ev, bool wasQueued, Components comps)
        {
            WorldStateChangeTotemAuraAdded change = ev.WorldStateChange;
            UpdateTotemAuraViewer(comps, change.TotemHandle, change.TotemAuraData, 1);
        }

        private void HandleEventOnTotemAuraRemoved(EventOnTotemAuraRemoved ev, bool wasQueued, Components comps)
        {
            WorldStateChangeTotemAuraRemoved change = ev.WorldStateChange;
            UpdateTotemAuraViewer(comps, change.TotemHandle, change.TotemAuraData, -1);
        }

        /// <summary>
        /// Same order of checks as IsUnitDead: the controller is dead or dying, the totem is
        /// missing from the totem DB, or the DB marks it removed. If that last lookup fails, the
        /// totem counts as present.
        /// </summary>
        private static bool IsTotemRemoved(EntityHandle totemHandle, CreateUnityEntitiesSystem.State.IControllerRemovalRequest unityEntities, TotemDB.IReadonly totemDbRo)
        {
            bool isRemoved = false;
            if (unityEntities.IsEntityControllerDeadOrDying(totemHandle))
            {
                isRemoved = true;
            }
            else if (!totemDbRo.GetHasEntity(totemHandle))
            {
                isRemoved = true;
            }
            else if (totemDbRo.TryGetIsRemoved(totemHandle, out bool totemIsRemoved))
            {
                isRemoved = totemIsRemoved;
            }
            return isRemoved;
        }

        /// <summary>
        /// Forwards the UI visibility toggle to every combat notification viewer.
        /// </summary>
        private void HandleEventAdjustWorldScreenUIVisibility(EventAdjustWorldScreenUIVisibility ev, bool wasQueued, Components comps)
        {
            if (comps.viewers.TryGetViewers(out IList<IDataViewerCombatNotification> generalViewers))
            {
                foreach (IDataViewerCombatNotification unitViewer in generalViewers)
                {
                    unitViewer.ToggleDebugVisibility(ev.ToggleType, ev.EnableUI);
                }
            }
        }

        /// <summary>
        /// Failure messages about interactables are shown over the local player only; without a
        /// valid local entity nothing is shown.
        /// </summary>
        private void HandleEventOnInteractableTransitionFailed(EventOnInteractableTransitionFailed ev, bool wasQueued, Components comps)
        {
            EntityHandle localPlayerUnitEntityHandle = comps.network.LocalEntityHandleInWorld;
            if (localPlayerUnitEntityHandle.IsInvalid)
            {
                return;
            }

            FixVec3 entWorldPos = FixedPointyUnityExtensions.OffscreenPosition;

            if (comps.viewers.TryGetViewer(localPlayerUnitEntityHandle, out IDataViewerEntityTransform unitViewer))
            {
                entWorldPos = unitViewer.GetEntityWorldPosition();
            }
            if (comps.viewers.TryGetViewers(out IList<IDataViewerCombatNotification> notifyViewers))
            {
                foreach (IDataViewerCombatNotification viewer in notifyViewers)
                {
                    viewer.TriggerRawNotification(viewer.EntityHandle, entWorldPos, ev.Message, true);
                }
            }
        }
        
        /// <summary>
        /// Same as the interactable failure: shown over the local player, skipped without one.
        /// </summary>
        private void HandleEventOnPickupActivationFailed(EventOnPickupActivationFailed ev, bool wasQueued, Components comps)
        {
            EntityHandle localPlayerUnitEntityHandle = comps.network.LocalEntityHandleInWorld;
            if (localPlayerUnitEntityHandle.IsInvalid)
            {
                return;
            }
        
            FixVec3 entWorldPos = FixedPointyUnityExtensions.OffscreenPosition;
        
            if (comps.viewers.TryGetViewer(localPlayerUnitEntityHandle, out IDataViewerEntityTransform unitViewer))
            {
                entWorldPos = unitViewer.GetEntityWorldPosition();
            }
            if (comps.viewers.TryGetViewers(out IList<IDataViewerCombatNotification> notifyViewers))
            {
                foreach (IDataViewerCombatNotification viewer in notifyViewers)
                {
                    viewer.TriggerRawNotification(viewer.EntityHandle, entWorldPos, ev.Message, true);
                }
            }
        }

        /// <summary>
        /// Shown only when the blocked unit is the local player; the message key is localized for
        /// each viewer.
        /// </summary>
        private void HandleEventOnLootInteractionBlocked(EventOnLootInteractionBlocked ev, bool wasQueued, Components comps)
        {
            EntityHandle localPlayerUnitEntityHandle = comps.network.LocalEntityHandleInWorld;
            WorldStateChangeLootInteractionBlocked change = ev.WorldStateChange;
            if (localPlayerUnitEntityHandle.IsInvalid || change.UnitHandle != localPlayerUnitEntityHandle)
            {
                return;
            }

            FixVec3 entWorldPos = FixedPointyUnityExtensions.OffscreenPosition;

            if (comps.viewers.TryGetViewer(localPlayerUnitEntityHandle, out IDataViewerEntityTransform unitViewer))
            {
                entWorldPos = unitViewer.GetEntityWorldPosition();
            }

            if (comps.viewers.TryGetViewers(out IList<IDataViewerCombatNotification> notifyViewers))
            {
                foreach (IDataViewerCombatNotification viewer in notifyViewers)
                {
                    viewer.TriggerRawNotification(viewer.EntityHandle, entWorldPos, comps.localizationRo.Localize(change.Message), true);
                }
            }
        }

        /// <summary>
        /// Movement frames are passed to the remote player's viewer, if it exists.
        /// </summary>
        private void HandleEventOnRemotePlayerMovementFrame(EventOnRemotePlayerMovementFrame ev, bool wasQueued, Components comps)
        {
            if (comps.viewers.TryGetViewer(ev.WorldStateChange.RemotePlayerHandle, out IDataViewerUnitRemotePlayer remotePlayerViewer))
            {
                WorldStateChangeRemotePlayerMovementFrame change = ev.WorldStateChange;
                remotePlayerViewer.AddMovementFrame(change.Frame, change.WorldPos, change.WorldRot, change.IsMoving);
            }
        }

        /// <summary>
        /// A newly added unit gets its class, its combat stance if it starts in a combat zone, and
        /// its initial AI animation state.
        /// </summary>
        private void HandleEventOnUnitAdded(EventOnUnitAdded ev, bool wasQueued, Components comps)
        {
            WorldStateChangeUnitAdded change = ev.WorldStateChange;
            LookupCharacterClassAndUpdateViewer(comps, change.EntityHandle);

            if (ev.WorldStateChange.CombatZoneHandle.IsValid)
            {
                UpdateEnterCombatViewer(comps, ev.WorldStateChange.EntityHandle);
            }

            TriggerAnimationStateChangeViewer(comps, change.EntityHandle, change.InitialAIState);
        }
        #endregion // Event Handlers

        #region Viewer Triggering
        /// <summary>
        /// Only player viewers accept a class; other units are ignored.
        /// </summary>
        private void UpdateCharacterClassViewer(Components comps, EntityHandle unitHandle, CharacterClassData characterClassData)
        {
            if (comps.viewers.TryGetViewer(unitHandle, out IDataViewerUnitPlayer generalViewer))
            {
                generalViewer.SetUnitClassForAnimation(characterClassData.ClassType);
            }
        }

        /// <summary>
        /// Applies the class only when the unit is in both the combat DB and the class DB and its
        /// class data resolves.
        /// </summary>
        private void LookupCharacterClassAndUpdateViewer(Components comps, EntityHandle unitHandle)
        {
            UnitCombatDB.IReadonly unitCombatDbRo = comps.worldState.GetUnitCombatDBRo();
            CharacterClassDB.IReadonly characterClassDbRo = comps.worldState.GetCharacterClassDBRo();
            AssetLibrary assetLibrary = comps.assetLibrary;
            if (unitCombatDbRo.GetHasEntity(unitHandle) && 
                characterClassDbRo.GetHasEntity(unitHandle) && 
                CharacterClassDBHelper.TryGetCharacterClassData(unitHandle, characterClassDbRo, assetLibrary, out CharacterClassData classData))
            {
                UpdateCharacterClassViewer(comps, unitHandle, classData);
            }
        }

        private void UpdateEnterCombatViewer(Components comps, EntityHandle unitEntityHandle)
        {
            if (comps.viewers.TryGetViewer(unitEntityHandle, out IDataViewerUnitPlayer unitPlayer))
            {
                unitPlayer.SetUnitInCombatAnimation();
            }
        }

        private void UpdateExitCombatViewer(Components comps, EntityHandle unitEntityHandle)
        {
            if (comps.viewers.TryGetViewer(unitEntityHandle, out IDataViewerUnitPlayer unitPlayer))
            {
                unitPlayer.SetUnitOutOfCombatAnimation();
            }
        }
        
        /// <summary>
        /// Abilities without a custom intent tag leave the viewer's intent state unchanged.
        /// </summary>
        private void TriggerIntentAnimationStateChangeViewer(Components comps, EntityHandle unitHandle, AbilityData abilityData)
        {
            if (abilityData.TryGetCustomIntentAnimationTag(out string intentAnimationStateTag) && comps.viewers.TryGetViewer(unitHandle, out IDataViewerUnitGeneral generalViewer))
            {
                generalViewer.SetUnitIntentAnimationState(intentAnimationStateTag);
            }
        }

        private void TriggerIntentAnimationStateClearViewer(Components comps, EntityHandle unitHandle)
        {
            if (comps.viewers.TryGetViewer(unitHandle, out IDataViewerUnitGeneral generalViewer))
            {
                generalViewer.SetUnitIntentAnimationState(string.Empty);
            }
        }

        private void TriggerAnimationStateChangeViewer(Components comps, EntityHandle unitHandle, string newAnimationState)
        {
            if (comps.viewers.TryGetViewer(unitHandle, out IDataViewerUnitGeneral generalViewer))
            {
                generalViewer.SetUnitAnimationState(newAnimationState);
            }
        }

        /// <summary>
        /// Returns true only when the unit has a general viewer and that viewer accepted the
        /// ability animation; the caller uses this to disable canceling. In that case a moving
        /// ability is queued as a teleport or tween. Otherwise a moving ability snaps the unit to
        /// its destination and EventAnimationComplete is posted straight away. An immobile unit
        /// returns false before any of this, with no completion event and no facing change.
        /// </summary>
        private bool TriggerPlayAbilityViewer(Components comps, EntityHandle unitHandle, AbilityAnimationTypeTag abilityAnimationTypeTag, 
            FixVec2 fromWorldPosition, FixVec2 targetWorldPosition, FixVec2 moveToPosition, bool abilityMovesToTarget, AbilityData abilityData, EventDB eventDb)
        {
            UnitCombatDB.IReadonly unitCombatRo = comps.worldState.GetUnitCombatDBRo();
            
            if (unitCombatRo.GetHasEntity(unitHandle) && unitCombatRo.GetIsImmobile(unitHandle))
            {
                Log.Info(LogGroups.Animation, $"Skipping unit play ability animation for immobile unit: {unitHandle}");
                return false;
            }
            
            bool hadViewerAndPlayedAnimation = false;
            if (comps.viewers.TryGetViewer(unitHandle, out IDataViewerUnitGeneral generalUnitViewer))
            {
                if (generalUnitViewer.SetUnitAbilityAnimation(abilityAnimationTypeTag))
                {
                    // The move is queued only when the ability moves to its target and the clip
                    // has a move type; otherwise the animation plays in place.
                    if (abilityMovesToTarget && 
                        generalUnitViewer.TryGetAbilityAnimationMoveType(abilityAnimationTypeTag, out AbilityMoveAnimationType moveAnimation))
                    {
                        comps.unitAnimation.AddAbilityMoveAnimationAwaitState(unitHandle, generalUnitViewer, abilityAnimationTypeTag, moveAnimation, fromWorldPosition, moveToPosition, abilityData);
                    }
                    hadViewerAndPlayedAnimation = true;
                }
                else
                {
                    Log.Info(LogGroups.Animation, $"[UnitAnimationSystem] TriggerPlayAbilityViewer unable to play animation for unit {unitHandle}. Triggering play ability animation complete event");
                }
            }
            else
            {
                Log.Info(LogGroups.Animation, $"[UnitAnimationSystem] TriggerPlayAbilityViewer unable to find viewer for unit {unitHandle}. Triggering play ability animation complete event");
            }

            if (!hadViewerAndPlayedAnimation)
            {
                if (abilityMovesToTarget)
                {
                    UpdateTeleportViewers(comps, unitHandle, moveToPosition);
                }
                // go straight through without animations
                eventDb.AddEvent(EventAnimationComplete.Create(unitHandle));
            }

            // Facing the target is done whether or not the animation played.
            if (comps.viewers.TryGetViewer(unitHandle, out IDataViewerEntityTransform unit))
            {
                unit.SetEntityRotationToFace(targetWorldPosition);
            }

            return hadViewerAndPlayedAnimation;
        }

        /// <summary>
        /// Nothing is shown for units missing from the combat DB or still pre-spawned. Damage of
        /// either kind also plays the hit animation; heals and shields do not. Every notification
        /// viewer then gets the change at the unit's position, or offscreen if it has no transform
        /// viewer.
        /// </summary>
        private void UpdateHpViewers(Components comps, EntityHandle entHandle, int valueDelta, HpEnergyShield previousHpEnergyShield, HpEnergyShield hpEnergyShield, bool isCritical, bool wasDodged, HpAnimationType hpAnimationType)
        {
            UnitCombatDB.IReadonly unitCombatDbRo = comps.worldState.GetUnitCombatDBRo();
            if (!unitCombatDbRo.GetHasEntity(entHandle) || unitCombatDbRo.IsPreSpawned(entHandle))
            {
                return;
            }

            if (comps.viewers.TryGetViewer(entHandle, out IDataViewerUnitGeneral generalUnitViewer))
            {
                if (hpAnimationType == HpAnimationType.DamageEnemy || hpAnimationType == HpAnimationType.DamagePlayer)
                {
                    generalUnitViewer.SetUnitHitAnimation();
                }
            }

            FixVec3 entWorldPos = FixedPointyUnityExtensions.OffscreenPosition;

            if (comps.viewers.TryGetViewer(entHandle, out IDataViewerEntityTransform unitViewer))
            {
                entWorldPos = unitViewer.GetEntityWorldPosition();
            }
            if (comps.viewers.TryGetViewers(out IList<IDataViewerCombatNotification> notifyViewers))
            {
                foreach (IDataViewerCombatNotification viewer in notifyViewers)
                {
                    viewer.TriggerHpChange(viewer.EntityHandle, entWorldPos, valueDelta, previousHpEnergyShield, hpEnergyShield, isCritical, wasDodged, hpAnimationType);
                }
            }
        }

        /// <summary>
        /// Shown only for the local player and only while they are in a combat zone. The amount
        /// shown is the difference, so a new value of 7 after 4 shows +3.
        /// </summary>
        private void UpdateResourceViewers(Components comps, EntityHandle unitHandle, ResourceType resourceType, int newValue, int previousValue, GameplayChangeContext resourceChangeContext)
        {
            if (unitHandle != comps.network.LocalEntityHandle)
            {
                return;
            }
            EntityHandle combatZoneEntityHandle = comps.worldState.GetUnitCombatDBRo().GetCombatZoneEntityHandle(unitHandle);
            if (combatZoneEntityHandle.IsInvalid)
            {
                return;
            }

            FixVec3 entWorldPos = FixedPointyUnityExtensions.OffscreenPosition;

            if (comps.viewers.TryGetViewer(unitHandle, out IDataViewerEntityTransform unitViewer))
            {
                entWorldPos = unitViewer.GetEntityWorldPosition();
            }
            if (comps.viewers.TryGetViewers(out IList<IDataViewerCombatNotification> notifyViewers))
            {
                foreach (IDataViewerCombatNotification viewer in notifyViewers)
                {
                    viewer.TriggerMpAdded(viewer.EntityHandle, entWorldPos, resourceType, newValue - previousValue, resourceChangeContext);
                }
            }
        }

        /// <summary>
        /// Currency popups are shown for the local player only.
        /// </summary>
        private void UpdateCurrencyViewers(Components comps, EntityHandle unitHandle, CurrencyType currencyType, long amount)
        {
            if (unitHandle != comps.network.LocalEntityHandle)
            {
                return;
            }
            FixVec3 entWorldPos = FixedPointyUnityExtensions.OffscreenPosition;

            if (comps.viewers.TryGetViewer(unitHandle, out IDataViewerEntityTransform unitViewer))
            {
                entWorldPos = unitViewer.GetEntityWorldPosition();
            }
            if (comps.viewers.TryGetViewers(out IList<IDataViewerCombatNotification> notifyViewers))
            {
                foreach (IDataViewerCombatNotification viewer in notifyViewers)
                {
                    viewer.TriggerCurrencyAdded(viewer.EntityHandle, entWorldPos, currencyType, amount);
                }
            }
        }

        /// <summary>
        /// Only the Default and VisibleForSourcePlayerOnly locations are handled; any other
        /// location shows nothing. The source-only case is shown just for the local player. Units
        /// that are missing, pre-spawned or dead are skipped, and nothing is shown while the intro
        /// villain cinematic is pending or when the data hides notifications.
        /// </summary>
        private static void UpdateStatusEffectViewer(Components comps, EntityHandle entHandle, StatusEffectData statusData, int delta)
        {
            UnitCombatDB.IReadonly unitCombatDbRo = comps.worldState.GetUnitCombatDBRo();

            switch (statusData.GetVisualizeInUILocation())
            {
                case VisualizeInUILocation.Default:
                case VisualizeInUILocation.VisibleForSourcePlayerOnly:
                    if (statusData.GetVisualizeInUILocation() == VisualizeInUILocation.VisibleForSourcePlayerOnly &&
                        entHandle != comps.network.LocalEntityHandleInWorld)
                    {
                        return;
                    }

                    if (!unitCombatDbRo.GetHasEntity(entHandle) || unitCombatDbRo.IsPreSpawned(entHandle) ||
                        IsUnitDead(entHandle, comps.unityEntities, comps.clientUnitStateRo, comps.worldState))
                    {
                        return;
                    }

                    FixVec3 entWorldPos = FixedPointyUnityExtensions.OffscreenPosition;

                    if (comps.viewers.TryGetViewer(entHandle, out IDataViewerEntityTransform unitViewer))
                    {
                        entWorldPos = unitViewer.GetEntityWorldPosition();
                    }

                    if (!statusData.HideNotification && !comps.vfxRequest.IsWaitingForVillainCinematicToFinish(FxState.CinematicIntro) &&
                        comps.viewers.TryGetViewers(out IList<IDataViewerCombatNotification> notifyViewers))
                    {
                        foreach (IDataViewerCombatNotification viewer in notifyViewers)
                        {
                            // The name is localized once for each notification viewer.
                            string statusMessage = comps.localizationRo.Localize(statusData.NameKey);
                            viewer.TriggerStatusChange(entHandle, entWorldPos, statusMessage, delta);
                        }
                    }

                    break;
            }
        }

        /// <summary>
        /// Skipped for totems that are removed or being removed; otherwise every notification
        /// viewer shows the aura name with the given delta.
        /// </summary>
        private static void UpdateTotemAuraViewer(Components comps, EntityHandle totemHandle, TotemAuraData totemAuraData, int delta)
        {
            TotemDB.IReadonly totemDbRo = comps.worldState.GetTotemDBRo();
            if (IsTotemRemoved(totemHandle, comps.unityEntities, totemDbRo))
            {
                return;
            }

            FixVec3 totemWorldPos = FixedPointyUnityExtensions.OffscreenPosition;

            if (comps.viewers.TryGetViewer(totemHandle, out IDataViewerEntityTransform unitViewer))
            {
                totemWorldPos = unitViewer.GetEntityWorldPosition();
            }

            if (comps.viewers.TryGetViewers(out IList<IDataViewerCombatNotification> notifyViewers))
            {
                foreach (IDataViewerCombatNotification viewer in notifyViewers)
                {
                    string statusMessage = comps.localizationRo.Localize(totemAuraData.NameKey);
                    viewer.TriggerStatusChange(totemHandle, totemWorldPos, statusMessage, delta);
                }
            }
        }

        /// <summary>
        /// Either starts a spawn animation and adds the unit to the spawn waiting list, or, when
        /// the unit is dead, has no viewer, or has no spawn animation, posts
        /// EventSpawnAnimationComplete at once. Either way gameplay receives exactly one completion
        /// for this call.
        /// </summary>
        private void TriggerSpawnViewer(Components comps, EntityHandle unitHandle)
        {
            EventDB eventDB = comps.events.GetEventDB();
            if (IsUnitDead(unitHandle, comps.unityEntities, comps.clientUnitStateRo, comps.worldState))
            {
                Log.Info(LogGroups.Animation, $"[UnitAnimationSystem] TriggerSpawnViewer skipping dead/dying unit {unitHandle}. Triggering spawn complete event");
                eventDB.AddEvent(EventSpawnAnimationComplete.Create(unitHandle));
            }
            else if (comps.viewers.TryGetViewer(unitHandle, out IDataViewerUnitGeneral generalUnitViewer))
            {
                if (generalUnitViewer.TrySetUnitSpawnAnimation())
                {
                    comps.unitAnimation.UnitsWaitingForSpawnAnimationComplete.Add(unitHandle);
                }
                else
                {
                    Log.Info(LogGroups.Animation, $"[UnitAnimationSystem] TriggerSpawnViewer unit has no spawn animation {unitHandle}. Triggering spawn complete event");
                    eventDB.AddEvent(EventSpawnAnimationComplete.Create(unitHandle));
                }
            }
            else
            {
                Log.Info(LogGroups.Animation, $"[UnitAnimationSystem] TriggerSpawnViewer unable to find viewer for unit {unitHandle}. Triggering spawn complete event");
                eventDB.AddEvent(EventSpawnAnimationComplete.Create(unitHandle));
            }
        }

        /// <summary>
        /// Same contract as TriggerSpawnViewer for moves: an AI viewer gets the path and the unit
        /// waits in the move list; a dead unit or one without an AI viewer completes immediately.
        /// </summary>
        private void TriggerMoveViewer(Components comps, EntityHandle unitHandle, Fix moveAnimationVelocity, IReadOnlyList<FixVec2> pathIncludingStartAndEnd, FixVec2? turnToFaceTargetPosition)
        {
            EventDB eventDB = comps.events.GetEventDB();
            if (IsUnitDead(unitHandle, comps.unityEntities, comps.clientUnitStateRo, comps.worldState))
            {
                Log.Info(LogGroups.Animation, $"[UnitAnimationSystem] TriggerMoveViewer skipping dead/dying unit {unitHandle}. Triggering move complete event");
                eventDB.AddEvent(EventMoveAnimationComplete.Create(unitHandle));
            }
            else if (comps.viewers.TryGetViewer(unitHandle, out IDataViewerUnitAI aiUnitViewer))
            {
                aiUnitViewer.SetUnitMovePath(moveAnimationVelocity, pathIncludingStartAndEnd, turnToFaceTargetPosition);
                comps.unitAnimation.UnitsWaitingForMovePathAnimationComplete.Add(unitHandle);
            }
            else
            {
                Log.Info(LogGroups.Animation, $"[UnitAnimationSystem] TriggerMoveViewer unable to find viewer for unit {unitHandle}. Triggering move complete event");
                eventDB.AddEvent(EventMoveAnimationComplete.Create(unitHandle));
            }
        }

        /// <summary>
        /// Sets the position directly with no animation; used for teleports, tween steps and
        /// instant moves, and does nothing if the unit has no transform viewer.
        /// </summary>
        private static void UpdateTeleportViewers(Components comps, EntityHandle unitHandle, FixVec2 moveToPosition)
        {
            if (comps.viewers.TryGetViewer(unitHandle, out IDataViewerEntityTransform unit))
            {
                unit.SetEntityWorldPosition(moveToPosition);
            }
        }

        /// <summary>
        /// The death direction points from the attacker toward the victim and is normalized; if the
        /// attacker has no transform viewer it stays zero. Both a general and a transform viewer
        /// are needed, otherwise nothing plays.
        /// </summary>
        private void UpdateDeathViewer(Components comps, EntityHandle entHandle, EntityHandle mostRecentAttackerHandle)
        {
            if (comps.viewers.TryGetViewer(entHandle, out IDataViewerUnitGeneral unitViewer) &&
                comps.viewers.TryGetViewer(entHandle, out IDataViewerEntityTransform entityTransform))
            {
                FixVec3 attackerDeathDirection = FixVec3.Zero;
                if (comps.viewers.TryGetViewer(mostRecentAttackerHandle, out IDataViewerEntityTransform attackerEntityTransform))
                {
                    attackerDeathDirection = entityTransform.GetEntityWorldPosition() - attackerEntityTransform.GetEntityWorldPosition();
                    attackerDeathDirection = attackerDeathDirection.Normalize();
                }
                
                Log.Info(LogGroups.Animation, $"Triggering death animation/ragdoll for unit:{entHandle}");
                float deathAnimDurationSeconds = (float) comps.globalGameData.GetClientOnlyPropertiesData().AnimationOnDeathDuration;
                unitViewer.SetUnitDeadAnimation(deathAnimDurationSeconds, attackerDeathDirection);
            }
        }
        #endregion // Viewer Triggering

        /// <summary>
        /// Maps a Unity animation event to the matching ECS ability event for the given unit. The
        /// function name is used when set, otherwise the string parameter; names that match none of
        /// the four constants, or are empty, return false with a null event.
        /// </summary>
        public static bool TryGetEcsAnimationEvent(AnimationEvent unityAnimEvent, EntityHandle unitEntityHandle, out EcsEventSystem.Event ecsEvent)
        {
            string animEventName = !string.IsNullOrEmpty(unityAnimEvent.functionName) ? unityAnimEvent.functionName : unityAnimEvent.stringParameter;
            if (!string.IsNullOrEmpty(animEventName))
            {
                switch (animEventName)
                {
                    case AnimEventNameImpact:
                        ecsEvent = EventAbilityAnimationOnImpact.Create(unitEntityHandle);
                        return true;
                    case AnimEventNameCancelable:
                        ecsEvent = EventAbilityAnimationOnCancelable.Create(unitEntityHandle);
                        return true;
                    case AnimEventNameTranslateBegin:
                        ecsEvent = EventAbilityAnimationOnTranslateBegin.Create(unitEntityHandle);
                        return true;
                    case AnimEventNameTranslateEnd:
                        ecsEvent = EventAbilityAnimationOnTranslateEnd.Create(unitEntityHandle);
                        return true;
                }
            }

            ecsEvent = null;
            return false;
        }
    }
}
