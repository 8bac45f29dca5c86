/*
 * Turns a queue of world state changes into a lazily produced stream of scheduled steps, placing
 * each change's execution alongside the waits its presentation needs. One iterator drains the
 * shared queue one change at a time. A first switch handles bookkeeping and enemy-turn markers
 * before execution. Each remaining change is then yielded wrapped for execution, and a second
 * switch yields any waits that must follow it. Enemy turns are gathered by calling the iterator
 * recursively on the same queue, so each enemy unit's changes become one subqueue, and all
 * subqueues of a team turn are emitted together as one parallel step. Because the body is an
 * iterator, its side effects on the components happen only as the caller enumerates it.
 */
using System;
using System.Collections.Generic;
using FixedPointy;
using LansaLix.Ares;
using LansaLix.Ares.SharedSOs;
using LansaLix.EcsEventSystem;
using LansaLix.SharedDataLoader;
using LansaLix;

namespace LansaLix
{
    public sealed partial class EventOrchestrationSystem : EcsSystem<EventOrchestrationSystem.Components>
    {
        /// <summary>
        /// Drains worldStateChanges and yields scheduling steps. When isInSubqueue is true it runs
        /// as a nested call that stops at the end of one enemy unit's turn and leaves the rest of
        /// the queue to its caller. Every change it dequeues is consumed, including one that causes
        /// a logged error and an early stop.
        /// </summary>
        private static IEnumerable<IScheduledWorldStateChange> ScheduleWorldStateChangesImpl(
            Components comps,
            bool isInSubqueue,
            Queue<WorldStateChange> worldStateChanges,
            double currentTime,
            EntityHandle localPlayerUnitCombatZoneHandle,
            EntityHandle localPlayerUnitHandle,
            WorldState.IReadonly worldStateRo,
            CreateUnityEntitiesSystem.State.IControllerRemovalRequest unityEntities,
            ClientOnlyPropertiesData clientOnlyPropertiesData,
            AssetLibrary assetLibrary)
        {
            // These read-only databases are fetched once per call; each nested call fetches its
            // own.
            CombatZoneDB.IReadonly combatZoneDb = worldStateRo.GetCombatZoneDBRo();
            StatusEffectDB.IReadonly statusEffectDBRo = worldStateRo.GetStatusEffectDBRo();
            UnitCombatDB.IReadonly unitCombatDB = worldStateRo.GetUnitCombatDBRo();
            // Holds the Guid of the ability that currently holds the friendly ability lock, or is
            // empty when there is none. A locking ability sets it, and a finish for the same Guid
            // clears it. It is local to each call, so a lock set inside an enemy unit subqueue is
            // not visible to the caller, and the reverse.
            String globalAbilityAnimationBlockingLocker = String.Empty;
            // Collects one subqueue per enemy unit between team turn begin and team turn end. It
            // is null outside an enemy team turn, and the begin, unit begin and team end cases use
            // that to detect markers that arrive out of order.
            List<QueueForEnemyUnit> enemyUnitTurnsQueue = null;
            // Non-null only while the nested call is filling the current enemy unit's subqueue.
            QueueForEnemyUnit currentEnemyUnitQueue = null;
            // Counts the staggered pauses issued in the current enemy team turn and scales the
            // next pause. It is reset at each team turn begin.
            int stackedEnemyMovementPauseCount = 0;

            // Recursion shares this same queue, so one nested call may dequeue many changes before
            // control returns to this loop.
            while (worldStateChanges.Count > 0)
            {
                var worldStateChange = worldStateChanges.Dequeue();
                // First pass, before execution. Enemy-turn markers are handled entirely here: they
                // continue the loop or stop the iterator and are never wrapped for execution.
                // Other cases do bookkeeping and then break to fall through to execution.
                switch (worldStateChange)
                {
                    // ---------- GameplayEntity ----------
                    case WorldStateChangeUnitAdded wscNe:
                        {
                            // HasFlag is true for any Team value that contains the Friendly bit,
                            // not only for exactly Friendly.
                            var isFriendly = wscNe.Team.HasFlag(Team.Friendly);

                            // Registers the unit in client entity state and client unit state
                            // before its added event is queued.
                            comps.eventOrchestration.ClientEntityState.AddEntity(
                                wscNe.UnitHandle,
                                EntityType.Unit,
                                isFriendly
                            );

                            // True only when the unit belongs to a valid combat zone whose turn
                            // phase has not finished combat. A unit with no valid zone handle gets
                            // false without the database being queried.
                            var mayorAlive = false;
                            var unitCombatZoneHandle = wscNe.CombatZoneHandle;
                            if (unitCombatZoneHandle.IsValid)
                            {
                                mayorAlive = !combatZoneDb.GetTurnPhase(wscNe.CombatZoneHandle).IsCombatFinished();
                            }

                            comps.eventOrchestration.ClientUnitState.AddUnit(
                                wscNe.UnitHandle,
                                wscNe.HpEnergyShield,
                                mayorAlive,
                                isFriendly
                            );

                            comps.events.AddEvent(
                                EventWorldStateChange<WorldStateChangeUnitAdded, EventOnUnitAdded>
                                    .Create(wscNe)
                            );

                            // When the controller type is None, no spawn delay or initialization
                            // wait is set up for this entity.
                            var entityControllerType = CreateUnityEntitiesSystem.GetEntityControllerType(
                                wscNe.EntityHandle, localPlayerUnitHandle, unitCombatDB);
                            if (entityControllerType != UnitControllerType.None)
                            {
                                // Holds back controller spawning on behalf of this system. A wait
                                // for the controller's initialization is enqueued onto the
                                // component's scheduled queue rather than yielded from this
                                // iterator. The unit-added change itself is still wrapped and
                                // yielded after the break.
                                comps.unityEntities.SetDelayEntityControllerSpawningForSystem(SystemId.EventOrchestration, wscNe.EntityHandle, true);
                                var controllerUpdateToWait = new WaitForUnityEntityControllerInitialization
                                {
                                    UnitHandle = wscNe.EntityHandle
                                };
                                
                                comps.eventOrchestration.ScheduledWorldStateChangesQueue.Enqueue(controllerUpdateToWait);
                            }

                            break;
                        }
                    // Opens an enemy team turn.
                    case WorldStateChangeEnemyTeamTurnSubphaseBegin:
                        {
                            // A team turn begin is rejected inside a unit subqueue or while a team
                            // turn is already open. The iterator logs and stops, and the marker is
                            // lost because it was already dequeued. In a nested call this stop
                            // ends only that unit's subqueue.
                            if (isInSubqueue || enemyUnitTurnsQueue != null)
                            {
                                Log.Error(LogGroups.EventOrchestration, $"EventOrchestrationSystem encountered WorldStateChangeEnemyTeamTurnBegin while already processing a previous WorldStateChangeEnemyTeamTurnBegin, without first encountering WorldStateChangeEnemyTeamTurnEnd");
                                yield break;
                            }

                            // The fresh list and the reset counter make the stagger of this team
                            // turn start from zero. The marker continues without being executed.
                            enemyUnitTurnsQueue = new List<QueueForEnemyUnit>();
                            stackedEnemyMovementPauseCount = 0;
                            continue;
                        }
                    // ---------- Combat Finish ----------
                    case WorldStateChangeCombatFinishedDisplayUIStart wscCombatFinishStart:
                        // Each combat-finish stage reads its own configured delay from global game
                        // data, converted from Fix to double. A delay of zero or less adds no
                        // wait.
                        double delayTimeMatchOver = comps.assetLibrary.GetOrLoadGlobalGameData().EndCombatUIDisplayDelay.ToDouble();
                        if (delayTimeMatchOver > 0.0)
                        {
                            // The wait goes onto the component's scheduled queue rather than being
                            // yielded. The change itself is still wrapped and yielded after the
                            // break.
                            comps.eventOrchestration.ScheduledWorldStateChangesQueue.Enqueue(new WaitForTimeScheduledWorldStateChange()
                            {
                                WaitDuration = delayTimeMatchOver,
                                WaitDescription = $"Delay for {nameof(WorldStateChangeCombatFinishedDisplayUIStart)} of {delayTimeMatchOver}"
                            });
                        }
                        break;
                    case WorldStateChangeCombatFinishedDefeatUIStart wqsEndCombatDefeatStart:
                        // Of the four finish stages, only the defeat stage raises an event here,
                        // and it is queued before its delay wait is enqueued.
                        comps.events.AddEvent(
                            EventWorldStateChange<WorldStateChangeCombatFinishedDefeatUIStart, EventOnCombatFinishedDefeatUIStart>
                                .Create(wqsEndCombatDefeatStart)
                        );
                        double delayTimeCombatDefeat = comps.assetLibrary.GetOrLoadGlobalGameData().EndCombatDefeatUIDelay.ToDouble();
                        if (delayTimeCombatDefeat > 0.0)
                        {
                            comps.eventOrchestration.ScheduledWorldStateChangesQueue.Enqueue(new WaitForTimeScheduledWorldStateChange()
                            {
                                WaitDuration = delayTimeCombatDefeat,
                                WaitDescription = $"Delay for {nameof(WorldStateChangeCombatFinishedDefeatUIStart)} of {delayTimeCombatDefeat}"
                            });
                        }
                        break;
                    // Same delay handling as the other finish stages, using the respawn delay.
                    case WorldStateChangeCombatFinishedRespawnPlayersStart:
                        double delayTimeRespawnPlayer = comps.assetLibrary.GetOrLoadGlobalGameData().EndCombatRespawnPlayerDelay.ToDouble();
                        if (delayTimeRespawnPlayer > 0.0)
                        {
                            comps.eventOrchestration.ScheduledWorldStateChangesQueue.Enqueue(new WaitForTimeScheduledWorldStateChange()
                            {
                                WaitDuration = delayTimeRespawnPlayer,
                                WaitDescription = $"Delay for {nameof(WorldStateChangeCombatFinishedRespawnPlayersStart)} of {delayTimeRespawnPlayer}"
                            });
                        }
                        break;
                    // Same delay handling, using the zone deletion delay.
                    case WorldStateChangeCombatFinishedDeleteZoneStart:
                        double delayTimeDeleteZone = comps.assetLibrary.GetOrLoadGlobalGameData().EndCombatZoneDeletionDelay.ToDouble();
                        if (delayTimeDeleteZone > 0.0)
                        {
                            comps.eventOrchestration.ScheduledWorldStateChangesQueue.Enqueue(new WaitForTimeScheduledWorldStateChange()
                            {
                                WaitDuration = delayTimeDeleteZone,
                                WaitDescription = $"Delay for {nameof(WorldStateChangeCombatFinishedDeleteZoneStart)} of {delayTimeDeleteZone}"
                            });
                        }
                        break;
                    // Starts one enemy unit's turn and collects all of that unit's following
                    // changes into its own subqueue.
                    case WorldStateChangeEnemyUnitTurnSubphaseBegin wscEnemyUnitTurnBegin:
                        // A unit begin is valid only at top level, inside an open team turn, and
                        // with no unit subqueue already being filled. Any nested call therefore
                        // rejects it, because isInSubqueue is true there.
                        if (isInSubqueue || currentEnemyUnitQueue != null)
                        {
                            Log.Error(LogGroups.EventOrchestration, $"EventOrchestrationSystem encountered WorldStateChangeEnemyUnitTurnBegin while already processing a previous WorldStateChangeEnemyUnitTurnBegin, without first encountering WorldStateChangeEnemyUnitTurnEnd");
                            yield break;
                        }

                        if (enemyUnitTurnsQueue == null)
                        {
                            Log.Error(LogGroups.EventOrchestration, $"EventOrchestrationSystem encountered WorldStateChangeEnemyUnitTurnBegin without first encountering WorldStateChangeEnemyTeamTurnBegin");
                            yield break;
                        }

                        // Starts this unit's subqueue. The optional stagger pause goes in first,
                        // then everything the nested call yields.
                        currentEnemyUnitQueue = new QueueForEnemyUnit(wscEnemyUnitTurnBegin.UnitHandle);
                        
                        // The first unit of a team turn gets no pause, and units with SkipsPause
                        // neither pause nor advance the counter. The pause is the configured
                        // duration times the count taken before incrementing. With a duration of
                        // 0.3, unit 2 gets a wait of 0, unit 3 waits 0.3 and unit 4 waits 0.6.
                        if (enemyUnitTurnsQueue.Count > 0 && !wscEnemyUnitTurnBegin.SkipsPause)
                        {
                            // The multiplication is done in Fix and converted to double only for
                            // the wait duration.
                            var scheduledPauseBeforeMovingNextEnemy = clientOnlyPropertiesData.BeforeEnemyTurnStaggeredPauseDuration * (Fix)stackedEnemyMovementPauseCount;
                            stackedEnemyMovementPauseCount++;
                            var newPauseWaitScheduledWorldStateChange = new WaitForTimeScheduledWorldStateChange
                            {
                                WaitDuration = scheduledPauseBeforeMovingNextEnemy.ToDouble(),
                                WaitDescription = $"Staggered enemy turn beginning",
                            };
                            
                            currentEnemyUnitQueue.Enqueue(newPauseWaitScheduledWorldStateChange);
                        }
                        
                        // The nested call dequeues from the shared queue until it meets the unit
                        // turn end marker or hits an error. Every step it yields goes into this
                        // unit's subqueue, so nothing from this unit's turn reaches this
                        // iterator's caller directly. Waits enqueued on the component queue by
                        // nested cases still go to that queue.
                        foreach (var child in ScheduleWorldStateChangesImpl(comps, true, worldStateChanges, currentTime, localPlayerUnitCombatZoneHandle, localPlayerUnitHandle, worldStateRo, unityEntities, clientOnlyPropertiesData, assetLibrary))
                        {
                            currentEnemyUnitQueue.Enqueue(child);
                        }
                        // The finished subqueue is stored and the field cleared, so the next unit
                        // begin passes its check. The unit begin marker continues without being
                        // executed.
                        enemyUnitTurnsQueue.Add(currentEnemyUnitQueue);
                        currentEnemyUnitQueue = null;
                        continue;
                    // Ends one enemy unit's turn.
                    case WorldStateChangeEnemyUnitTurnSubphaseEnd:
                        // At top level an unmatched unit end is an error. Inside a subqueue it is
                        // the normal terminator: it ends the nested call and hands control back to
                        // the unit begin case. Either way the marker itself is not executed.
                        if (!isInSubqueue)
                        {
                            Log.Error(LogGroups.EventOrchestration, $"EventOrchestrationSystem encountered WorldStateChangeEnemyUnitTurnEnd without first encountering WorldStateChangeEnemyUnitTurnBegin");
                            yield break;
                        }

                        yield break;
                    // Closes the enemy team turn and emits its collected subqueues.
                    case WorldStateChangeEnemyTeamTurnSubphaseEnd:
                        // A team end must arrive at top level and with a team turn open. Inside a
                        // subqueue, an unmatched team end also cuts that unit's subqueue short.
                        if (isInSubqueue)
                        {
                            Log.Error(LogGroups.EventOrchestration, $"EventOrchestrationSystem encountered WorldStateChangeEnemyTeamTurnEnd while processing an enemy unit's action subqueue, without first encountering WorldStateChangeEnemyUnitTurnEnd");
                            yield break;
                        }

                        if (enemyUnitTurnsQueue == null)
                        {
                            Log.Error(LogGroups.EventOrchestration, $"EventOrchestrationSystem encountered WorldStateChangeEnemyTeamTurnEnd without first encountering WorldStateChangeEnemyTeamTurnBegin");
                            yield break;
                        }

                        // schedule and run our enemy unit queues in parallel
                        {
                            // All unit subqueues of the turn are yielded as a single step so they
                            // run in parallel. The stagger pauses at the front of each subqueue
                            // spread their start times. An empty team turn still yields this step
                            // with an empty list.
                            var execParallelEnemyTurns = new ExecuteParallelQueuesScheduledWorldStateChange(enemyUnitTurnsQueue);
                            yield return execParallelEnemyTurns;
                            // Resets to null so a later team begin is accepted.
                            enemyUnitTurnsQueue = null;
                            continue;
                        }

                    // Every other change falls through to execution without first-pass
                    // bookkeeping.
                    default:
                        break;
                }

                // Every change that reaches here is yielded for execution before any wait from the
                // second switch, so those waits come after it in the stream.
                var defaultScheduled = new ExecuteScheduledWorldStateChange(worldStateChange);
                yield return defaultScheduled;

                // Second pass: yields the waits that must follow the executed change.
                switch (worldStateChange)
                {
                    case WorldStateChangeUnitPreSpawningDone wscPreSpawningDone:
                        {
                            // A duration of zero or less yields no spawn wait.
                            float spawnAnimationDuration = GetSpawnAnimationDuration(comps, wscPreSpawningDone.UnitHandle);
                            if (spawnAnimationDuration > 0f)
                            {
                                yield return new WaitForSpawnAnimationCompleteScheduledWorldStateChange()
                                {
                                    UnitHandle = wscPreSpawningDone.UnitHandle,
                                    ExpectedAnimationDuration = spawnAnimationDuration
                                };
                            }
                            break;
                        }
                    case WorldStateChangeUnitPlayAbility wscPlayAbility:
                        {
                            // The impact time stays 0 for immobile units, for abilities played
                            // from an action node and for abilities without animation. That 0 is
                            // still passed to the FX lookup below.
                            float abilityImpactTime = 0f;
                            if (!wscPlayAbility.IsUnitImmobile && !wscPlayAbility.WasPlayedFromActionNode && wscPlayAbility.HasAnimation)
                            {
                                abilityImpactTime = GetDefaultAbilityImpactTime(comps, wscPlayAbility.UnitEntityHandle, wscPlayAbility.AbilityData);
                                // A wait for impact or completion is yielded only when a positive
                                // impact time exists. It carries the full ability duration as its
                                // expected length.
                                if (abilityImpactTime > 0f)
                                {
                                    float abilityDuration = GetDefaultAbilityDuration(comps, wscPlayAbility.UnitEntityHandle, wscPlayAbility.AbilityData);
                                    yield return new WaitForAbilityAnimationImpactOrCompleteScheduledWorldStateChange()
                                    {
                                        UnitHandle = wscPlayAbility.UnitEntityHandle,
                                        Ability = wscPlayAbility.AbilityData,
                                        ExpectedAnimationDuration = abilityDuration
                                    };
                                }
                            }

                            // An FX wait is added only when the VFX request component returns a
                            // duration for this unit, ability and impact time. The current time is
                            // recorded as the moment the wait began.
                            if (comps.vfxRequest.TryGetTrackedAbilityScheduledWaitDuration(wscPlayAbility.UnitEntityHandle, wscPlayAbility.AbilityData, abilityImpactTime, out float fxWaitDuration))
                            {
                                yield return new WaitForAbilityFxScheduledWorldStateChange()
                                {
                                    UnitHandle = wscPlayAbility.UnitEntityHandle,
                                    isLocked = false,
                                    WaitDuration = Convert.ToDouble(fxWaitDuration),
                                    TimeWaitBegan = currentTime
                                };
                            }

                            var abilityUnitHandle = wscPlayAbility.UnitEntityHandle;
                            bool shouldLockAbility = false;
                            // Only a friendly unit can take the lock, and only if it is the local
                            // player or shares the local player's combat zone. When the local
                            // player's zone handle is invalid, only the local player itself
                            // qualifies.
                            if (wscPlayAbility.Team.HasFlag(Team.Friendly))
                            {
                                bool isLocalPlayer = abilityUnitHandle == localPlayerUnitHandle;
                                var abilityUnitCombatZoneHandle = unitCombatDB.GetCombatZoneEntityHandle(abilityUnitHandle);
                                bool isInLocalPlayerCombatZone = localPlayerUnitCombatZoneHandle.IsValid && abilityUnitCombatZoneHandle == localPlayerUnitCombatZoneHandle;
                                if (isLocalPlayer || isInLocalPlayerCombatZone)
                                {
                                    shouldLockAbility = true;
                                }
                            }

                            if (shouldLockAbility)
                            {
                                // Records which ability holds the lock. A second locking ability
                                // before the first finishes replaces the Guid, so only the latest
                                // one can unlock.
                                globalAbilityAnimationBlockingLocker = wscPlayAbility.AbilityData.Guid;
                                // The finalize setup step is yielded after any impact wait and FX
                                // wait above.
                                yield return new SetupUnlockActionFinalizeScheduledWorldStateChange()
                                {
                                    UnitHandle = abilityUnitHandle,
                                    IsUnitImmobile = wscPlayAbility.IsUnitImmobile,
                                    WasPlayedFromActionNode = wscPlayAbility.WasPlayedFromActionNode,
                                    HasAnimation = wscPlayAbility.HasAnimation
                                };
                            }
                            break;
                        }
                    case WorldStateChangeUnitFinishPlayAbility wscFinishPlayAbility:
                        {
                            // This is an exact match on UnitTeam. A team value that combines flags
                            // matches neither case and gets no pause here, unlike the HasFlag test
                            // used when the ability started.
                            switch (wscFinishPlayAbility.UnitTeam)
                            {
                                case Team.Friendly:
                                    {
                                        // A friendly unit's finished ability first gets the
                                        // general after-action pause.
                                        Fix afterPlayerActionPause = clientOnlyPropertiesData.AfterPlayerActionPauseDuration;
                                        if (afterPlayerActionPause > (Fix)0)
                                        {
                                            yield return new WaitForTimeScheduledWorldStateChange()
                                            {
                                                WaitDuration = afterPlayerActionPause.ToDouble(),
                                                WaitDescription = $"Player {wscFinishPlayAbility.UnitEntityHandle} Finished Playing Ability: {wscFinishPlayAbility.AbilityData?.DebugName}"
                                            };
                                        }

                                        // Only the local player's own ability, when not played
                                        // from an action node, adds a pause while the movement
                                        // radius appears.
                                        if (wscFinishPlayAbility.UnitEntityHandle == localPlayerUnitHandle && !wscFinishPlayAbility.WasPlayedFromActionNode)
                                        {
                                            Fix moveRadiusAppearDuration = clientOnlyPropertiesData.AfterPlayerActionMoveRadiusAppearDuration;
                                            if (moveRadiusAppearDuration > (Fix)0)
                                            {
                                                yield return new PausePlayerWhileMovementRadiusAppearsScheduledWorldStateChange()
                                                {
                                                    WaitDuration = moveRadiusAppearDuration.ToDouble(),
                                                    WaitDescription = "Local player played ability and is waiting a for movement radius to display before unlocking movement"
                                                };
                                            }
                                        }
                                        break;
                                    }
                                case Team.Enemy:
                                    {
                                        // Enemy waits use the same mobility, action node and
                                        // animation conditions that gate the impact wait when the
                                        // ability started.
                                        if (!wscFinishPlayAbility.IsUnitImmobile && !wscFinishPlayAbility.WasPlayedFromActionNode && wscFinishPlayAbility.HasAnimation)
                                        {
                                            // A null AbilityData gives an expected duration of 0
                                            // and is still passed into the wait.
                                            float enemyAbilityDuration = wscFinishPlayAbility.AbilityData != null
                                                ? GetDefaultAbilityDuration(comps, wscFinishPlayAbility.UnitEntityHandle, wscFinishPlayAbility.AbilityData)
                                                : 0f;
                                            yield return new WaitForEnemyAbilityAnimationCompleteScheduledWorldStateChange()
                                            {
                                                UnitHandle = wscFinishPlayAbility.UnitEntityHandle,
                                                Ability = wscFinishPlayAbility.AbilityData,
                                                ExpectedAnimationDuration = enemyAbilityDuration
                                            };

                                            // The finish change can replace the global enemy pause
                                            // with its own LocalPauseDuration. A local value of
                                            // zero or less skips the pause.
                                            Fix afterEnemyActionPause = wscFinishPlayAbility.OverrideGlobalPauseDuration
                                                ? wscFinishPlayAbility.LocalPauseDuration
                                                : clientOnlyPropertiesData.AfterEnemyActionPauseDuration;
                                            if (afterEnemyActionPause > (Fix)0)
                                            {
                                                yield return new WaitForTimeScheduledWorldStateChange()
                                                {
                                                    WaitDuration = afterEnemyActionPause.ToDouble(),
                                                    WaitDescription = $"Enemy {wscFinishPlayAbility.UnitEntityHandle} Finished Playing Ability: {wscFinishPlayAbility.AbilityData?.DebugName}"
                                                };
                                            }
                                        }
                                        break;
                                    }
                            }

                            // Unlocks only when the finished ability's Guid matches the recorded
                            // lock. A null AbilityData or an empty locker leaves any lock in
                            // place. The unlock step is yielded after the team-specific pauses
                            // above.
                            if (!string.IsNullOrEmpty(globalAbilityAnimationBlockingLocker)
                                && wscFinishPlayAbility.AbilityData != null
                                && globalAbilityAnimationBlockingLocker.Equals(wscFinishPlayAbility.AbilityData.Guid))
                            {
                                // Clearing the locker before yielding means a repeated finish for
                                // the same Guid cannot unlock a second time.
                                globalAbilityAnimationBlockingLocker = "";
                                yield return new SetupUnlockActionMoveAndBeginTargetingScheduledWorldStateChange()
                                {
                                    UnitHandle = wscFinishPlayAbility.UnitEntityHandle,
                                    IsUnitImmobile = wscFinishPlayAbility.IsUnitImmobile,
                                    WasPlayedFromActionNode = wscFinishPlayAbility.WasPlayedFromActionNode,
                                    HasAnimation = wscFinishPlayAbility.HasAnimation
                                };
                            }
                            break;
                        }
                    // These changes are executed but need no follow-up wait.
                    case WorldStateChangeEndTurnAction:
                    case WorldStateChangeResumeTurnAction:
                        break;
                    case WorldStateChangePlayerEnteredExistingCombat wscEnteredCombat:
                        {
                            // Only the local player entering straight into the player turn phase
                            // waits for the movement radius. It uses the same duration as the wait
                            // after a player action.
                            if (wscEnteredCombat.PlayerEntityHandle == localPlayerUnitHandle && wscEnteredCombat.NewTurnPhase == TurnPhase.PlayerTurn)
                            {
                                Fix enteredCombatRadiusAppearDuration = clientOnlyPropertiesData.AfterPlayerActionMoveRadiusAppearDuration;
                                if (enteredCombatRadiusAppearDuration > (Fix)0)
                                {
                                    yield return new PausePlayerWhileMovementRadiusAppearsScheduledWorldStateChange()
                                    {
                                        WaitDuration = enteredCombatRadiusAppearDuration.ToDouble(),
                                        WaitDescription = "Local player entered existing combat and is waiting a for movement radius to display before unlocking movement"
                                    };
                                }
                            }
                            break;
                        }
                    case WorldStateChangeMoveUnit wscMoveUnit:
                        {
                            // Waits for the move animation only when the unit is in combat and its
                            // controller is neither dead nor dying.
                            if (!unityEntities.IsEntityControllerDeadOrDying(wscMoveUnit.UnitEntityHandle) && wscMoveUnit.IsInCombat)
                            {
                                yield return new WaitForEnemyMoveAnimationCompleteScheduledWorldStateChange()
                                {
                                    UnitHandle = wscMoveUnit.UnitEntityHandle
                                };
                            }
                            break;
                        }
                    case WorldStateChangeUnitFinishStatusEffectAction wscFinishStatusEffect:
                        {
                            // SkipPause skips both team branches.
                            if (wscFinishStatusEffect.SkipPause)
                            {
                                break;
                            }

                            switch (wscFinishStatusEffect.UnitTeam)
                            {
                                case Team.Friendly:
                                    {
                                        Fix playerStatusEffectPause = clientOnlyPropertiesData.AfterPlayerStatusEffectPauseDuration;
                                        if (playerStatusEffectPause > (Fix)0)
                                        {
                                            yield return new WaitForTimeScheduledWorldStateChange()
                                            {
                                                WaitDuration = playerStatusEffectPause.ToDouble(),
                                                WaitDescription = $"Player {wscFinishStatusEffect.AttachedUnitHandle} Finished Status Effect: {wscFinishStatusEffect.StatusEffectData?.DebugName} - applied by {wscFinishStatusEffect.CasterEntityHandle}"
                                            };
                                        }
                                        break;
                                    }
                                case Team.Enemy:
                                    {
                                        Fix enemyStatusEffectPause;
                                        // The enemy pause depends on the proc type:
                                        // end-of-enemy-turn procs use their own duration, and
                                        // every other type uses the default.
                                        if (wscFinishStatusEffect.StatusEffectProcPauseType == StatusEffectProcPauseType.EnemyEndTurn)
                                        {
                                            enemyStatusEffectPause = clientOnlyPropertiesData.EndEnemyTurnStatusEffectPauseDuration;
                                        }
                                        else
                                        {
                                            enemyStatusEffectPause = clientOnlyPropertiesData.DefaultEnemyStatusEffectPauseDuration;
                                        }

                                        if (enemyStatusEffectPause > (Fix)0)
                                        {
                                            yield return new WaitForTimeScheduledWorldStateChange()
                                            {
                                                WaitDuration = enemyStatusEffectPause.ToDouble(),
                                                WaitDescription = $"Enemy {wscFinishStatusEffect.AttachedUnitHandle} Finished Status Effect: {wscFinishStatusEffect.StatusEffectData?.DebugName} - applied by {wscFinishStatusEffect.CasterEntityHandle}"
                                            };
                                        }
                                        break;
                                    }
                            }
                            break;
                        }
                    case WorldStateChangeAiActionIntentSet wscIntentSet:
                        {
                            // SkipsPause suppresses the intent pause entirely.
                            if (wscIntentSet.SkipsPause)
                            {
                                break;
                            }

                            // AbilityData must be non-null here, because the description reads its
                            // name key and Guid.
                            Fix intentPause = clientOnlyPropertiesData.AfterAiSetIntentPauseDuration;
                            if (intentPause > (Fix)0)
                            {
                                yield return new WaitForTimeScheduledWorldStateChange()
                                {
                                    WaitDuration = intentPause.ToDouble(),
                                    WaitDescription = $"Enemy {wscIntentSet.OwnerUnitHandle} Set Intent \"{wscIntentSet.AbilityData.NameKey}\" (GUID: {wscIntentSet.AbilityData.Guid})"
                                };
                            }
                            break;
                        }
                    case WorldStateChangeAdvanceTurnPhase wscAdvanceTurnPhase:
                        {
                            // Turn phase pauses apply only to the local player's combat zone.
                            if (localPlayerUnitCombatZoneHandle != wscAdvanceTurnPhase.CombatZoneEntityHandle)
                            {
                                break;
                            }

                            // Phases not listed here add no wait.
                            switch (wscAdvanceTurnPhase.NewTurnPhase)
                            {
                                // Same radius wait as after a player action, now applied at the
                                // start of the player's turn.
                                case TurnPhase.StartPlayerTurn:
                                    {
                                        Fix startTurnRadiusAppearDuration = clientOnlyPropertiesData.AfterPlayerActionMoveRadiusAppearDuration;
                                        if (startTurnRadiusAppearDuration > (Fix)0)
                                        {
                                            yield return new PausePlayerWhileMovementRadiusAppearsScheduledWorldStateChange()
                                            {
                                                WaitDuration = startTurnRadiusAppearDuration.ToDouble(),
                                                WaitDescription = "Start Player Turn: waiting a for movement radius to display before unlocking player movement"
                                            };
                                        }
                                        break;
                                    }
                                case TurnPhase.EndPlayerTurn:
                                    {
                                        Fix endPlayerTurnPause = clientOnlyPropertiesData.AfterEndPlayerTurnPauseDuration;
                                        if (endPlayerTurnPause > (Fix)0)
                                        {
                                            yield return new WaitForTimeScheduledWorldStateChange()
                                            {
                                                WaitDuration = endPlayerTurnPause.ToDouble(),
                                                WaitDescription = "End Player Turn"
                                            };
                                        }
                                        break;
                                    }
                                case TurnPhase.EndEnemyTurn:
                                    {
                                        Fix endEnemyTurnPause = clientOnlyPropertiesData.AfterEndEnemyTurnPauseDuration;
                                        if (endEnemyTurnPause > (Fix)0)
                                        {
                                            yield return new WaitForTimeScheduledWorldStateChange()
                                            {
                                                WaitDuration = endEnemyTurnPause.ToDouble(),
                                                WaitDescription = "End Enemy Turn"
                                            };
                                        }
                                        break;
                                    }
                            }
                            break;
                        }
                    case WorldStateChangeStageChanged:
                        {
                            // Requests a stage-change wait for this system, locks movement and
                            // disables input, then yields a wait bounded between 0.5 and 10. These
                            // side effects occur when this step is reached during enumeration.
                            comps.eventOrchestration.RequestStageChangeWaitForSystem(SystemId.EventOrchestration, true);
                            comps.events.AddEvent(EventOnMovementLocked.Create());
                            comps.events.AddEvent(EventRequestInputEnabled.Create(false));
                            yield return new WaitForStageChangeScheduledWorldStateChange()
                            {
                                WaitDurationMin = 0.5,
                                WaitDurationMax = 10.0
                            };
                            break;
                        }
                    case WorldStateChangeSetNarrativeStageMode wscNarrativeStageMode:
                        {
                            // Only leaving narrative mode for the local player repeats the
                            // stage-change sequence. Entering narrative mode, or another player's
                            // change, adds nothing.
                            if (!wscNarrativeStageMode.InNarrativeStageMode && wscNarrativeStageMode.PlayerHandle == localPlayerUnitHandle)
                            {
                                comps.eventOrchestration.RequestStageChangeWaitForSystem(SystemId.EventOrchestration, true);
                                comps.events.AddEvent(EventOnMovementLocked.Create());
                                comps.events.AddEvent(EventRequestInputEnabled.Create(false));
                                yield return new WaitForStageChangeScheduledWorldStateChange()
                                {
                                    WaitDurationMin = 0.5,
                                    WaitDurationMax = 10.0
                                };
                            }
                            break;
                        }
                    case WorldStateChangeCosmeticPlaying wscCosmeticPlaying:
                        {
                            // An event is raised only when the cosmetic is not flagged as
                            // Scheduled.
                            if (!wscCosmeticPlaying.Scheduled)
                            {
                                comps.events.AddEvent(
                                    EventWorldStateChange<WorldStateChangeCosmeticPlaying, EventOnCosmeticPlayStateChanged>
                                        .Create(wscCosmeticPlaying)
                                );
                            }
                            break;
                        }

                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Common type of every step this iterator yields. It declares no members, so consumers
        /// must test for the concrete step type.
        /// </summary>
        public interface IScheduledWorldStateChange
        {
        }

        // ---------- Animation Helpers ----------
        public interface IConditionAwaitingWorldStateChange
        {
            /// <summary>
            /// Receives the handle of the unit whose animation wait state is being cleared.
            /// </summary>
            void OnClearUnitAnimationWaitState(EntityHandle unitHandle);
        }
    }
}
