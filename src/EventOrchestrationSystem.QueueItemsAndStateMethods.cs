/*
 * Holds the client-side pieces of event orchestration: the component references the system reads
 * and writes, the items it places in its scheduled queue and its list of awaited conditions, and
 * the parts of its shared State that clear animation waits and track which systems want
 * presentation held back. Queue items mostly carry a unit handle, expected durations and a
 * nullable start time. Await items also get OnClearUnitAnimationWaitState, which
 * ClearUnitAnimationWaitState calls on every pending await so that those bound to that unit mark
 * themselves Cancelled. Other systems add or remove their SystemId in three request sets (world
 * change, stage change, end of run), and each kind of wait reports active while its set is
 * non-empty. CreatePredictionWrapper lets a change that supports prediction be wrapped with the
 * prediction state's flow type, except during client simulation replay.
 */
using System;
using System.Collections.Generic;
using LansaLix.Logging;
using LansaLix.ReplaySystem;
using LansaLix.Ares;
using LansaLix.Ares.SharedSOs;
using Log = LansaLix.Log;
using LansaLix.EcsEventSystem;
using LansaLix.SharedDataLoader;

namespace LansaLix
{

    // EventOrchestrationSystem handles the timing of playing out world state changes
    // Positioned between simulationSystem (producing worldState changes) and UI and unityEntities (through which world state changes are reflected)
    // Delays presentation as appropriate for:
    // * Playing ability animations while targeting the ability to the server
    // * Giving time to play spawn animations
    // * Ensuring consistency when a stage is about to end 
    public sealed partial class EventOrchestrationSystem : EcsSystem<EventOrchestrationSystem.Components>
    {
        /// <summary>
        /// References the system reaches through, resolved once from the application state in Init
        /// rather than looked up each frame.
        /// </summary>
        public sealed class Components : EcsComponents
        {
            public RunSimSystem.State.IReadonly runSim;
            public NetworkSystem.State.IReadonly network;
            public AssetLibrary assetLibrary;
            public CreateUnityEntitiesSystem.State.IReadonly entities;
            public LocalizationSystem.State.IReadonly localizationRo;
            /// <summary>
            /// Predicted view, filled from GetPredictedWorldStateRo in Init.
            /// </summary>
            public WorldState.IReadonly worldState; // Warning: Clients are not allowed to modify the world state
            public WorldState.IReadonly serverAuthoritativeWorldStateRo; // worldState that DOES NOT contain any predictions
            public CreateUnityEntitiesSystem.State unityEntities;
            public SimPredictionSystem.State.IReadonly predictionRo;
            public VisualEffectsSystem.State.IFxRequest vfxRequest;
            public ScreenSystem.State screens;
            public State eventOrchestration;
            public EventSystemState events;

            /// <summary>
            /// Copies each reference out of appState; gameState is not read here.
            /// </summary>
            public override void Init(ClientApplicationState appState, GameState gameState)
            {
                runSim = appState.GetRunSimRo();
                network = appState.GetNetworkRo();
                assetLibrary = appState.AssetLibrary;
                entities = appState.GetUnityEntitiesRo();
                localizationRo = appState.Localization;
                // worldState gets the predicted world state, while serverAuthoritativeWorldStateRo
                // on the next line gets the plain server copy, so code choosing between them
                // decides whether predictions are visible.
                worldState = appState.WorldClient.GetPredictedWorldStateRo();
                serverAuthoritativeWorldStateRo = appState.WorldClient.GetWorldStateRo();
                unityEntities = appState.UnityEntities;
                predictionRo = appState.SimPrediction;
                vfxRequest = appState.GetVisualEffectsStateRequest();
                screens = appState.Screens;
                eventOrchestration = appState.EventOrchestration;
                events = appState.EventSystemState;
            }

            /// <summary>
            /// Nulls only the two world state views; the other references keep pointing at their
            /// application state objects until the next Init overwrites them.
            /// </summary>
            public override void Deinit()
            {
                worldState = null;
                serverAuthoritativeWorldStateRo = null;
            }
        }

        /// <summary>
        /// Drops any pending animation waits for a unit that is dead or dying, then always triggers
        /// UnitDeadOrDying for it, whether or not anything was waiting.
        /// </summary>
        private void CheckAndClearWaitingForDeadUnit(State systemState, EntityHandle deadOrDyingEntityHandle)
        {
            // The spawn flag and the four ability flags form one group: if any one of them is
            // triggered, all five are reset together, so a unit whose only triggered flag is
            // UnitAbilityAnimationTimedOut also loses its spawn-completed flag.
            bool wasWaitingForSpawnAnimation = systemState.UnitSpawnAnimationCompleted.WasTriggered(deadOrDyingEntityHandle);
            bool wasWaitingForAbilityAnimation = systemState.UnitAbilityAnimationImpactedOrCompleted.WasTriggered(deadOrDyingEntityHandle)
                    || systemState.UnitAbilityAnimationCancelableOrCompleted.WasTriggered(deadOrDyingEntityHandle)
                    || systemState.UnitAbilityAnimationCompleted.WasTriggered(deadOrDyingEntityHandle)
                    || systemState.UnitAbilityAnimationTimedOut.WasTriggered(deadOrDyingEntityHandle);
            if (wasWaitingForSpawnAnimation || wasWaitingForAbilityAnimation)
            {
                Log.Info(LogGroups.Animation, $"[EventOrchestrationSystem] Stop waiting for Unit ability animation: {deadOrDyingEntityHandle} is dead");
                systemState.UnitSpawnAnimationCompleted.Reset(deadOrDyingEntityHandle);
                systemState.UnitAbilityAnimationImpactedOrCompleted.Reset(deadOrDyingEntityHandle);
                systemState.UnitAbilityAnimationCancelableOrCompleted.Reset(deadOrDyingEntityHandle);
                systemState.UnitAbilityAnimationCompleted.Reset(deadOrDyingEntityHandle);
                systemState.UnitAbilityAnimationTimedOut.Reset(deadOrDyingEntityHandle);
            }

            // Move flags are checked and reset apart from the spawn and ability group, so a unit
            // waiting only on movement leaves the spawn and ability flags untouched and gets its
            // own log line.
            bool wasWaitingForMoveAnimation = systemState.UnitMoveAnimationCompleted.WasTriggered(deadOrDyingEntityHandle)
                    || systemState.UnitMoveAnimationTimedOut.WasTriggered(deadOrDyingEntityHandle);
            if (wasWaitingForMoveAnimation)
            {
                Log.Info(LogGroups.Animation, $"[EventOrchestrationSystem] Stop waiting for Unit Move animation: {deadOrDyingEntityHandle} is dead");
                systemState.UnitMoveAnimationCompleted.Reset(deadOrDyingEntityHandle);
                systemState.UnitMoveAnimationTimedOut.Reset(deadOrDyingEntityHandle);
            }

            // Trigger a message to be thrown about this unit dying
            systemState.UnitDeadOrDying.Trigger(deadOrDyingEntityHandle);
        }

        // Some WorldStateChanges will request a prediction wrapper in order to defer the actual change until an event comes back from the server
        // This is ignored if the WorldState is being used for a client simulation replay
        private static WorldStateChange CreatePredictionWrapper(WorldStateChange worldStateChange, SimPredictionSystem.State.IReadonly predictionRo)
        {
            // Changes that do not derive from WorldStateChangeSupportsPrediction skip both checks
            // and come back unchanged at the final return.
            if (worldStateChange is WorldStateChangeSupportsPrediction supportsPredictionChange)
            {
                // During client simulation replay a prediction-capable change is also returned
                // unwrapped, so replayed changes apply directly.
                if (!ReplayHelper.Replay.IsPlayingClientSimulation()) // ignore predictions for client simulation playback
                {
                    // The flow type is asked of the prediction state for each change, so two
                    // changes of the same class can get different wrappers.
                    PredictionFlowType flowType = predictionRo.GetPredictionFlowType(supportsPredictionChange);
                    return supportsPredictionChange.CreatePredictionWrapper(flowType);
                }
            }

            return worldStateChange;
        }

        #region Queue Items
        /// <summary>
        /// Wraps a plain WorldStateChange so it can sit in the same queue as the wait items;
        /// ToString just forwards to the wrapped change for debug output.
        /// </summary>
        private class ExecuteScheduledWorldStateChange : IScheduledWorldStateChange
        {
            public ExecuteScheduledWorldStateChange(WorldStateChange worldStateChange)
            {
                WorldStateChange = worldStateChange;
            }

            public WorldStateChange WorldStateChange { get; private set; }

            public override string ToString()
            {
                return WorldStateChange.ToString();
            }
        }

        /// <summary>
        /// One FIFO of scheduled items per enemy unit; the handle is fixed at construction, and the
        /// Queue field is public so callers such as RequestAbilityFxScheduledWaitDuration can walk
        /// it directly.
        /// </summary>
        private class QueueForEnemyUnit
        {
            public EntityHandle UnitHandle { get; private set; } = EntityHandle.InvalidEntity;
            public Queue<IScheduledWorldStateChange> Queue = new Queue<IScheduledWorldStateChange>();
            
            public QueueForEnemyUnit(EntityHandle enemyUnitHandle)
            {
                UnitHandle = enemyUnitHandle;
            }

            public void Enqueue(IScheduledWorldStateChange item)
            {
                Queue.Enqueue(item);
            }
        }

        /// <summary>
        /// Occupies a single slot in the main queue while holding one queue per enemy unit, letting
        /// several units' item sequences be grouped under one entry; the ability FX wait search
        /// descends into these lists.
        /// </summary>
        private class ExecuteParallelQueuesScheduledWorldStateChange : IScheduledWorldStateChange
        {
            public ExecuteParallelQueuesScheduledWorldStateChange(List<QueueForEnemyUnit> enemyTeamQueues)
            {
                EnemyTeamQueues = enemyTeamQueues;
            }

            public List<QueueForEnemyUnit> EnemyTeamQueues { get; private set; }

            public override string ToString()
            {
                return $"ExecuteParallelQueuesScheduledWorldStateChange-QueueCount:{EnemyTeamQueues.Count}";
            }
        }
        
        
        /// <summary>
        /// Generic timed wait; TimeWaitBegan is nullable, so "not yet started" stays distinct from
        /// a start time of zero, and WaitDescription defaults to an empty string rather than null.
        /// </summary>
        private class WaitForTimeScheduledWorldStateChange : IScheduledWorldStateChange
        {
            public double WaitDuration;
            public double? TimeWaitBegan;
            public string WaitDescription = string.Empty;

            public override string ToString()
            {
                return $"WaitForTimeScheduledWorldStateChange-WaitDuration:{WaitDuration}-TimeWaitBegan:{TimeWaitBegan}";
            }
        }

        /// <summary>
        /// Wait keyed to one unit's handle; the handle defaults to EntityHandle.InvalidEntity until
        /// a caller assigns it.
        /// </summary>
        private class WaitForUnityEntityControllerInitialization : IScheduledWorldStateChange
        {
            public EntityHandle UnitHandle = EntityHandle.InvalidEntity;
            public double? TimeWaitBegan;

            public override string ToString()
            {
                return $"WaitForUnityEntityControllerInitialization-UnitHandle:{UnitHandle}-TimeWaitBegan:{TimeWaitBegan}";
            }
        }
        
        /// <summary>
        /// Holds the expected spawn animation length as a float next to a double start time.
        /// </summary>
        private class WaitForSpawnAnimationCompleteScheduledWorldStateChange : IScheduledWorldStateChange
        {
            public EntityHandle UnitHandle = EntityHandle.InvalidEntity;
            public float ExpectedAnimationDuration;
            public double? TimeWaitBegan;
            
            public override string ToString()
            {
                return $"WaitForSpawnAnimationCompleteScheduledWorldStateChange-UnitHandle:{UnitHandle}-TimeWaitBegan:{TimeWaitBegan}";
            }
        }

        /// <summary>
        /// ToString dereferences Ability directly, so it expects Ability to be assigned before the
        /// item is logged.
        /// </summary>
        private class WaitForAbilityAnimationImpactOrCompleteScheduledWorldStateChange : IScheduledWorldStateChange
        {
            public EntityHandle UnitHandle = EntityHandle.InvalidEntity;
            public AbilityData Ability;
            public float ExpectedAnimationDuration;
            public double? TimeWaitBegan;
            
            public override string ToString()
            {
                return $"WaitForAbilityAnimationImpactOrCompleteScheduledWorldStateChange-UnitHandle:{UnitHandle}-Ability:{Ability.DebugName}-TimeWaitBegan:{TimeWaitBegan}";
            }
        }

        /// <summary>
        /// RequestAbilityFxScheduledWaitDuration finds an existing item of this type by UnitHandle
        /// and overwrites isLocked, WaitDuration (in seconds, from waitDuractionSecs) and
        /// TimeWaitBegan (current Unity time), which restarts the wait with the new length.
        /// </summary>
        private class WaitForAbilityFxScheduledWorldStateChange : IScheduledWorldStateChange
        {
            public EntityHandle UnitHandle = EntityHandle.InvalidEntity;
            public bool isLocked;
            public double WaitDuration;
            public double? TimeWaitBegan;

            public override string ToString()
            {
                return $"WaitForAbilityFxScheduledWorldStateChange-UnitHandle:{UnitHandle}-TimeWaitBegan:{TimeWaitBegan}";
            }
        }

        /// <summary>
        /// Defaults give a 1 to 10 second range; IsWaitForStageChangeScheduled looks for this type
        /// in the main queue to decide whether a stage change wait is pending.
        /// </summary>
        private class WaitForStageChangeScheduledWorldStateChange : IScheduledWorldStateChange
        {
            public double WaitDurationMin = 1.0;
            public double WaitDurationMax = 10.0;
            public double? TimeWaitBegan;

            public override string ToString()
            {
                return $"WaitForStageChangeScheduledWorldStateChange-TimeWaitBegan:{TimeWaitBegan}";
            }
        }

        /// <summary>
        /// Unlike the ability impact wait, ToString uses a null-conditional on Ability, so logging
        /// works even while Ability is unset.
        /// </summary>
        private class WaitForEnemyAbilityAnimationCompleteScheduledWorldStateChange : IScheduledWorldStateChange
        {
            public EntityHandle UnitHandle = EntityHandle.InvalidEntity;
            public AbilityData Ability;
            public float ExpectedAnimationDuration;
            public double? TimeWaitBegan;
            
            public override string ToString()
            {
                return $"WaitForEnemyAbilityAnimationCompleteScheduledWorldStateChange-UnitHandle:{UnitHandle}-Ability:{Ability?.DebugName}-TimeWaitBegan:{TimeWaitBegan}";
            }
        }

        /// <summary>
        /// Carries only a unit and a start time; unlike the other animation waits it has no
        /// expected duration field.
        /// </summary>
        private class WaitForEnemyMoveAnimationCompleteScheduledWorldStateChange : IScheduledWorldStateChange
        {
            public EntityHandle UnitHandle = EntityHandle.InvalidEntity;
            public double? TimeWaitBegan;
            
            public override string ToString()
            {
                return $"WaitForEnemyMoveAnimationCompleteScheduledWorldStateChange-UnitHandle:{UnitHandle}-TimeWaitBegan:{TimeWaitBegan}";
            }
        }

        /// <summary>
        /// Field set matches
        /// WaitForAbilityAnimationCancelableOrCompleteToUnlockActionMoveAndBeginTargeting, so the
        /// snapshotted flags can be copied between the queue item and the await item unchanged.
        /// </summary>
        private class SetupUnlockActionMoveAndBeginTargetingScheduledWorldStateChange : IScheduledWorldStateChange
        {
            public EntityHandle UnitHandle = EntityHandle.InvalidEntity;
            public bool IsUnitImmobile; // bool explicitly stored here so it's not vulnerable to modification by cards played during the flow
            public bool WasPlayedFromActionNode; // bool explicitly stored here so it's not vulnerable to modification by cards played during the flow
            public bool HasAnimation; // bool explicitly stored here so it's not vulnerable to modification by cards played during the flow
            
            public override string ToString()
            {
                return $"SetupUnlockActionMoveAndBeginTargetingScheduledWorldStateChange-UnitHandle:{UnitHandle}-IsUnitImmobile:{IsUnitImmobile}-WasPlayedFromActionNode:{WasPlayedFromActionNode}-HasAnimation:{HasAnimation}";
            }
        }

        /// <summary>
        /// Same fields as the move-and-begin-targeting item, matching
        /// WaitForAbilityAnimationCancelableOrCompleteToUnlockActionFinalize.
        /// </summary>
        private class SetupUnlockActionFinalizeScheduledWorldStateChange : IScheduledWorldStateChange
        {
            public EntityHandle UnitHandle = EntityHandle.InvalidEntity;
            public bool IsUnitImmobile;// bool explicitly stored here so it's not vulnerable to modification by cards played during the flow
            public bool WasPlayedFromActionNode; // bool explicitly stored here so it's not vulnerable to modification by cards played during the flow
            public bool HasAnimation; // bool explicitly stored here so it's not vulnerable to modification by cards played during the flow
            
            public override string ToString()
            {
                return $"SetupUnlockActionFinalizeScheduledWorldStateChange-UnitHandle:{UnitHandle}-IsUnitImmobile:{IsUnitImmobile}-WasPlayedFromActionNode:{WasPlayedFromActionNode}-HasAnimation:{HasAnimation}";
            }
        }

        /// <summary>
        /// TimeWaitBegan is a plain double here, not nullable, so it reads 0 until assigned;
        /// NumTicks sits next to WaitDuration as a second counter.
        /// </summary>
        private class PausePlayerWhileMovementRadiusAppearsScheduledWorldStateChange : IScheduledWorldStateChange
        {
            public string WaitDescription = string.Empty;
            public int NumTicks;
            public double WaitDuration;
            public double TimeWaitBegan;
            
            public override string ToString()
            {
                return $"PausePlayerWhileMovementRadiusAppearsScheduledWorldStateChange-WaitDuration:{WaitDuration}-TimeWaitBegan:{TimeWaitBegan}";
            }
        }
        #endregion Queue Items

        #region Await Items
        /// <summary>
        /// Cancelled becomes true when ClearUnitAnimationWaitState is called for the stored local
        /// player handle; while the handle is still InvalidEntity, only a call made with that same
        /// invalid handle would match.
        /// </summary>
        private class WaitForTimeToTimeoutAndUnlockInput : IConditionAwaitingWorldStateChange
        {
            public EntityHandle LocalPlayerUnitHandle = EntityHandle.InvalidEntity;
            public double? TimeWaitBegan;
            public bool Cancelled;
            
            public void OnClearUnitAnimationWaitState(EntityHandle unitHandle)
            {
                if (unitHandle == LocalPlayerUnitHandle)
                {
                    Cancelled = true;
                }
            }
            
            public override string ToString()
            {
                return $"WaitForTimeToTimeoutAndUnlockInput-LocalPlayerHandle:{LocalPlayerUnitHandle}-TimeWaitBegan:{TimeWaitBegan}-Cancelled:{Cancelled}";
            }
        }

        /// <summary>
        /// Same cancellation rule as the input-unlock timeout: a clear for the local player's
        /// handle sets Cancelled, which is never set back to false here.
        /// </summary>
        private class WaitForEndTurnStateStalledOut : IConditionAwaitingWorldStateChange
        {
            public EntityHandle LocalPlayerUnitHandle = EntityHandle.InvalidEntity;
            public double? TimeWaitBegan;
            public bool Cancelled;
            
            public void OnClearUnitAnimationWaitState(EntityHandle unitHandle)
            {
                if (unitHandle == LocalPlayerUnitHandle)
                {
                    Cancelled = true;
                }
            }
            
            public override string ToString()
            {
                return $"WaitForEndTurnStateStalledOut-LocalPlayerHandle:{LocalPlayerUnitHandle}-TimeWaitBegan:{TimeWaitBegan}-Cancelled:{Cancelled}";
            }
        }

        /// <summary>
        /// Mirrors the end-turn stall await: a clear for LocalPlayerUnitHandle sets Cancelled.
        /// </summary>
        private class WaitForResumeTurnStateStalledOut : IConditionAwaitingWorldStateChange
        {
            public EntityHandle LocalPlayerUnitHandle = EntityHandle.InvalidEntity;
            public double? TimeWaitBegan;
            public bool Cancelled;

            public void OnClearUnitAnimationWaitState(EntityHandle unitHandle)
            {
                if (unitHandle == LocalPlayerUnitHandle)
                {
                    Cancelled = true;
                }
            }
            
            public override string ToString()
            {
                return $"WaitForResumeTurnStateStalledOut-LocalPlayerHandle:{LocalPlayerUnitHandle}-TimeWaitBegan:{TimeWaitBegan}-Cancelled:{Cancelled}";
            }
        }

        /// <summary>
        /// Empty handler: clearing a unit's animation waits never cancels this await, so the
        /// stalled-out message timer runs on.
        /// </summary>
        private class WaitForTimeToClearSpawnAnimationStalledOutMessage : IConditionAwaitingWorldStateChange
        {
            public double? TimeWaitBegan;

            public void OnClearUnitAnimationWaitState(EntityHandle unitHandle)
            {
            }

            public override string ToString()
            {
                return $"WaitForTimeToClearSpawnAnimationStalledOutMessage-TimeWaitBegan:{TimeWaitBegan}";
            }
        }
        
        /// <summary>
        /// Also ignores unit clears, like the spawn message await.
        /// </summary>
        private class WaitForTimeToClearAbilityAnimationStalledOutMessage : IConditionAwaitingWorldStateChange
        {
            public double? TimeWaitBegan;

            public void OnClearUnitAnimationWaitState(EntityHandle unitHandle)
            {
            }
            
            public override string ToString()
            {
                return $"WaitForTimeToClearAbilityAnimationStalledOutMessage-TimeWaitBegan:{TimeWaitBegan}";
            }
        }
        
        /// <summary>
        /// Same no-op handler as the other stalled-out message awaits.
        /// </summary>
        private class WaitForTimeToClearEnemyMoveAnimationStalledOutMessage : IConditionAwaitingWorldStateChange
        {
            public double? TimeWaitBegan;

            public void OnClearUnitAnimationWaitState(EntityHandle unitHandle)
            {
            }
            
            public override string ToString()
            {
                return $"WaitForTimeToClearEnemyMoveAnimationStalledOutMessage-TimeWaitBegan:{TimeWaitBegan}";
            }
        }

        /// <summary>
        /// Matches on UnitHandle, the unit the flow runs for, rather than on a local player handle;
        /// a clear for that unit sets Cancelled.
        /// </summary>
        private class WaitForAbilityAnimationCancelableOrCompleteToUnlockActionMoveAndBeginTargeting : IConditionAwaitingWorldStateChange
        {
            public EntityHandle UnitHandle = EntityHandle.InvalidEntity; // the unit EntityHandle this flow is applied to
            public bool IsUnitImmobile; // bool explicitly stored here so it's not vulnerable to modification by cards played during the flow
            public bool WasPlayedFromActionNode; // bool explicitly stored here so it's not vulnerable to modification by cards played during the flow
            public bool HasAnimation; // bool explicitly stored here so it's not vulnerable to modification by cards played during the flow
            public bool Cancelled;

            public void OnClearUnitAnimationWaitState(EntityHandle unitHandle)
            {
                if (unitHandle == UnitHandle)
                {
                    Cancelled = true;
                }
            }

            public override string ToString()
            {
                return $"WaitForAbilityAnimationCancelableOrCompleteToUnlockActionMoveAndBeginTargeting-UnitHandle:{UnitHandle}-IsUnitImmobile:{IsUnitImmobile}-WasPlayedFromActionNode:{WasPlayedFromActionNode}-HasAnimation:{HasAnimation}-Cancelled:{Cancelled}";
            }
        }

        /// <summary>
        /// Same cancellation rule and snapshot flags as the move-and-begin-targeting await; the two
        /// are counterparts of the two SetupUnlockAction queue items.
        /// </summary>
        private class WaitForAbilityAnimationCancelableOrCompleteToUnlockActionFinalize : IConditionAwaitingWorldStateChange
        {
            public EntityHandle UnitHandle = EntityHandle.InvalidEntity; // the unit EntityHandle this flow is applied to
            public bool IsUnitImmobile; // bool explicitly stored here so it's not vulnerable to modification by cards played during the flow
            public bool WasPlayedFromActionNode; // bool explicitly stored here so it's not vulnerable to modification by cards played during the flow
            public bool HasAnimation; // bool explicitly stored here so it's not vulnerable to modification by cards played during the flow
            public bool Cancelled;

            public void OnClearUnitAnimationWaitState(EntityHandle unitHandle)
            {
                if (unitHandle == UnitHandle)
                {
                    Cancelled = true;
                }
            }

            public override string ToString()
            {
                return $"WaitForAbilityAnimationCancelableOrCompleteToUnlockActionFinalize-UnitHandle:{UnitHandle}-IsUnitImmobile:{IsUnitImmobile}-WasPlayedFromActionNode:{WasPlayedFromActionNode}-HasAnimation:{HasAnimation}-Cancelled:{Cancelled}";
            }
        }
        #endregion Await Items

        public partial class State : State.IReadonly, State.IScheduleRequest
        {
            /// <summary>
            /// Public field, also returned by GetLatestWorldStateChanges; it is only read in this
            /// part of State.
            /// </summary>
            public IReadOnlyList<WorldStateChange> LatestWorldStateChanges;
            
            /// <summary>
            /// Static, so the counter and last-message time are shared by every State instance and
            /// survive a new State being created.
            /// </summary>
            private static int debugMessageCounter;
            private static float debugTimeSinceLastMessage;

            #region Client-only Methods

            public ClientEntityState.IReadOnly ClientEntityStateRo => ClientEntityState;
            public ClientUnitState.IReadOnly ClientUnitStateRo => ClientUnitState;
            public ClientTotemState.IReadOnly ClientTotemStateRo => ClientTotemState;

            /// <summary>
            /// Forwards the initial world to entity, unit and totem state in that order; only the
            /// unit state also receives the asset library.
            /// </summary>
            public void HandleInitialWorldSync(WorldState.IReadonly worldStateRo, AssetLibrary assetLibrary)
            {
                ClientEntityState.HandleInitialWorldSync(worldStateRo);
                ClientUnitState.HandleInitialWorldSync(worldStateRo, assetLibrary);
                ClientTotemState.HandleInitialWorldSync(worldStateRo);
            }

            /// <summary>
            /// Each stalled-out flag is paired with a message string, and the matching Clear method
            /// below resets both together.
            /// </summary>
            public bool StalledOutWaitingForSpawnAnimationComplete { get; set; } = false;
            public bool StalledOutWaitingForAbilityAnimationComplete { get; set; } = false;
            public bool StalledOutWaitingForEnemyMoveAnimationComplete { get; set; } = false;
            public bool ShouldUpdateClientUnitStateNextIdle { get; set; } = false;

            /// <summary>
            /// Clears every unit in the zone, dead units included; Team.None is passed as the team
            /// argument to GetUnitsInCombatZoneIncludingDead.
            /// </summary>
            public void ClearCombatZoneAnimationWaitState(EntityHandle combatZoneHandle, UnitCombatDB.IReadonly unitCombatDbRo)
            {
                foreach (EntityHandle unitHandle in unitCombatDbRo.GetUnitsInCombatZoneIncludingDead(combatZoneHandle, Team.None))
                {
                    ClearUnitAnimationWaitState(unitHandle);
                }
            }

            /// <summary>
            /// Resets every per-unit animation flag, including LocalPlayerUnitAwaitingAction, which
            /// the dead-unit path leaves alone, but does not touch UnitDeadOrDying; the awaits are
            /// notified only after all the resets.
            /// </summary>
            public void ClearUnitAnimationWaitState(EntityHandle unitHandle)
            {
                UnitSpawnAnimationCompleted.Reset(unitHandle);
                LocalPlayerUnitAwaitingAction.Reset(unitHandle);
                UnitMoveAnimationCompleted.Reset(unitHandle);
                UnitMoveAnimationTimedOut.Reset(unitHandle);
                UnitAbilityAnimationImpactedOrCompleted.Reset(unitHandle);
                UnitAbilityAnimationCancelableOrCompleted.Reset(unitHandle);
                UnitAbilityAnimationCompleted.Reset(unitHandle);
                UnitAbilityAnimationTimedOut.Reset(unitHandle);
                NotifyAwaitsOnClearUnitAnimationWaitState(unitHandle);
            }

            private void NotifyAwaitsOnClearUnitAnimationWaitState(EntityHandle unitHandle)
            {
                // Every pending await is notified; those bound to other units, and the
                // stalled-message awaits, ignore the call, and no await is removed here.
                foreach (var awaitCondition in ConditionAwaitedWorldStateChanges)
                {
                    awaitCondition.OnClearUnitAnimationWaitState(unitHandle);
                }
            }
            
            public IReadOnlyCollection<string> DebugAnimationEventStreamRo => DebugAnimationEventStream;

            public IReadOnlyList<WorldStateChange> GetLatestWorldStateChanges()
            {
                return LatestWorldStateChanges;
            }
            
            /// <summary>
            /// This attribute drops the call entirely unless LANSALIX_DEVELOPMENT is defined, so
            /// the counter and timestamp only advance in development builds.
            /// </summary>
            [System.Diagnostics.Conditional("LANSALIX_DEVELOPMENT")]
            public void AddDebugAnimationEvent(string value)
            {
                // Time is in seconds, so the difference is scaled to milliseconds: last message at
                // 2.00s and now at 2.25s gives 250ms. On the first call the stored time is 0, so
                // the figure is the time since startup.
                float elapsedSinceLastMsg = (UnityTime.Time.time - debugTimeSinceLastMessage) * 1000f; // convert to ms
                // The counter is pre-incremented, so the first entry is numbered 1, and numbering
                // continues across State instances because the counter is static.
                DebugAnimationEventStream.Enqueue($"E#[{++debugMessageCounter}] F#[{UnityTime.Time.frameCount}] TSL:[{elapsedSinceLastMsg:0}ms] {value}");
                debugTimeSinceLastMessage = UnityTime.Time.time;

                // Trims from the front so that only the 14 newest entries remain after each add.
                while (DebugAnimationEventStream.Count > 14)
                {
                    DebugAnimationEventStream.Dequeue();
                }
            }

            public void ClearStalledOutWaitingForSpawnAnimationComplete()
            {
                StalledOutWaitingForSpawnAnimationComplete = false;
                StalledOutWaitingForSpawnAnimationCompleteMessage = string.Empty;
            }

            public void ClearStalledOutWaitingForAbilityAnimationComplete()
            {
                StalledOutWaitingForAbilityAnimationComplete = false;
                StalledOutWaitingForAbilityAnimationCompleteMessage = string.Empty;
            }

            public void ClearStalledOutWaitingForEnemyMoveAnimationComplete()
            {
                StalledOutWaitingForEnemyMoveAnimationComplete = false;
                StalledOutWaitingForEnemyMoveAnimationCompleteMessage = string.Empty;
            }
            
            #endregion Client-only Methods

            #region IScheduleRequest

            // for the wait duration FX card
            public void RequestAbilityFxScheduledWaitDuration(EntityHandle unitHandle, bool isLocked, float waitDuractionSecs)
            {
                // An invalid handle only triggers the assert; execution carries on with the
                // search.
                Log.Assert(LogGroups.Gameplay, unitHandle.IsValid, "Expected unitHandle to be valid");
                
                // A duration of zero or less does nothing, so an existing wait keeps its old
                // values.
                if (waitDuractionSecs > 0f)
                {
                    // Only updates a wait that is already queued and never enqueues a new one; if
                    // no item matches the unit, the request is silently dropped. Items are scanned
                    // in queue order, and the first match wins.
                    foreach (IScheduledWorldStateChange _scheduledTurnStateChange in ScheduledWorldStateChangesQueue)
                    {
                        // handle the parallel queue case
                        if (_scheduledTurnStateChange is ExecuteParallelQueuesScheduledWorldStateChange parallelQueues)
                        {
                            // Inside a parallel group each enemy queue is scanned in list order,
                            // and the method returns at the first FX wait for the unit, so later
                            // duplicates keep their old values.
                            foreach (var queuesForEnemyUnits in parallelQueues.EnemyTeamQueues)
                            {
                                foreach (IScheduledWorldStateChange _queuedScheduledWorldStateChange in queuesForEnemyUnits.Queue)
                                {
                                    if (_queuedScheduledWorldStateChange is WaitForAbilityFxScheduledWorldStateChange waitAbilityFx 
                                        && waitAbilityFx.UnitHandle == unitHandle)
                                    {
                                        // don't start a new one, just reset the values of already requested VFX wait to the newly requested wait duration
                                        waitAbilityFx.isLocked = isLocked;
                                        waitAbilityFx.TimeWaitBegan = UnityTime.Time.timeAsDouble;
                                        waitAbilityFx.WaitDuration = waitDuractionSecs;
                                        return;

                                    }
                                }
                            }
                        }

                        // handle the individual queue case
                        if (_scheduledTurnStateChange is WaitForAbilityFxScheduledWorldStateChange waitForAbilityFx 
                            && waitForAbilityFx.UnitHandle == unitHandle)
                        {
                            // don't start a new one, just reset the values of already requested VFX wait to the newly requested wait duration
                            waitForAbilityFx.isLocked = isLocked; 
                            waitForAbilityFx.TimeWaitBegan = UnityTime.Time.timeAsDouble;
                            waitForAbilityFx.WaitDuration = waitDuractionSecs;
                            return;
                        }
                    }
                }
            }

            /// <summary>
            /// shouldWait false withdraws this system's request instead of adding one, so a system
            /// can toggle its hold with one call.
            /// </summary>
            public void RequestWorldChangeWaitForSystem(SystemId systemRequestingWait, bool shouldWait = true)
            {
                if (shouldWait)
                {
                    WorldChangeWaitRequests.Add(systemRequestingWait);
                }
                else
                {
                    WorldChangeWaitRequests.Remove(systemRequestingWait);
                }
            }

            /// <summary>
            /// With exclusively set, the answer is true only when this system is the sole
            /// requester: with {A} asking for A gives true, with {A, B} it gives false, and with
            /// {B} it gives false.
            /// </summary>
            public bool IsWaitForWorldChangeRequestedBySystem(SystemId systemRequestingWait, bool exclusively = false)
            {
                if (WorldChangeWaitRequests.Contains(systemRequestingWait))
                {
                    if(!exclusively)
                    {
                        return true;
                    }

                    return WorldChangeWaitRequests.Count == 1;
                }

                return false;
            }

            /// <summary>
            /// True while any system still holds a world change request, whichever system it is.
            /// </summary>
            public bool IsWaitingForWorldChange()
            {
                return WorldChangeWaitRequests.Count > 0;
            }

            /// <summary>
            /// Same add and remove toggle as the world change requests, but on the stage change
            /// set.
            /// </summary>
            public void RequestStageChangeWaitForSystem(SystemId systemRequestingWait, bool shouldWait = true)
            {
                if (shouldWait)
                {
                    StageChangeWaitRequests.Add(systemRequestingWait);
                }
                else
                {
                    StageChangeWaitRequests.Remove(systemRequestingWait);
                }
            }

            /// <summary>
            /// Same exclusive rule as the world change check: true only when the set holds exactly
            /// one entry and this system is in it.
            /// </summary>
            public bool IsWaitForStageChangeRequestedBySystem(SystemId systemRequestingWait, bool exclusively = false)
            {
                if (StageChangeWaitRequests.Contains(systemRequestingWait))
                {
                    if(!exclusively)
                    {
                        return true;
                    }

                    return StageChangeWaitRequests.Count == 1;


                }

                return false;
            }

            /// <summary>
            /// Both must hold: at least one system requested the stage change wait and a
            /// WaitForStageChangeScheduledWorldStateChange is present at the top level of the main
            /// queue; items inside parallel groups are not searched.
            /// </summary>
            public bool IsWaitForStageChangeScheduled()
            {
                // checks of the Stage Change wait request set has been populated by one or more systems AND a WaitForStageChange item is in the ScheduledWorldStateChangesQueue.
                if (StageChangeWaitRequests.Count>0)
                {
                    foreach (IScheduledWorldStateChange _scheduledTurnStateChange in ScheduledWorldStateChangesQueue)
                    {
                        if (_scheduledTurnStateChange is WaitForStageChangeScheduledWorldStateChange)
                        {
                            return true;
                        }
                    }
                }

                return false;
            }

            /// <summary>
            /// Add and remove toggle on the end-of-run set, matching the other two request kinds.
            /// </summary>
            public void RequestEndRunWaitForSystem(SystemId systemRequestingWait, bool shouldWait = true)
            {
                if (shouldWait)
                {
                    EndRunWaitRequests.Add(systemRequestingWait);
                }
                else
                {
                    EndRunWaitRequests.Remove(systemRequestingWait);
                }
            }

            /// <summary>
            /// Exclusive rule as above: with exclusively set, returns true only if this system's
            /// entry is the set's only entry.
            /// </summary>
            public bool IsWaitForEndRunRequestedBySystem(SystemId systemRequestingWait, bool exclusively = false)
            {
                if (EndRunWaitRequests.Contains(systemRequestingWait))
                {
                    if (!exclusively)
                    {
                        return true;
                    }

                    return EndRunWaitRequests.Count == 1;
                }

                return false;
            }

            /// <summary>
            /// True while any system still holds an end-of-run request.
            /// </summary>
            public bool IsWaitForEndRunRequested()
            {
                return EndRunWaitRequests.Count > 0;
            }

            #endregion IScheduleRequest
        }
    }
}
