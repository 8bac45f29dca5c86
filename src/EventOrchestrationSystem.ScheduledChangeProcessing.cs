/*
 * Drains queues of scheduled world-state changes for the client's event playback, one frame-driven
 * call at a time. ProcessScheduledWorldStateChanges looks at the head entry and either runs it and
 * removes it, or leaves it in place to stop the loop, so the same entry is checked again on the
 * next call. Wait entries store their start time on themselves, so a wait can last across calls.
 * Most waits end on per-unit trigger flags in the shared system state, or when a timeout runs out.
 * A parallel entry recurses one level into per-enemy subqueues. The remaining helpers read spawn
 * and ability animation timings from a unit's world controller.
 */
using System.Collections.Generic;
using LansaLix;
using LansaLix.Ares;
using LansaLix.Ares.SharedSOs;
using LansaLix.EcsEventSystem;
using LansaLix.SharedDataLoader;
using FixedPointy;
using UnityEngine;
using FMODUnity;

namespace LansaLix
{
    public sealed partial class EventOrchestrationSystem
        : EcsSystem<EventOrchestrationSystem.Components>
    {
        /// <summary>
        /// Handles the top-level queue, with an invalid owner handle and
        /// isProcessingEnemyUnitSubueue false, or one enemy subqueue, with that enemy's handle and
        /// true. It returns once the queue is empty or the head entry must keep waiting, and later
        /// calls pick up from that same head entry. It reads and writes many flags on systemState,
        /// so it relies on whatever sets those triggers between calls.
        /// </summary>
        private static void ProcessScheduledWorldStateChanges(
            Queue<IScheduledWorldStateChange> scheduledWorldStateChangesSubqueue,
            EntityHandle queueOwnerUnitHandle,
            bool isProcessingEnemyUnitSubueue,
            double currentTime,
            EntityHandle localPlayerUnitHandle,
            EventOrchestrationSystem.State systemState,
            EcsEventSystem.EventSystemState eventSystemState,
            CreateUnityEntitiesSystem.State unityEntitiesSystem,
            LocalizationSystem.State.IReadonly localizationRo,
            string currentServerInstanceId,
            EventDB eventDB,
            WorldState.IReadonly worldStateRo,
            AssetLibrary assetLibrary)
        {
            // Despite its name, this flag means "keep going". A wait case sets it to false to
            // leave the loop while its entry stays at the head of the queue.
            bool isQueueFinished = true;
            // These lookups run once per call. The scriptable-object DB and the unit data are used
            // only to add the unit's DebugName to timeout warnings, and the client-only properties
            // supply the extra timeout durations.
            var scriptableObjectsDB = worldStateRo.GetScriptableObjectDBRo();
            var clientOnlyPropertiesData = assetLibrary.GetOrLoadGlobalGameData().GetClientOnlyPropertiesData();

            // A valid owner handle is expected exactly when an enemy subqueue is being processed.
            // A mismatch is only logged, and processing goes on.
            if (queueOwnerUnitHandle.IsValid != isProcessingEnemyUnitSubueue)
            {
                Log.Error(LogGroups.Gameplay,
                    $"ProcessScheduledWorldStateChanges has inconsistent state for its recursion level: {(isProcessingEnemyUnitSubueue ? "Enemy subqueue" : "Top-Level queue")}");
            }

            // Only one entry is handled per pass. Each case either dequeues its entry, so the loop
            // moves on to the next one in the same call, or clears isQueueFinished so the loop
            // ends.
            while (isQueueFinished && scheduledWorldStateChangesSubqueue.Count > 0)
            {
                // This is set on every pass while entries remain, and cleared only by the
                // ValidateValues step after the loop, once no entries are left anywhere.
                systemState.ShouldUpdateClientUnitStateNextIdle = true;
                // The entry is peeked, not dequeued, so a case that is still waiting leaves it at
                // the head for the next call.
                IScheduledWorldStateChange nextScheduledWorldStateChange = scheduledWorldStateChangesSubqueue.Peek();
                switch (nextScheduledWorldStateChange)
                {
                    case ExecuteScheduledWorldStateChange executeScheduledWorldStateChange:
                        // Immediate changes run synchronously and never block. A run of them is
                        // all applied within one call.
                        ExecuteWorldStateChange(
                            executeScheduledWorldStateChange.WorldStateChange,
                            currentTime,
                            localPlayerUnitHandle,
                            systemState,
                            eventSystemState,
                            unityEntitiesSystem,
                            localizationRo,
                            currentServerInstanceId,
                            eventDB,                            
                            worldStateRo,
                            assetLibrary);

                        // The change is removed only after ExecuteWorldStateChange returns, so the
                        // head entry is still in the queue while it runs.
                        scheduledWorldStateChangesSubqueue.Dequeue();
                        break;

                    // Each enemy team queue advances as far as it can within this one call. The
                    // parallel entry itself stays at the head until every enemy queue has drained.
                    case ExecuteParallelQueuesScheduledWorldStateChange doParallelQueues:
                        bool haveEnemyQueuesFinished = false;
                        foreach (var enemyTeamQueue in doParallelQueues.EnemyTeamQueues)
                        {
                            // Recursion goes only one level deep. An enemy subqueue that holds
                            // another parallel entry just logs an error for each of its queues,
                            // and checks their counts the same way.
                            if (!isProcessingEnemyUnitSubueue)
                            {
                                ProcessScheduledWorldStateChanges(
                                    enemyTeamQueue.Queue,
                                    enemyTeamQueue.UnitHandle,
                                    true,
                                    currentTime,
                                    localPlayerUnitHandle,
                                    systemState,
                                    eventSystemState,
                                    unityEntitiesSystem,
                                    localizationRo,
                                    currentServerInstanceId,
                                    eventDB,
                                    worldStateRo,
                                    assetLibrary);
                            }
                            else
                            {
                                Log.Error(LogGroups.Gameplay,
                                    $"ProcessScheduledWorldStateChanges attempted to recurse into enemy sub-queue while already processing an enemy sub-queue");
                            }                            
                            
                            // This becomes true when any enemy queue still holds entries. For
                            // example, with queue counts 0, 2 and 0 it ends up true, and the
                            // parallel entry waits.
                            haveEnemyQueuesFinished |= enemyTeamQueue.Queue.Count > 0;
                        }

                        // The parallel entry is removed only when every enemy queue is empty. An
                        // empty EnemyTeamQueues collection leaves the flag false, so the entry is
                        // dequeued at once.
                        if (!haveEnemyQueuesFinished)
                        {                            
                            // Once all the enemy queues are finished, we clear the parallel command. 
                            scheduledWorldStateChangesSubqueue.Dequeue();
                        }
                        else
                        {
                            // At least one enemy queue is still waiting, so this queue stops here
                            // too. The enemy queues are advanced again on the next call.
                            isQueueFinished = false;
                        }
                        break;

                    // Waits until the unit's world controller reports full initialization. It
                    // gives up after a configured maximum, or skips ahead when the controller will
                    // never become ready.
                    case WaitForUnityEntityControllerInitialization waitForUnityEntityControllerInitialization:

                        var unitHandle = waitForUnityEntityControllerInitialization.UnitHandle;

                        // The start time is recorded only on the first visit. Later calls measure
                        // against that stored time, so the timeout counts from when the wait first
                        // began.
                        if (waitForUnityEntityControllerInitialization.TimeWaitBegan == null)
                        {
                            waitForUnityEntityControllerInitialization.TimeWaitBegan = currentTime;
                        }

                        // The controller may be null while it is still being created. That case
                        // falls through to the timeout and readiness checks below.
                        var worldUnitController = unityEntitiesSystem.GetWorldUnitControllerRo(unitHandle);

                        if (worldUnitController != null && worldUnitController.GetIsControllerFullyInitialized())
                        {
                            scheduledWorldStateChangesSubqueue.Dequeue();
                            break;
                        }

                        // For example, a wait that began at 10.0 with a maximum of 5 gives 5.2 at
                        // currentTime 15.2. That is more than 5, so the entry is dropped with a
                        // warning.
                        var timeWait = currentTime - waitForUnityEntityControllerInitialization.TimeWaitBegan;
                        // The maximum is stored as a FixedPointy fixed-point value and converted
                        // to float for the comparison.
                        var maxWaitDuration = clientOnlyPropertiesData.MaxWaitForEntityControllerCreatedDuration.ToFloat();
                        if (timeWait > maxWaitDuration)
                        {
                            // Failsafe - don't just get stuck forever here
                            if (scriptableObjectsDB.GetHasEntity(unitHandle)
                                && scriptableObjectsDB.TryGetGuid(unitHandle, out var foundUnitDataGuid)
                                && assetLibrary.TryGetData<UnitData>(foundUnitDataGuid, out var foundUnitData))
                            {
                                // The warning names the unit only when the handle can be resolved
                                // through its GUID to UnitData. Otherwise the fallback message
                                // below is logged.
                                Log.Warning(LogGroups.Animation,
                                    $"Timed out waiting for a UnityEntityController to be created for unit: {unitHandle} - {foundUnitData.DebugName}");
                            }
                            else
                            {
                                Log.Warning(LogGroups.Animation,
                                    $"Timed out waiting for a UnityEntityController to be created for unit: {unitHandle} - (also could not find UnitData for this unit)");
                            }

                            // After a timeout the entry is removed even though the controller
                            // never became ready, and the queue goes on to the next change.
                            scheduledWorldStateChangesSubqueue.Dequeue();
                            break;
                        }

                        // if we're waiting for the EntityController to be ready, but it's invalid or failed to load
                        // we may as well just move past this spawn entirely. 
                        if (!unityEntitiesSystem.IsEntityControllerReadyForSpawning(unitHandle)
                            && !unityEntitiesSystem.IsEntityControllerSpawnDelayed(unitHandle))
                        {
                            // The controller is neither ready to spawn nor marked as delayed, so
                            // waiting longer cannot help.
                            scheduledWorldStateChangesSubqueue.Dequeue();
                            break;
                        }

                        // otherwise, wait for the loading sequence to complete
                        isQueueFinished = false;
                        break;
                    // This is a plain timed pause. It blocks the queue until more than
                    // WaitDuration has passed since the first visit.
                    case WaitForTimeScheduledWorldStateChange waitForTimeScheduledWorldStateChange:
                        if (waitForTimeScheduledWorldStateChange.TimeWaitBegan == null)
                        {
                            waitForTimeScheduledWorldStateChange.TimeWaitBegan = currentTime;
                        }

                        timeWait = currentTime - waitForTimeScheduledWorldStateChange.TimeWaitBegan;
                        // The comparison is strict. With WaitDuration 0.5 and a start at 2.0, a
                        // call at exactly 2.5 still waits, and 2.51 dequeues the entry.
                        if (timeWait > waitForTimeScheduledWorldStateChange.WaitDuration)
                        {
                            scheduledWorldStateChangesSubqueue.Dequeue();
                        }
                        else
                        {
                            isQueueFinished = false;
                        }
                        break;
                    // Runs as a small state machine over NumTicks, one step per call. Every step
                    // except the last stops the loop, so the steps always fall on separate calls.
                    case PausePlayerWhileMovementRadiusAppearsScheduledWorldStateChange movementRadiusAppearsScheduledWorldStateChange:
                        bool isComplete = false;

                        // Tick 0 locks action finalization and movement. Those locks are released
                        // only by the final step below.
                        if (movementRadiusAppearsScheduledWorldStateChange.NumTicks == 0)
                        {
                            // Presently, we only do all this for the local player movement queue ...
                            eventDB.AddEvent(EventOnActionFinalizeLocked.Create());
                            eventDB.AddEvent(EventOnMovementLocked.Create());
                        }
                        else if (movementRadiusAppearsScheduledWorldStateChange.NumTicks == 1)
                        {
                            // Tick 1 asks for the movement radius to be shown before the movement
                            // phase normally shows it.
                            eventDB.AddEvent(EventDisplayMovementRadiusEarly.Create());
                        }
                        else if (movementRadiusAppearsScheduledWorldStateChange.NumTicks == 2)
                        {
                            // The timer starts only on tick 2, so the timed part begins on the
                            // third call. For example, with WaitDuration 0.5 and tick 2 at 3.0,
                            // the first call after 3.5 unlocks.
                            movementRadiusAppearsScheduledWorldStateChange.TimeWaitBegan = currentTime;
                        }
                        else if (currentTime - movementRadiusAppearsScheduledWorldStateChange.TimeWaitBegan > movementRadiusAppearsScheduledWorldStateChange.WaitDuration)
                        {
                            // The final step sends unlock events that pair with the two locks sent
                            // at tick 0.
                            eventDB.AddEvent(EventOnActionFinalizeUnlocked.Create());
                            eventDB.AddEvent(EventOnMovementUnlocked.Create());
                            isComplete = true;
                        }
                        // The tick count goes up on every call, including the final one. It lives
                        // on the entry, so it persists only as long as that entry object does.
                        movementRadiusAppearsScheduledWorldStateChange.NumTicks++;
                        if (isComplete)
                        {
                            scheduledWorldStateChangesSubqueue.Dequeue();
                        }
                        else
                        {
                            isQueueFinished = false;
                        }

                        break;

                    // Waits for the unit's spawn animation to finish, or for the unit to be dead
                    // or dying. The timeout is the expected animation length plus a configured
                    // margin.
                    case WaitForSpawnAnimationCompleteScheduledWorldStateChange waitForSpawnAnimationCompleteScheduledWorldStateChange:
                        var unitHandleToWaitFor = waitForSpawnAnimationCompleteScheduledWorldStateChange.UnitHandle;

                        if (waitForSpawnAnimationCompleteScheduledWorldStateChange.TimeWaitBegan == null)
                        {
                            waitForSpawnAnimationCompleteScheduledWorldStateChange.TimeWaitBegan = currentTime;
                        }

                        bool shouldDequeueSpawnAnimationWait = false;
                        // Dead or dying also ends the wait, since a unit that is dying may never
                        // report that its spawn animation finished.
                        if (systemState.UnitSpawnAnimationCompleted.WasTriggered(unitHandleToWaitFor)
                            || systemState.UnitDeadOrDying.WasTriggered(unitHandleToWaitFor))
                        {
                            // if we've received the spawn animation was completed trigger...
                            shouldDequeueSpawnAnimationWait = true;
                        }
                        else
                        {
                            // otherwise start to consider how long we've waited
                            var timeUntilBailOnSpawnAnimation = waitForSpawnAnimationCompleteScheduledWorldStateChange.ExpectedAnimationDuration
                                + clientOnlyPropertiesData.SpawnAnimationAdditionalWaitBeforeCancelDuration.ToFloat();
                            // For example, an expected duration of 1.2 with a margin of 0.8 gives
                            // a timeout of 2.0, so a wait that began at 4.0 gives up after 6.0.
                            timeWait = currentTime - waitForSpawnAnimationCompleteScheduledWorldStateChange.TimeWaitBegan;

                            if (timeWait > timeUntilBailOnSpawnAnimation)
                            {
                                if (scriptableObjectsDB.GetHasEntity(unitHandleToWaitFor)
                                    && scriptableObjectsDB.TryGetGuid(unitHandleToWaitFor, out var unitDataGuid)
                                    && assetLibrary.TryGetData<UnitData>(unitDataGuid, out var unitData))
                                {
                                    Log.Warning(LogGroups.Animation,
                                        $"Timed out while waiting for spawn animation to complete, for entity: {unitHandleToWaitFor} - {unitData.DebugName} - Timeout: {timeUntilBailOnSpawnAnimation}s");
                                }
                                else
                                {
                                    Log.Warning(LogGroups.Animation,
                                        $"Timed out while waiting for spawn animation to complete, for entity: {unitHandleToWaitFor} - Timeout: {timeUntilBailOnSpawnAnimation}s - (also could not find UnitData for this unit)");
                                }

                                // our wait has ended, trigger some stuff
                                systemState.StalledOutWaitingForSpawnAnimationCompleteMessage = $"Spawn animation timed out: {unitHandleToWaitFor}";
                                // The stall flag and message are left for other code to show. The
                                // added condition-awaited change is what later clears them.
                                systemState.StalledOutWaitingForSpawnAnimationComplete = true;
                                systemState.ConditionAwaitedWorldStateChanges.Add(new WaitForTimeToClearSpawnAnimationStalledOutMessage());

                                // The completion trigger is raised on timeout as well, so anything
                                // else watching this flag sees the spawn as finished.
                                systemState.UnitSpawnAnimationCompleted.Trigger(unitHandleToWaitFor);
                                shouldDequeueSpawnAnimationWait = true;
                            }
                            else
                            {
                                // we keep waiting ...
                                isQueueFinished = false;
                            }
                        }

                        if (shouldDequeueSpawnAnimationWait)
                        {
                            // Both the normal path and the timeout path clear the per-unit flag,
                            // so a later wait for the same unit needs a fresh trigger.
                            systemState.UnitSpawnAnimationCompleted.Reset(waitForSpawnAnimationCompleteScheduledWorldStateChange.UnitHandle);
                            scheduledWorldStateChangesSubqueue.Dequeue();
                        }

                        break;

                    // Waits for a unit's ability animation to reach its impact point or finish, or
                    // for the unit to die. Dequeue, timeout and logging follow the spawn wait.
                    case WaitForAbilityAnimationImpactOrCompleteScheduledWorldStateChange waitForAbilityAnimationImpactScheduledWorldStateChange:
                        var unitHandleToWaitForAbilityAnimationImpact = waitForAbilityAnimationImpactScheduledWorldStateChange.UnitHandle;
                        var expectedAnimationDuration = waitForAbilityAnimationImpactScheduledWorldStateChange.ExpectedAnimationDuration;
                        var abilityDebugName = waitForAbilityAnimationImpactScheduledWorldStateChange.Ability.DebugName;
                        // The timeout is the configured margin plus the expected duration. For
                        // example, 0.5 + 1.5 = 2.0 seconds from the first visit.
                        var maxAnimationWaitDuration = clientOnlyPropertiesData.AbilityAnimationAdditionalWaitBeforeCancelDuration.ToFloat() +
                                           expectedAnimationDuration;

                        if (waitForAbilityAnimationImpactScheduledWorldStateChange.TimeWaitBegan == null)
                        {
                            waitForAbilityAnimationImpactScheduledWorldStateChange.TimeWaitBegan = currentTime;
                        }

                        bool shouldDequeueAbilityImpactWait = false;
                        // The flag checked here is UnitAbilityAnimationImpactedOrCompleted, which
                        // is a different flag from the one raised on timeout below.
                        if (systemState.UnitAbilityAnimationImpactedOrCompleted.WasTriggered(unitHandleToWaitForAbilityAnimationImpact)
                            || systemState.UnitDeadOrDying.WasTriggered(unitHandleToWaitForAbilityAnimationImpact))
                        {
                            // if we've received the ability animation was completed trigger...
                            shouldDequeueAbilityImpactWait = true;
                        }
                        else
                        {
                            // otherwise start to consider how long we've waited
                            timeWait = currentTime - waitForAbilityAnimationImpactScheduledWorldStateChange.TimeWaitBegan;
                            if (timeWait > maxAnimationWaitDuration)
                            {
                                if (scriptableObjectsDB.GetHasEntity(unitHandleToWaitForAbilityAnimationImpact)
                                    && scriptableObjectsDB.TryGetGuid(unitHandleToWaitForAbilityAnimationImpact, out var unitDataGuid)
                                    && assetLibrary.TryGetData<UnitData>(unitDataGuid, out var unitData))
                                {
                                    Log.Warning(LogGroups.Animation,
                                        $"Timed out while waiting for ability animation to complete, for entity: {unitHandleToWaitForAbilityAnimationImpact} - {unitData.DebugName} - {abilityDebugName}");
                                }
                                else
                                {
                                    Log.Warning(LogGroups.Animation,
                                        $"Timed out while waiting for ability animation to complete, for entity: {unitHandleToWaitForAbilityAnimationImpact} - {abilityDebugName} - (also could not find UnitData for this unit)");
                                }
                                // our wait has ended, trigger some stuff
                                systemState.StalledOutWaitingForAbilityAnimationCompleteMessage = $"Ability animation timed out: {unitHandleToWaitForAbilityAnimationImpact} - {abilityDebugName}";
                                systemState.StalledOutWaitingForAbilityAnimationComplete = true;
                                systemState.ConditionAwaitedWorldStateChanges.Add(new WaitForTimeToClearAbilityAnimationStalledOutMessage());

                                // On timeout, UnitAbilityAnimationCancelableOrCompleted is raised
                                // for this unit, not the impact flag that this wait checks.
                                systemState.UnitAbilityAnimationCancelableOrCompleted.Trigger(unitHandleToWaitForAbilityAnimationImpact);
                                shouldDequeueAbilityImpactWait = true;
                            }
                            else
                            {
                                // we keep waiting ...
                                isQueueFinished = false;
                            }
                        }

                        if (shouldDequeueAbilityImpactWait)
                        {
                            // Only the impact-or-complete flag is cleared here. The cancelable
                            // flag raised on timeout stays set for whatever consumes it.
                            systemState.UnitAbilityAnimationImpactedOrCompleted.Reset(waitForAbilityAnimationImpactScheduledWorldStateChange.UnitHandle);
                            scheduledWorldStateChangesSubqueue.Dequeue();
                        }
                        break;

                    // Waits a fixed duration for ability effects. While isLocked is set, the wait
                    // cannot end before WaitDuration plus one extra second.
                    case WaitForAbilityFxScheduledWorldStateChange waitForAbilityFxScheduledWorldStateChange:
                        if (waitForAbilityFxScheduledWorldStateChange.TimeWaitBegan == null)
                        {
                            waitForAbilityFxScheduledWorldStateChange.TimeWaitBegan = currentTime;
                        }

                        // TimeWaitBegan was set just above if it was missing, so .Value cannot be
                        // null here.
                        var waitStopwatch = currentTime - waitForAbilityFxScheduledWorldStateChange.TimeWaitBegan.Value;

                        if (waitForAbilityFxScheduledWorldStateChange.isLocked)
                        {
                            // For example, with WaitDuration 2.0, a locked wait unlocks only once
                            // more than 3.0 seconds have passed. An unlocked wait dequeues at 2.0
                            // or later.
                            double taxedDuration = waitForAbilityFxScheduledWorldStateChange.WaitDuration + 1d;

                            if (waitStopwatch > taxedDuration)
                            {
                                // Unlocking happens here, inside the same pass, so the check below
                                // can dequeue the entry right away.
                                waitForAbilityFxScheduledWorldStateChange.isLocked = false;

                                var unitHandleToWaitForAbilityFx = waitForAbilityFxScheduledWorldStateChange.UnitHandle;

                                // The warning is logged only when UnitData is found. Unlike the
                                // other cases, there is no fallback message.
                                if (scriptableObjectsDB.GetHasEntity(unitHandleToWaitForAbilityFx)
                                    && scriptableObjectsDB.TryGetGuid(unitHandleToWaitForAbilityFx, out var unitDataGuid)
                                    && assetLibrary.TryGetData<UnitData>(unitDataGuid, out var unitData, false))
                                {
                                    Log.Warning(LogGroups.Animation,
                                        $"Timed out while waiting for ability FX to complete, for entity: {unitHandleToWaitForAbilityFx} - {unitData?.DebugName ?? "(null unitData)"}");
                                }
                            }
                        }
                       
                        // Both parts must hold. The entry must be unlocked, either from the start
                        // or through the timeout above, and its full duration must have passed.
                        if (!waitForAbilityFxScheduledWorldStateChange.isLocked
                            && waitStopwatch >= waitForAbilityFxScheduledWorldStateChange.WaitDuration)
                        {
                            scheduledWorldStateChangesSubqueue.Dequeue();
                            isQueueFinished = true;
                            break;
                        }
                        // Otherwise the entry stays at the head and the whole queue waits.
                        isQueueFinished = false;
                        break;

                    // Waits for stage-change visuals. It drops this system's own hold after a
                    // minimum time, clears every hold after a maximum, and ends once no hold
                    // remains.
                    case WaitForStageChangeScheduledWorldStateChange waitForStageChangeScheduledWorldStateChange:
                        if (waitForStageChangeScheduledWorldStateChange.TimeWaitBegan == null)
                        {
                            waitForStageChangeScheduledWorldStateChange.TimeWaitBegan = currentTime;
                        }

                        // For example, with WaitDurationMin 0.5 and WaitDurationMax 5.0, the
                        // orchestration hold is dropped at 0.5. Other systems' holds can keep the
                        // wait going until 5.0.
                        var waitForStageChangeTimeStopped = currentTime - waitForStageChangeScheduledWorldStateChange.TimeWaitBegan.Value;

                        // This is our minimum wait period, to let FX get a chance to work
                        if (waitForStageChangeTimeStopped >= waitForStageChangeScheduledWorldStateChange.WaitDurationMin)
                        {
                            // Only the EventOrchestration request is withdrawn here. Requests from
                            // other systems are left for those systems to clear.
                            if (systemState.IsWaitForStageChangeRequestedBySystem(SystemId.EventOrchestration))
                            {
                                systemState.RequestStageChangeWaitForSystem(SystemId.EventOrchestration, false);
                            }
                        }

                        // This is our maximum wait time, we have to just move past this no matter what
                        if (waitForStageChangeTimeStopped >= waitForStageChangeScheduledWorldStateChange.WaitDurationMax)
                        {
                            Log.Warning(LogGroups.Engine, $"Timed Out Waiting for StageChange visuals");
                            // After the maximum, every system's request is cleared at once, so the
                            // check below always ends the wait.
                            systemState.StageChangeWaitRequests.Clear();
                        }

                        // The entry completes as soon as no system still holds a stage-change
                        // request, whether they were released one by one or cleared by the
                        // timeout.
                        if (!systemState.IsWaitForStageChangeScheduled())
                        {
                            scheduledWorldStateChangesSubqueue.Dequeue();
                            isQueueFinished = true;
                            // Movement is unlocked every time this wait completes.
                            eventDB.AddEvent(EventOnMovementUnlocked.Create());
                        }
                        else
                        {
                            isQueueFinished = false;
                        }
                        break;

                    // Waits for an enemy's ability animation to complete, or for the enemy to die.
                    // On timeout it raises UnitAbilityAnimationTimedOut instead of a completion
                    // flag.
                    case WaitForEnemyAbilityAnimationCompleteScheduledWorldStateChange waitForEnemyAbilityAnimationComplete:
                        var unitHandleToWaitForEnemyAbilityAnimation = waitForEnemyAbilityAnimationComplete.UnitHandle;
                        // The ability may be null here. The name falls back to a placeholder so
                        // the log text still builds.
                        var enemyAbilityDebugName = waitForEnemyAbilityAnimationComplete.Ability?.DebugName ?? "(none)";

                        if (waitForEnemyAbilityAnimationComplete.TimeWaitBegan == null)
                        {
                            waitForEnemyAbilityAnimationComplete.TimeWaitBegan = currentTime;
                        }

                        bool shouldDequeueEnemyAbilityAnimationWait = false;
                        // Unlike the player-side impact wait, this one waits for the full
                        // UnitAbilityAnimationCompleted flag.
                        if (systemState.UnitAbilityAnimationCompleted.WasTriggered(unitHandleToWaitForEnemyAbilityAnimation)
                            || systemState.UnitDeadOrDying.WasTriggered(unitHandleToWaitForEnemyAbilityAnimation))
                        {
                            // if we've received the ability animation was completed trigger...
                            shouldDequeueEnemyAbilityAnimationWait = true;
                        }
                        else
                        {
                            // otherwise start to consider how long we've waited
                            timeWait = currentTime - waitForEnemyAbilityAnimationComplete.TimeWaitBegan;
                            // The limit is the configured margin plus the entry's expected
                            // duration, counted from the first visit.
                            var maxEnemyAbilityAnimationWaitDuration = clientOnlyPropertiesData.AbilityAnimationAdditionalWaitBeforeCancelDuration.ToFloat() + waitForEnemyAbilityAnimationComplete.ExpectedAnimationDuration;
                            if (timeWait > maxEnemyAbilityAnimationWaitDuration)
                            {
                                if (scriptableObjectsDB.GetHasEntity(unitHandleToWaitForEnemyAbilityAnimation)
                                    && scriptableObjectsDB.TryGetGuid(unitHandleToWaitForEnemyAbilityAnimation, out var unitDataGuid)
                                    && assetLibrary.TryGetData<UnitData>(unitDataGuid, out var unitData))
                                {
                                    Log.Warning(LogGroups.Animation,
                                        $"Timed out while waiting for ability animation to complete, for entity: {unitHandleToWaitForEnemyAbilityAnimation} - {unitData.DebugName} - {enemyAbilityDebugName}");
                                }
                                else
                                {
                                    Log.Warning(LogGroups.Animation,
                                        $"Timed out while waiting for ability animation to complete, for entity: {unitHandleToWaitForEnemyAbilityAnimation} - {enemyAbilityDebugName} - (also could not find UnitData for this unit)");
                                }

                                // our wait has ended, trigger some stuff
                                systemState.StalledOutWaitingForAbilityAnimationCompleteMessage = $"Ability animation timed out: {unitHandleToWaitForEnemyAbilityAnimation} - {enemyAbilityDebugName}";
                                systemState.StalledOutWaitingForAbilityAnimationComplete = true;
                                systemState.ConditionAwaitedWorldStateChanges.Add(new WaitForTimeToClearAbilityAnimationStalledOutMessage());

                                // A separate timed-out trigger lets other code tell a forced end
                                // from a real completion.
                                systemState.UnitAbilityAnimationTimedOut.Trigger(unitHandleToWaitForEnemyAbilityAnimation);
                                shouldDequeueEnemyAbilityAnimationWait = true;
                            }
                            else
                            {
                                // we keep waiting ...
                                isQueueFinished = false;
                            }
                        }

                        if (shouldDequeueEnemyAbilityAnimationWait)
                        {
                            // Only the completion flag is cleared. The timed-out trigger raised
                            // above is not reset here.
                            systemState.UnitAbilityAnimationCompleted.Reset(waitForEnemyAbilityAnimationComplete.UnitHandle);
                            scheduledWorldStateChangesSubqueue.Dequeue();
                        }

                        break;

                    // Waits for an enemy's move animation to complete, or for the enemy to die.
                    // The timeout is a single configured maximum, not one based on an expected
                    // duration.
                    case WaitForEnemyMoveAnimationCompleteScheduledWorldStateChange waitForEnemyMoveAnimationComplete:
                        var unitHandleToWaitForEnemyMoveAnimation = waitForEnemyMoveAnimationComplete.UnitHandle;

                        if (waitForEnemyMoveAnimationComplete.TimeWaitBegan == null)
                        {
                            waitForEnemyMoveAnimationComplete.TimeWaitBegan = currentTime;
                        }

                        bool shouldDequeueEnemyMoveAnimationWait = false;
                        if (systemState.UnitMoveAnimationCompleted.WasTriggered(unitHandleToWaitForEnemyMoveAnimation)
                            || systemState.UnitDeadOrDying.WasTriggered(unitHandleToWaitForEnemyMoveAnimation))
                        {
                            // if we've received the move animation was completed trigger...
                            shouldDequeueEnemyMoveAnimationWait = true;
                        }
                        else
                        {
                            // otherwise start to consider how long we've waited
                            timeWait = currentTime - waitForEnemyMoveAnimationComplete.TimeWaitBegan;
                            // Every enemy move wait uses this same limit. For example, with a
                            // limit of 3.0 and a start at 7.0, it gives up after 10.0.
                            var timeUntilBailOnMoveAnimation = clientOnlyPropertiesData.MaxAnimationWaitBeforeCancelDuration.ToFloat();
                            if (timeWait > timeUntilBailOnMoveAnimation)
                            {
                                if (scriptableObjectsDB.GetHasEntity(unitHandleToWaitForEnemyMoveAnimation)
                                    && scriptableObjectsDB.TryGetGuid(unitHandleToWaitForEnemyMoveAnimation, out var unitDataGuid)
                                    && assetLibrary.TryGetData<UnitData>(unitDataGuid, out var unitData))
                                {
                                    // Move timeouts are logged as errors, while the other
                                    // animation timeouts are warnings.
                                    Log.Error(LogGroups.Animation,
                                        $"Timed out while waiting for move animation to complete, for entity: {unitHandleToWaitForEnemyMoveAnimation} - {unitData.DebugName}");
                                }
                                else
                                {
                                    Log.Error(LogGroups.Animation,
                                        $"Timed out while waiting for move animation to complete, for entity: {unitHandleToWaitForEnemyMoveAnimation} - (also could not find UnitData for this unit)");
                                }
                                // our wait has ended, trigger some stuff
                                systemState.StalledOutWaitingForEnemyMoveAnimationCompleteMessage = $"Move animation timed out: {unitHandleToWaitForEnemyMoveAnimation}";
                                systemState.StalledOutWaitingForEnemyMoveAnimationComplete = true;
                                systemState.ConditionAwaitedWorldStateChanges.Add(new WaitForTimeToClearEnemyMoveAnimationStalledOutMessage());

                                // As with the ability wait, a dedicated timed-out trigger marks
                                // that the wait ended without a completion.
                                systemState.UnitMoveAnimationTimedOut.Trigger(unitHandleToWaitForEnemyMoveAnimation);
                                shouldDequeueEnemyMoveAnimationWait = true;
                            }
                            else
                            {
                                // we keep waiting ...
                                isQueueFinished = false;
                            }
                        }

                        if (shouldDequeueEnemyMoveAnimationWait)
                        {
                            // The completion flag is cleared so the next move wait for this enemy
                            // needs a new trigger.
                            systemState.UnitMoveAnimationCompleted.Reset(waitForEnemyMoveAnimationComplete.UnitHandle);
                            scheduledWorldStateChangesSubqueue.Dequeue();
                        }

                        break;


                    // Unlike the wait cases, this entry never blocks the queue. It hands its four
                    // fields to a condition-awaited change, which does the waiting, and it is
                    // dequeued at once.
                    case SetupUnlockActionMoveAndBeginTargetingScheduledWorldStateChange movementAndTargetingLockScheduledWorldStateChange:
                        // This is done within a ConditionallyAwaitedWorldStateChange because the trigger flag that this is waiting for (the UnitAbilityAnimationCompleted) isn't necessarily 
                        // coupled to the character's current animation - its mostly just triggered at the end of the animation.
                        // But occasionally, the server will overload with commands, while we're playing a long animation, and
                        // by the time we get to playing this command, when the first ability's long animation does end, the trigger
                        // is for the *currently playing* animation, and so the second command and it's wait conditions go right on by
                        // This code creates a cascade of the currently playing commands, and waits for all of them to 
                        // complete before moving on to the rest unlock events.
                        systemState.ConditionAwaitedWorldStateChanges.Add(new WaitForAbilityAnimationCancelableOrCompleteToUnlockActionMoveAndBeginTargeting()
                        {
                            UnitHandle = movementAndTargetingLockScheduledWorldStateChange.UnitHandle,
                            IsUnitImmobile = movementAndTargetingLockScheduledWorldStateChange.IsUnitImmobile,
                            WasPlayedFromActionNode = movementAndTargetingLockScheduledWorldStateChange.WasPlayedFromActionNode,
                            HasAnimation = movementAndTargetingLockScheduledWorldStateChange.HasAnimation
                        });
                        scheduledWorldStateChangesSubqueue.Dequeue();
                        break;
                        
                    // This mirrors the move-and-targeting case, but registers the finalize-unlock
                    // condition instead.
                    case SetupUnlockActionFinalizeScheduledWorldStateChange finalizeLockScheduledWorldStateChange:
                        // This is done within a ConditionallyAwaitedWorldStateChange because the trigger flag that this is waiting for (the UnitAbilityAnimationCompleted) isn't necessarily 
                        // coupled to the character's current animation - its mostly just triggered at the end of the animation.
                        // But occasionally, the server will overload with commands, while we're playing a long animation, and
                        // by the time we get to playing this command, when the first ability's long animation does end, the trigger
                        // is for the *currently playing* animation, and so the second command and it's wait conditions go right on by
                        // This code creates a cascade of the currently playing commands, and waits for all of them to 
                        // complete before moving on to the rest unlock events.
                        systemState.ConditionAwaitedWorldStateChanges.Add(new WaitForAbilityAnimationCancelableOrCompleteToUnlockActionFinalize()
                        {
                            UnitHandle = finalizeLockScheduledWorldStateChange.UnitHandle,
                            IsUnitImmobile = finalizeLockScheduledWorldStateChange.IsUnitImmobile,
                            WasPlayedFromActionNode = finalizeLockScheduledWorldStateChange.WasPlayedFromActionNode,
                            HasAnimation = finalizeLockScheduledWorldStateChange.HasAnimation
                        });
                        scheduledWorldStateChangesSubqueue.Dequeue();
                        break;

                    // An unknown entry type is logged and dropped so it cannot stall the queue for
                    // good.
                    default:
                        Log.Error(LogGroups.EventOrchestration,
                            $"{nameof(EventOrchestrationSystem)} - unhandled {nameof(IScheduledWorldStateChange)} type encountered: {nextScheduledWorldStateChange}");
                        scheduledWorldStateChangesSubqueue.Dequeue();
                        break;
                }
            }

            // Cleanup runs only when this queue fully drained during the call, not when it stopped
            // on a waiting entry.
            if (scheduledWorldStateChangesSubqueue.Count == 0)
            {
                // Client unit state is validated only when the system-wide scheduled queue is also
                // empty. An enemy subqueue that drains while the top-level queue still holds
                // entries leaves the flag set for later.
                if (systemState.ScheduledWorldStateChangesQueue.Count == 0
                    && systemState.ShouldUpdateClientUnitStateNextIdle)
                {
                    systemState.ClientUnitState.ValidateValues(worldStateRo, assetLibrary);
                    systemState.ShouldUpdateClientUnitStateNextIdle = false;
                }

                // Enemy subqueues clear only their owner's dead-or-dying flag, which is why they
                // need a valid owner handle.
                if (isProcessingEnemyUnitSubueue)
                {
                    // For some enemies, we don't receive both a OnUnitDeath / OnUnitDying notification and a OnUnitDestroyed notification
                    // Those enemies also don't generate a UnitDespawnAnimationEvent to let us know when their destroy animation is finished.
                    // So for UnitDeadOrDying, we clear this flag every time we this subqueue is empty
                    systemState.UnitDeadOrDying.Reset(queueOwnerUnitHandle);
                }
                else
                {
                    // Any time one queue thinks its done, we clear the UnitDeadOrDying flags for all queues. This is because 
                    // a large numbers of monsters can all die in the same kill, and we may end up processing their despawn animation even
                    // after the player is back in control. So subqueues are not guarenteed to clear this flag by end unit state "inside their
                    // own" queue.
                    systemState.UnitDeadOrDying.ResetAll();
                }
            }
        }

        /// <summary>
        /// Entry point for turning a queue of world-state changes into scheduled entries. It
        /// forwards every argument to ScheduleWorldStateChangesImpl, with false as the second
        /// argument.
        /// </summary>
        private static IEnumerable<IScheduledWorldStateChange> ScheduleWorldStateChanges(
            Components comps,
            Queue<WorldStateChange> worldStateChanges,
            double currentTime,
            EntityHandle localPlayerUnitCombatZoneHandle,
            EntityHandle localPlayerUnitHandle,
            WorldState.IReadonly worldStateRo,
            CreateUnityEntitiesSystem.State.IControllerRemovalRequest unityEntities,
            ClientOnlyPropertiesData clientOnlyPropertiesData,
            AssetLibrary assetLibrary)
        {
            return ScheduleWorldStateChangesImpl(comps, false, worldStateChanges, currentTime, localPlayerUnitCombatZoneHandle, localPlayerUnitHandle, worldStateRo, unityEntities, clientOnlyPropertiesData, assetLibrary);
        }

        /// <summary>
        /// Reads the spawn animation length from the unit's world controller. It returns 0 when
        /// there is no controller or when the controller reports no spawn duration.
        /// </summary>
        private static float GetSpawnAnimationDuration(Components comps, EntityHandle unitHandle)
        {
            var controller = comps.entities.GetWorldUnitControllerRo(unitHandle);

            return controller != null 
                && controller.TryGetSpawnAnimationDuration(out var duration) 
                ? duration
                : 0f;
        }

        /// <summary>
        /// Looks up when the "AbilityImpact" event fires in the unit's animation for this ability.
        /// It returns 0 when the controller or ability data is missing.
        /// </summary>
        private static float GetDefaultAbilityImpactTime(Components comps, EntityHandle unitHandle, AbilityData abilityData)
        {
            float defaultAbilityImpactTime = 0f;

            var controller = comps.entities.GetWorldUnitControllerRo(unitHandle);
            if (controller != null && abilityData != null)
            {
                // The tag lookup's result is not checked, so whatever value the out parameter
                // holds is passed on to the controller.
                abilityData.TryGetAnimationTypeTag(out var animationTypeTag);
                // The out parameter writes over the initial 0, so on this path the result is
                // whatever the controller's lookup leaves in it.
                controller.TryGetAbilityAnimationEventTime(animationTypeTag, "AbilityImpact", out defaultAbilityImpactTime);
            }

            return defaultAbilityImpactTime;
        }

        /// <summary>
        /// Gets the full length of the ability's animation from the unit's controller, using the
        /// same tag lookup as the impact-time helper. It returns 0 when the controller or ability
        /// data is missing.
        /// </summary>
        private static float GetDefaultAbilityDuration(Components comps, EntityHandle unitHandle, AbilityData abilityData)
        {
            float defaultAbilityDuration = 0f;
            var controller = comps.entities.GetWorldUnitControllerRo(unitHandle);
            if (controller != null && abilityData != null)
            {
                abilityData.TryGetAnimationTypeTag(out var animationTypeTag);
                // As with the impact time, the returned value comes straight from this out
                // parameter once a controller and ability data exist.
                controller.TryGetAbilityAnimationDuration(animationTypeTag, out defaultAbilityDuration);
            }
            return defaultAbilityDuration;
        }       
    }
}
