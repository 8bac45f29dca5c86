/*
 * Drives the client's handling of server world state changes, animation signals and input locks,
 * one Update per frame. In WorldTransitionIn, World and EndRun, Update pulls the newest batch of
 * world state changes from the run simulation. Unit-enter-combat and remote movement frames are
 * raised at once as events; every other change is wrapped for prediction and queued. Update then
 * handles the subscribed events, which set per-unit triggers or add timed conditions in the shared
 * orchestration state. After that, UpdateAwaitedEvents resolves those conditions and unlocks
 * input, and the queued changes are scheduled and processed, in that order.
 */
#define LANSALIX_LOGGING_ENABLED

using System;
using LansaLix.Ares;
using LansaLix.Ares.SharedSOs;
using LansaLix.EcsEventSystem;
using Event = LansaLix.EcsEventSystem.Event;
using LansaLix.ReplaySystem;
using TMPro;
using UnityEngine;
using Debug = UnityEngine.Debug;

namespace LansaLix
{
    public sealed partial class EventOrchestrationSystem : EcsSystem<EventOrchestrationSystem.Components>
    {
        /// <summary>
        /// Public wait limits in seconds, kept as constants on the system type so other code can
        /// read them without an instance.
        /// </summary>
        public const float WORLDCHANGE_MAX_WAIT_SECS = 8f;
        public const float STAGECHANGE_MAX_WAIT_SECS = 10f;

        public const float ENDRUN_MAX_WAIT_SECS = 10f;

        /// <summary>
        /// Subscribes this system's id to the same eleven event types that the Update event loop
        /// branches on. A new branch in that loop needs a matching Subscribe here, or its event
        /// type is never collected for this system.
        /// </summary>
        public override void Initialize(Components comps)
        {
            var events = comps.events;
            events.Subscribe<EventOnClientAwaitingActionWorldStateChange>(SystemId.EventOrchestration);
            events.Subscribe<EventOnClientAwaitingEndTurnWorldStateChange>(SystemId.EventOrchestration);
            events.Subscribe<EventOnClientAwaitingResumeTurnWorldStateChange>(SystemId.EventOrchestration);

            events.Subscribe<EventNetworkInitialWorldSync>(SystemId.EventOrchestration);

            events.Subscribe<EventSpawnAnimationComplete>(SystemId.EventOrchestration);
            events.Subscribe<EventMoveAnimationComplete>(SystemId.EventOrchestration);
            events.Subscribe<EventAbilityAnimationOnImpact>(SystemId.EventOrchestration);
            events.Subscribe<EventAbilityAnimationOnCancelable>(SystemId.EventOrchestration);
            events.Subscribe<EventAnimationComplete>(SystemId.EventOrchestration);

            events.Subscribe<EventControllerQueuedForDestruction>(SystemId.EventOrchestration);

            events.Subscribe<EventOnStageObjectivesComplete>(SystemId.EventOrchestration);
        }

        /// <summary>
        /// Undoes Initialize by dropping every subscription held under this system's id in one
        /// call, so each Subscribe in Initialize needs no matching unsubscribe.
        /// </summary>
        public override void Deinitialize(Components comps)
        {
            comps.events.UnsubscribeAll(SystemId.EventOrchestration);
        }

        public override void OnEnterState_WorldTransitionOut(Components comps, bool transitionInFailed)
        {
        }

        /// <summary>
        /// Runs in every game state, but only WorldTransitionIn, World and EndRun take in new world
        /// state changes. The event loop, condition updates, scheduling and processing run in all
        /// other states except the three Error states, which clear the queues and return early.
        /// </summary>
        public override void Update(Components comps, GameState gameState)
        {
            // These locals alias components for the calls below; systemState and
            // comps.eventOrchestration refer to the same state object.
            var systemState = comps.eventOrchestration;
            var eventsState = comps.events;
            var unitEntitiesState = comps.unityEntities;
            var localizationState = comps.localizationRo;
            var predictionState = comps.predictionRo;
            var eventDB = comps.events.GetEventDB();
            var localPlayerUnitCombatDB = comps.worldState.GetUnitCombatDBRo();
            var serverAuthoritativeWorldState = comps.worldState;
            // May be an invalid handle, for example before the local player has an entity; the
            // zone lookup further down checks IsValid before using it.
            var localPlayerUnitHandle = comps.network.LocalEntityHandle;
            // New changes are pulled only while a world is loading, running or ending a run;
            // outside these states, changes already queued are still scheduled and processed.
            if (gameState == GameState.WorldTransitionIn || gameState == GameState.World ||
                gameState == GameState.EndRun)
            {
                // Keeps a reference to this frame's batch on the shared orchestration state; the
                // loop below fetches the same list again from runSim to route each entry.
                comps.eventOrchestration.LatestWorldStateChanges = comps.runSim.GetLatestWorldStateChanges()
                    .WorldStateChangesListRo;

                // Each change takes exactly one of three routes. Enter-combat and remote movement
                // frames become events straight away and never enter WorldStateChangesQueue. Every
                // other type is wrapped and queued, so it waits on scheduling.
                foreach (var wsc in comps.runSim.GetLatestWorldStateChanges().WorldStateChangesListRo)
                {
                    //if remote, we'll generate an event that will step in and mock their moves for prediction purposes
                    if (wsc is WorldStateChangeUnitEnterCombat unitEnterCombat)
                    {
                        
                        // Raised straight on the event DB instead of being queued, so the
                        // enter-combat event does not wait behind queued changes for scheduling.
                        eventDB.AddEvent(EventWorldStateChange<WorldStateChangeUnitEnterCombat, EventOnUnitEnterCombat>
                            .Create(unitEnterCombat));
                        //between global events -> agent state -> views, there's enough latency that we'll want to
                        //track global state here so we always have "correct" / current state locally to avoid glitchiness
                        comps.eventOrchestration.ClientUnitState.TrySetUnitIsInCombat(unitEnterCombat.UnitEntityHandle,true);
                        
                        //neturn += can cause units to get re-added mid combat, so lock input here if we're not within a playerturn phase
                        if (localPlayerUnitHandle == unitEnterCombat.UnitEntityHandle &&
                            unitEnterCombat.CurrentTurnPhase != TurnPhase.PlayerTurn)
                        {
                            // Example: the local unit is re-added to combat while CurrentTurnPhase
                            // is not PlayerTurn, so targeting, action finalize and movement are
                            // all locked at once. The matching unlock events are raised later by
                            // input conditions or timeouts, not by this branch.
                            Log.Info(LogGroups.Gameplay, "Unit entering combat outside of the PlayerTurn phase. Locking local player input");
                            eventDB.AddEvent(EventOnAbilityBeginTargetingLocked.Create());
                            eventDB.AddEvent(EventOnActionFinalizeLocked.Create());
                            eventDB.AddEvent(EventOnMovementLocked.Create());
                        }
                    }
                    else if (wsc is WorldStateChangeRemotePlayerMovementFrame remotePlayerMovementFrame)
                    {
                        //we need global events for this so that we can respond to it the second we receive it
                        //so that input for the next turn has a chance to be predicted
                        if (remotePlayerMovementFrame.RemotePlayerHandle != localPlayerUnitHandle)
                            eventDB.AddEvent(
                                EventWorldStateChange<WorldStateChangeRemotePlayerMovementFrame,
                                    EventOnRemotePlayerMovementFrame>.Create(remotePlayerMovementFrame));
                    }
                    else
                    {
                        // The wrapper is built from the current prediction state;
                        // WorldStateChangesQueue is drained by ScheduleWorldStateChanges further
                        // down in this same Update.
                        var wrappedWorldStateChange = CreatePredictionWrapper(wsc, predictionState);
                        systemState.WorldStateChangesQueue.Enqueue(wrappedWorldStateChange);
                    }
                }
            }

            // Acts on the end-run request recorded when EventOnStageObjectivesComplete is handled.
            // This check runs before the event loop, so a request set in this frame's loop is
            // acted on in the next Update. Clearing the request first makes each request add only
            // one EndRun game state event.
            if (comps.eventOrchestration.IsWaitForEndRunRequested() && comps.eventOrchestration
                    .IsWaitForEndRunRequestedBySystem(SystemId.EventOrchestration))
            {
                comps.eventOrchestration.RequestEndRunWaitForSystem(SystemId.EventOrchestration, false);
                eventDB.AddEvent(EventSetGameState.Create(new GameStateAndParams(GameState.EndRun,
                    GameStateParamsNone.ImmutableInst)));
            }

            //Store away the time as a double so we can be sure that any mocked animations use this timestamp.
            var currentTime = UnityTime.Time.timeAsDouble;
            // Supplies the timeout durations that UpdateAwaitedEvents compares against.
            var clientOnlyPropertiesData = comps.assetLibrary.GetOrLoadGlobalGameData().GetClientOnlyPropertiesData();

            // The list is rented from a pool for this block and handed back when the using block
            // ends. The rest of Update runs inside it, including the early return for Error
            // states.
            using (GenericPools.GetList<Event>(out var events))
            {
                // Each branch marks its event handled by this system before acting on it.
                foreach (var ev in eventDB.CollectUnhandledEventsForSystem(SystemId.EventOrchestration,
                             comps.events, events))
                {
                    Log.Info(LogGroups.Animation, $"{nameof(EventOrchestrationSystem)} handling event: {ev}");
                    // Starts a wait for the server to acknowledge a local action: the
                    // awaiting-action trigger is reset for the local unit, and a condition is
                    // added that either sees that trigger or times out and unlocks input.
                    if (ev is EventOnClientAwaitingActionWorldStateChange)
                    {
                        ev.SetHandledBy(SystemId.EventOrchestration);
                        systemState.LocalPlayerUnitAwaitingAction.Reset(localPlayerUnitHandle);
                        // TimeWaitBegan is left unset here. UpdateAwaitedEvents, called later in
                        // this Update, stamps it with this frame's currentTime, so elapsed time
                        // starts at zero.
                        systemState.ConditionAwaitedWorldStateChanges.Add(new WaitForTimeToTimeoutAndUnlockInput
                        {
                            LocalPlayerUnitHandle = localPlayerUnitHandle,
                        });
                    }
                    else if (ev is EventOnClientAwaitingEndTurnWorldStateChange)
                    {
                        ev.SetHandledBy(SystemId.EventOrchestration);
                        // Same pattern for an end-turn request: the trigger is reset and a stall
                        // condition is added. If the trigger does not fire in time, input is
                        // unlocked and a failure event is raised.
                        systemState.LocalPlayerEndTurnStateAwaitingAction.Reset(localPlayerUnitHandle);
                        systemState.ConditionAwaitedWorldStateChanges.Add(new WaitForEndTurnStateStalledOut()
                        {
                            LocalPlayerUnitHandle = localPlayerUnitHandle,
                        });
                    }

                    else if (ev is EventOnClientAwaitingResumeTurnWorldStateChange)
                    {
                        ev.SetHandledBy(SystemId.EventOrchestration);
                        // Same pattern for a resume-turn request. On timeout its condition raises
                        // only a failure event and unlocks no input.
                        systemState.LocalPlayerResumeTurnStateAwaitingAction.Reset(localPlayerUnitHandle);
                        systemState.ConditionAwaitedWorldStateChanges.Add(new WaitForResumeTurnStateStalledOut()
                        {
                            LocalPlayerUnitHandle = localPlayerUnitHandle,
                        });
                    }
                    else if (ev is EventNetworkInitialWorldSync nisRequest)
                    {
                        ev.SetHandledBy(SystemId.EventOrchestration);
                        // Rebuilds orchestration state from the read-only server-authoritative
                        // world state and the asset library.
                        systemState.HandleInitialWorldSync(comps.serverAuthoritativeWorldStateRo, comps.assetLibrary);
                    }
                    else if (ev is EventSpawnAnimationComplete animComplete)
                    {
                        ev.SetHandledBy(SystemId.EventOrchestration);
                        // Animation signals are recorded as per-unit triggers keyed by entity
                        // handle; the awaited conditions read them through WasTriggered.
                        systemState.UnitSpawnAnimationCompleted.Trigger(animComplete.UnitHandle);
                    }
                    else if (ev is EventMoveAnimationComplete moveAnimComplete)
                    {
                        ev.SetHandledBy(SystemId.EventOrchestration);
                        systemState.UnitMoveAnimationCompleted.Trigger((moveAnimComplete.UnitEntityHandle));
                    }
                    else if (ev is EventAbilityAnimationOnImpact abilityImpact)
                    {
                        ev.SetHandledBy(SystemId.EventOrchestration);
                        // An impact fires only the impacted-or-completed trigger, so conditions
                        // that need the cancelable point keep waiting.
                        systemState.UnitAbilityAnimationImpactedOrCompleted.Trigger(abilityImpact.UnitEntityHandle);
                    }
                    else if (ev is EventAbilityAnimationOnCancelable abilityCancelable)
                    {
                        ev.SetHandledBy(SystemId.EventOrchestration);
                        systemState.UnitAbilityAnimationCancelableOrCompleted.Trigger(abilityCancelable
                            .UnitEntityHandle);
                    }
                    else if (ev is EventAnimationComplete abilityComplete)
                    {
                        // A full completion fires all three ability triggers. A condition waiting
                        // on impact or on the cancelable point is then also met when the animation
                        // finishes without those earlier events.
                        ev.SetHandledBy(SystemId.EventOrchestration);
                        systemState.UnitAbilityAnimationImpactedOrCompleted.Trigger(abilityComplete.UnitEntityHandle);
                        systemState.UnitAbilityAnimationCancelableOrCompleted.Trigger(
                            abilityComplete.UnitEntityHandle);
                        systemState.UnitAbilityAnimationCompleted.Trigger(abilityComplete.UnitEntityHandle);
                    }                    
                    else if (ev is EventControllerQueuedForDestruction eventControllerQueuedForDestruction)
                    {
                        ev.SetHandledBy(SystemId.EventOrchestration);
                        // The destroyed entity's handle goes to CheckAndClearWaitingForDeadUnit,
                        // which works on the orchestration state for that unit.
                        CheckAndClearWaitingForDeadUnit(systemState, eventControllerQueuedForDestruction.EntityHandle);
                    }                    
                    else if (ev is EventOnStageObjectivesComplete evStageObjectivesComplete)
                    {
                        ev.SetHandledBy(SystemId.EventOrchestration);
                        // Only records the end-run request; the check before this loop turns it
                        // into an EndRun game state event on a later Update.
                        comps.eventOrchestration.RequestEndRunWaitForSystem(SystemId.EventOrchestration, true);
                    }
                }

                // In any Error state, the world state change queue, the scheduled queue and all
                // awaited conditions are emptied. The method then returns, so the dropped
                // conditions raise none of their unlock or failure events.
                if (gameState == GameState.ErrorTransitionIn || gameState == GameState.Error || gameState == GameState.ErrorTransitionOut)
                {
                    systemState.WorldStateChangesQueue.Clear();
                    systemState.ScheduledWorldStateChangesQueue.Clear();
                    systemState.ConditionAwaitedWorldStateChanges.Clear();
                    return;
                }

                // Conditions are checked after the event loop, so triggers fired by this frame's
                // events and conditions added this frame are both seen in the same Update.
                UpdateAwaitedEvents(currentTime, localPlayerUnitHandle, systemState, eventDB, clientOnlyPropertiesData);
                // Invalid when the local handle is invalid or the combat DB has no entry for the
                // unit; otherwise it is the unit's combat zone.
                var localPlayerZoneEntityHandle = localPlayerUnitHandle.IsValid &&
                                                  localPlayerUnitCombatDB.GetHasEntity(localPlayerUnitHandle)
                    ? localPlayerUnitCombatDB.GetCombatZoneEntityHandle(localPlayerUnitHandle)
                    : EntityHandle.InvalidEntity;
                //don't need ability db at the moment; the ability state IS the visual state
                //and we need to prepare each set of abilities to be played asap
                foreach (var scheduled in ScheduleWorldStateChanges(comps, systemState.WorldStateChangesQueue,
                             currentTime, localPlayerZoneEntityHandle, localPlayerUnitHandle,
                             serverAuthoritativeWorldState, unitEntitiesState, clientOnlyPropertiesData,
                             comps.assetLibrary))
                {
                    // Everything scheduled this frame is moved into
                    // ScheduledWorldStateChangesQueue, which the processing call below receives.
                    systemState.ScheduledWorldStateChangesQueue.Enqueue(scheduled);
                }

                // Runs after scheduling in the same Update, so entries enqueued just above are
                // already in the queue it is given, with the same currentTime used for scheduling.
                ProcessScheduledWorldStateChanges(systemState.ScheduledWorldStateChangesQueue,
                    EntityHandle.InvalidEntity, false, currentTime, localPlayerUnitHandle, systemState, eventsState,
                    unitEntitiesState, localizationState, comps.network.CurrentServerInstanceId, eventDB,
                    serverAuthoritativeWorldState, comps.assetLibrary);
            }
        }

        /// <summary>
        /// Updates awaited conditions. A condition is removed when it is satisfied, cancelled or has timed out:
        ///     a.) Timeout
        ///     b.) Immobility
        ///     c.) Animation is played (cancelable or complete)
        ///     d.) Animation times out
        ///     e.) Ability/Unit exits the PlayerTurn phase early or the unit dies
        /// Depending on the condition, local player input (movement, ability targeting, action finalize) is unlocked.
        /// </summary>
        /// <param name="currentTime">The current unity time, or a simulated time based on the number of ticks that have processed in a given replay instance</param>
        /// <param name="localPlayerUnitHandle"></param>
        /// <param name="systemState"></param>
        /// <param name="eventDB"></param>
        /// <param name="clientOnlyPropertiesData"></param>
        static void UpdateAwaitedEvents(double currentTime, EntityHandle localPlayerUnitHandle,
            State systemState, EventDB eventDB, ClientOnlyPropertiesData clientOnlyPropertiesData)
        {
            // Iterates backwards so RemoveAt(i) only shifts entries already visited. Example: with
            // three conditions, removing index 2 leaves indices 0 and 1 unchanged for the next
            // passes.
            for (var i = systemState.ConditionAwaitedWorldStateChanges.Count - 1; i >= 0; i--)
            {
                var conditionWithWaitInput = systemState.ConditionAwaitedWorldStateChanges[i];
                // Waits for the server to acknowledge a local action, with a time limit.
                if (conditionWithWaitInput is WaitForTimeToTimeoutAndUnlockInput wft)
                {
                    // The start time is stamped on the first pass, so the timeout counts from the
                    // first UpdateAwaitedEvents call that sees the condition, not from when it was
                    // built.
                    if (wft.TimeWaitBegan == null)
                    {
                        wft.TimeWaitBegan = currentTime;
                    }

                    // An acknowledged or cancelled wait is removed without raising unlock events.
                    if (systemState.LocalPlayerUnitAwaitingAction.WasTriggered(localPlayerUnitHandle) || wft.Cancelled)
                    {
                        systemState.ConditionAwaitedWorldStateChanges.RemoveAt(i);
                        continue;
                    }

                    // Strict greater-than against the float limit, compared as doubles. Example:
                    // with a limit of 3 and a start at 10.0, currentTime 13.0 keeps waiting, and
                    // 13.2 (elapsed 3.2) unlocks and removes the condition.
                    if ((currentTime - wft.TimeWaitBegan) >
                        clientOnlyPropertiesData.MaxActionWaitForServerBeforeCancelDuration.ToFloat())
                    {
                        Log.Info(LogGroups.Animation, $"Timed out while waiting for the server to acknowledge an action (pass, or ability). Assuming now that the action was lost, and unlocking player input");
                        // Raises the same three unlocks that lock input when the local unit enters
                        // combat outside PlayerTurn: targeting, finalize and movement.
                        eventDB.AddEvent(EventOnAbilityBeginTargetingUnlocked.Create());
                        eventDB.AddEvent(EventOnActionFinalizeUnlocked.Create());
                        eventDB.AddEvent(EventOnMovementUnlocked.Create());
                        systemState.ConditionAwaitedWorldStateChanges.RemoveAt(i);
                    }
                }
                else if (conditionWithWaitInput is WaitForEndTurnStateStalledOut endTurnTimeout)
                {
                    // The end-turn stall wait takes its time limit from
                    // TimeBeforeClearingAnimationErrorMessagesInSeconds, not from the action-wait
                    // duration used above.
                    if (endTurnTimeout.TimeWaitBegan == null)
                    {
                        endTurnTimeout.TimeWaitBegan = currentTime;
                    }

                    // A triggered or cancelled end-turn wait is dropped quietly, with no unlock or
                    // failure event.
                    if (systemState.LocalPlayerEndTurnStateAwaitingAction.WasTriggered(localPlayerUnitHandle) || endTurnTimeout.Cancelled)
                    {
                        systemState.ConditionAwaitedWorldStateChanges.RemoveAt(i);
                        continue;
                    }

                    if ((currentTime - endTurnTimeout.TimeWaitBegan) >
                         clientOnlyPropertiesData.TimeBeforeClearingAnimationErrorMessagesInSeconds.ToDouble())
                    {
                        // On stall, all three input kinds are unlocked, and the failure event
                        // below tells listeners, with the local unit's handle, that the end-turn
                        // request did not complete.
                        Log.Info(LogGroups.Gameplay, "WorldStateChangeEndTurnAction timed out. Unlocking Player input/targeting/movement");
                        eventDB.AddEvent(EventOnAbilityBeginTargetingUnlocked.Create());
                        eventDB.AddEvent(EventOnActionFinalizeUnlocked.Create());
                        eventDB.AddEvent(EventOnMovementUnlocked.Create());

                        eventDB.AddEvent(EventOnEndTurnStateRequestFailed.Create(localPlayerUnitHandle));
                        systemState.ConditionAwaitedWorldStateChanges.RemoveAt(i);
                    }
                }
                else if (conditionWithWaitInput is WaitForResumeTurnStateStalledOut resumeTurnTimeout)
                {
                    // The resume-turn wait uses the same limit as the end-turn wait.
                    if (resumeTurnTimeout.TimeWaitBegan == null)
                    {
                        resumeTurnTimeout.TimeWaitBegan = currentTime;
                    }

                    if (systemState.LocalPlayerResumeTurnStateAwaitingAction.WasTriggered(localPlayerUnitHandle) || resumeTurnTimeout.Cancelled)
                    {
                        systemState.ConditionAwaitedWorldStateChanges.RemoveAt(i);
                        continue;
                    }

                    if ((currentTime - resumeTurnTimeout.TimeWaitBegan) >
                         clientOnlyPropertiesData.TimeBeforeClearingAnimationErrorMessagesInSeconds.ToDouble())
                    {
                        // Unlike the end-turn case, a stalled resume-turn request raises only the
                        // failure event and leaves input locks unchanged.
                        Log.Info(LogGroups.Gameplay, "WorldStateChangeResumeTurn stalled out.");

                        eventDB.AddEvent(EventOnResumeTurnStateRequestFailed.Create(localPlayerUnitHandle));
                        systemState.ConditionAwaitedWorldStateChanges.RemoveAt(i);
                    }
                }
                else if (conditionWithWaitInput is WaitForTimeToClearSpawnAnimationStalledOutMessage stalledOutWithSpawnAnim)
                {
                    // Waits for a spawn-animation stall message to be cleared. This condition has
                    // no trigger or cancel check; it ends only when the limit passes, at which
                    // point the stalled-out spawn state is cleared.
                    if (stalledOutWithSpawnAnim.TimeWaitBegan == null)
                    {
                        stalledOutWithSpawnAnim.TimeWaitBegan = currentTime;
                    }

                    if ((currentTime - stalledOutWithSpawnAnim.TimeWaitBegan) >
                        clientOnlyPropertiesData.TimeBeforeClearingAnimationErrorMessagesInSeconds.ToDouble())
                    {
                        systemState.ClearStalledOutWaitingForSpawnAnimationComplete();
                        systemState.ConditionAwaitedWorldStateChanges.RemoveAt(i);
                    }
                }                
                else if (conditionWithWaitInput is WaitForTimeToClearAbilityAnimationStalledOutMessage stalledOutWithAbilityAnim)
                {
                    // Same time-only expiry for the ability-animation stall message.
                    if (stalledOutWithAbilityAnim.TimeWaitBegan == null)
                    {
                        stalledOutWithAbilityAnim.TimeWaitBegan = currentTime;
                    }

                    if ((currentTime - stalledOutWithAbilityAnim.TimeWaitBegan) >
                        clientOnlyPropertiesData.TimeBeforeClearingAnimationErrorMessagesInSeconds.ToDouble())
                    {
                        systemState.ClearStalledOutWaitingForAbilityAnimationComplete();
                        systemState.ConditionAwaitedWorldStateChanges.RemoveAt(i);
                    }
                }                
                else if (conditionWithWaitInput is WaitForTimeToClearEnemyMoveAnimationStalledOutMessage stalledOutWithMoveAnim)
                {
                    // Same time-only expiry for the enemy move-animation stall message.
                    if (stalledOutWithMoveAnim.TimeWaitBegan == null)
                    {
                        stalledOutWithMoveAnim.TimeWaitBegan = currentTime;
                    }

                    if ((currentTime - stalledOutWithMoveAnim.TimeWaitBegan) >
                        clientOnlyPropertiesData.TimeBeforeClearingAnimationErrorMessagesInSeconds.ToDouble())
                    {
                        systemState.ClearStalledOutWaitingForEnemyMoveAnimationComplete();
                        systemState.ConditionAwaitedWorldStateChanges.RemoveAt(i);
                    }
                }
                else if (conditionWithWaitInput is WaitForAbilityAnimationCancelableOrCompleteToUnlockActionMoveAndBeginTargeting waitForAbilityAnimationCancelableOrCompleteToUnlockActionMoveAndBeginTargeting)
                {
                    // The if-else chain below settles on the first reason that holds, in this
                    // order: immobile unit, played from an action node, no animation, cancelable
                    // or completed trigger, timed-out trigger, cancelled, dead or dying. If none
                    // holds, the condition stays and is checked again next Update.
                    var hasReason = false;
                    var debugReason = String.Empty;
                    // The first three checks read flags on the condition itself, so such a
                    // condition can resolve on its first pass without any animation event
                    // arriving.
                    if (waitForAbilityAnimationCancelableOrCompleteToUnlockActionMoveAndBeginTargeting.IsUnitImmobile)
                    {
                        Log.Info(LogGroups.Gameplay, "Unit is immobile and does not do ability animation, so considering it complete. Unlocking local player movement and ability to begin ability targeting (ability to finalize ability triggering still in whatever state it was in)");
                        debugReason = $"Unit is immobile: {waitForAbilityAnimationCancelableOrCompleteToUnlockActionMoveAndBeginTargeting.UnitHandle}";
                        hasReason = true;
                    }
                    else if (waitForAbilityAnimationCancelableOrCompleteToUnlockActionMoveAndBeginTargeting
                        .WasPlayedFromActionNode)
                    {
                        Log.Info(LogGroups.Gameplay, "Ability was triggered from inside an action node, so considering it complete. Unlocking local player movement and ability to begin ability targeting (ability to finalize ability triggering still in whatever state it was in)");
                        debugReason = $"Ability was from action node: {waitForAbilityAnimationCancelableOrCompleteToUnlockActionMoveAndBeginTargeting.UnitHandle}";
                        hasReason = true;
                    }
                    else if (!waitForAbilityAnimationCancelableOrCompleteToUnlockActionMoveAndBeginTargeting
                                 .HasAnimation)
                    {
                        Log.Info(LogGroups.Gameplay, "Ability does not have an animation tag, so considering it complete. Unlocking local player movement and ability to begin ability targeting (ability to finalize ability triggering still in whatever state it was in)");
                        debugReason = $"Ability has no animation tag: {waitForAbilityAnimationCancelableOrCompleteToUnlockActionMoveAndBeginTargeting.UnitHandle}";
                        hasReason = true;
                    }
                    else if (systemState.UnitAbilityAnimationCancelableOrCompleted.WasTriggered(
                                 waitForAbilityAnimationCancelableOrCompleteToUnlockActionMoveAndBeginTargeting
                                     .UnitHandle))
                    {
                        Log.Info(LogGroups.Gameplay, "Awaited animation cancelable or complete. Unlocking local player movement and ability to begin ability targeting (ability to finalize ability triggering still in whatever state it was in)");
                        debugReason = $"Unit animation is cancelable/complete: {waitForAbilityAnimationCancelableOrCompleteToUnlockActionMoveAndBeginTargeting.UnitHandle}";
                        hasReason = true;
                    }
                    else if (systemState.UnitAbilityAnimationTimedOut.WasTriggered(
                                 waitForAbilityAnimationCancelableOrCompleteToUnlockActionMoveAndBeginTargeting
                                     .UnitHandle))
                    {
                        Log.Info(LogGroups.Gameplay, "Timeout was triggered while awaiting animation cancelable or complete. Unlocking local player movement and ability to begin ability targeting (ability to finalize ability triggering still in whatever state it was in)");
                        debugReason = $"Timed out awaiting unit animation cancelable/complete: {waitForAbilityAnimationCancelableOrCompleteToUnlockActionMoveAndBeginTargeting.UnitHandle}";
                        hasReason = true;
                    }
                    else if (waitForAbilityAnimationCancelableOrCompleteToUnlockActionMoveAndBeginTargeting.Cancelled)
                    {
                        Log.Info(LogGroups.Gameplay,"Unit's animation events were cleared because the turn phase changed or the unit exited comat or died.  Unlocking local player movement and ability to begin ability targeting (ability to finalize ability triggering still in whatever state it was in)");
                        debugReason = $"Unit's animation events were cleared: {waitForAbilityAnimationCancelableOrCompleteToUnlockActionMoveAndBeginTargeting.UnitHandle}";
                        hasReason = true;
                    }
                    else if (systemState.UnitDeadOrDying.WasTriggered(
                        waitForAbilityAnimationCancelableOrCompleteToUnlockActionMoveAndBeginTargeting.UnitHandle))
                    {
                        Log.Info(LogGroups.Gameplay,"Unit's animation events were cleared because the unit is dead)");
                        debugReason = $"Unit's animation events were cleared: {waitForAbilityAnimationCancelableOrCompleteToUnlockActionMoveAndBeginTargeting.UnitHandle}";
                        hasReason = true;
                    }                    

                    // Only the movement unlock is raised here. Action finalize is unlocked by the
                    // separate finalize condition, so each condition releases one lock on its own.
                    if (hasReason)
                    {
                        eventDB.AddEvent(EventOnMovementUnlocked.Create());
                        systemState.ConditionAwaitedWorldStateChanges.RemoveAt(i);
                    }
                }
                else if (conditionWithWaitInput is WaitForAbilityAnimationCancelableOrCompleteToUnlockActionFinalize
                         waitForAbilityAnimationCancelableOrCompleteToUnlockActionFinalize)
                {
                    // Runs the same ordered checks as the movement condition above; the only
                    // difference is that success raises the action-finalize unlock.
                    var hasReason = false;
                    var debugReason = String.Empty;
                    if (waitForAbilityAnimationCancelableOrCompleteToUnlockActionFinalize.IsUnitImmobile)
                    {
                        Log.Info(LogGroups.Gameplay, "Unit is immobile and does not do ability animation, so considering it complete. Unlocking local player ability to finalize ability triggering (local player movement and ability to begin ability targeting still in whatever state they were in)");
                        debugReason = $"Unit is immobile: {waitForAbilityAnimationCancelableOrCompleteToUnlockActionFinalize.UnitHandle}";
                        hasReason = true;
                    }
                    else if (waitForAbilityAnimationCancelableOrCompleteToUnlockActionFinalize
                        .WasPlayedFromActionNode)
                    {
                        Log.Info(LogGroups.Gameplay, "Ability was triggered from inside an action node, so considering it complete. Unlocking local player ability to finalize ability triggering (local player movement and ability to begin ability targeting still in whatever state they were in)");
                        debugReason = $"Ability was from action node: {waitForAbilityAnimationCancelableOrCompleteToUnlockActionFinalize.UnitHandle}";
                        hasReason = true;
                    }
                    else if (!waitForAbilityAnimationCancelableOrCompleteToUnlockActionFinalize.HasAnimation)
                    {
                        Log.Info(LogGroups.Gameplay, "Ability does not have an animation tag, so considering it complete. Unlocking local player ability to finalize ability triggering (local player movement and ability to begin ability targeting still in whatever state they were in)");
                        debugReason = $"Ability has no animation tag: {waitForAbilityAnimationCancelableOrCompleteToUnlockActionFinalize.UnitHandle}";
                        hasReason = true;
                    }
                    else if (systemState.UnitAbilityAnimationCancelableOrCompleted.WasTriggered(
                                 waitForAbilityAnimationCancelableOrCompleteToUnlockActionFinalize.UnitHandle))
                    {
                        Log.Info(LogGroups.Gameplay, "Awaited animation cancelable or complete. Unlocking local player ability to finalize ability triggering (local player movement and ability to begin ability targeting still in whatever state they were in)");
                        debugReason = $"Unit animation is cancelable/complete: {waitForAbilityAnimationCancelableOrCompleteToUnlockActionFinalize.UnitHandle}";
                        hasReason = true;
                    }
                    else if (systemState.UnitAbilityAnimationTimedOut.WasTriggered(
                                 waitForAbilityAnimationCancelableOrCompleteToUnlockActionFinalize.UnitHandle))
                    {
                        Log.Info(LogGroups.Gameplay, "Timeout was triggered while awaiting animation cancelable or complete. Unlocking local player ability to finalize ability triggering (local player movement and ability to begin ability targeting still in whatever state they were in)");
                        debugReason = $"Timed out awaiting unit animation cancelable/complete: {waitForAbilityAnimationCancelableOrCompleteToUnlockActionFinalize.UnitHandle}";
                        hasReason = true;
                    }
                    else if (waitForAbilityAnimationCancelableOrCompleteToUnlockActionFinalize.Cancelled)
                    {
                        Log.Info(LogGroups.Gameplay, "Unit's animation events were cleared because the turn phase changed or the unit exited comat or died.  Unlocking local player ability to finalize ability triggering (local player movement and ability to begin ability targeting still in whatever state they were in)");
                        debugReason = $"Unit's animation events were cleared: {waitForAbilityAnimationCancelableOrCompleteToUnlockActionFinalize.UnitHandle}";
                        hasReason = true;
                    }                   
                    else if (systemState.UnitDeadOrDying.WasTriggered(
                                 waitForAbilityAnimationCancelableOrCompleteToUnlockActionFinalize.UnitHandle))
                    {
                        Log.Info(LogGroups.Gameplay, "Unit's animation events were cleared because the unit died.  Unlocking local player ability to finalize ability triggering (local player movement and ability to begin ability targeting still in whatever state they were in)");
                        debugReason = $"Unit's animation events were cleared: {waitForAbilityAnimationCancelableOrCompleteToUnlockActionFinalize.UnitHandle}";
                        hasReason = true;
                    }

                    // Removing the condition after the unlock event makes the unlock fire at most
                    // once per condition.
                    if (hasReason)
                    {
                        eventDB.AddEvent(EventOnActionFinalizeUnlocked.Create());
                        systemState.ConditionAwaitedWorldStateChanges.RemoveAt(i);
                    }
                }
                else
                {
                    // An unknown condition type is logged and removed, so it cannot stay in the
                    // list and be reported again every Update.
                    Log.Error(LogGroups.EventOrchestration, $"{nameof(EventOrchestrationSystem)} - unhandled {nameof(IConditionAwaitingWorldStateChange)} type encountered: {conditionWithWaitInput}");
                    systemState.ConditionAwaitedWorldStateChanges.RemoveAt(i);
                }
            }
        }
    }
}
