/*
 * Drives AI state transitions, the turn-phase loop and the per-turn work that runs inside it:
 * status-effect procs, totem auras, mana orb spawns and turn counters.
 * CheckAndTriggerAIStateChange checks the target unit against plain status-effect triggers and the
 * source unit against channeled ones, then writes at most one new AI state per unit.
 * AdvanceTurnPhaseLoop keeps advancing the TurnPhaseStateMachine and, for each phase it enters,
 * runs that phase's effects over a snapshot of the zone's units, stopping on the requested phase,
 * a player-controlled or boundary phase, or resolved combat. Orb placement asks
 * GetRandomPointBetweenTwoPositions for a preferred point and then PickupHelper for a free spot
 * near it. Every method reads and writes the shared WorldState databases and records visible
 * changes in the same WorldStateChanges.
 */
using System;
using System.Collections.Generic;
using FixedPointy;
using LansaLix.Ares.SharedSOs;
using LansaLix.Ares.WorldHandle;
using LansaLix.SharedDataLoader;
using UnityEngine;
using Object = UnityEngine.Object;

namespace LansaLix.Ares
{
    public static partial class CombatEngineHelper
    {
        /// <summary>
        /// Runs two passes, one for the target unit and one for the source unit, each over the
        /// current AI state's transitions whose trigger matches. The target pass only acts on
        /// StatusEffectAdded and StatusEffectRemoved, and the source pass only on the channeled
        /// pair. Because each match overwrites transitionToStateName and `break` only leaves the
        /// switch, the last matching transition in list order wins. For example, if transitions to
        /// "A" and then "B" both match, the unit moves to "B". The state change is applied once per
        /// unit, after its loop ends.
        /// </summary>
        public static void CheckAndTriggerAIStateChange(AIStateTransitionTrigger trigger, EntityHandle sourceUnitHandle, EntityHandle targetUnitHandle, WorldState worldState, AssetLibrary assetLibrary, WorldStateChanges worldStateChanges)
        {
            // The writable combat DB is needed later to store the new AI state. Status effects and
            // scriptable objects are only read.
            UnitCombatDB unitCombatDB = worldState.GetUnitCombatDB();
            ScriptableObjectDB.IReadonly scriptableObjectDB = worldState.GetScriptableObjectDBRo();
            StatusEffectDB.IReadonly statusEffectDB = worldState.GetStatusEffectDBRo();
            
            // An empty name means no transition was matched. These accumulators are shared by both
            // passes and are reset between them.
            string transitionToStateName = string.Empty;
            string transitionDescription = string.Empty;

            // Try to transition the target unit if there is one
            if (TryGetUnitData(targetUnitHandle, scriptableObjectDB, assetLibrary, out UnitData targetUnitData, true))
            {
                // currentStateName is still used in the warning below when this lookup fails, so
                // it holds the name the lookup tried to resolve.
                if (TryGetAIUnitCurrentState(targetUnitHandle, targetUnitData, worldState, statusEffectDB, out string currentStateName, out AIState currentState, out int  currentAIStateStartTurn))
                {
                    foreach (AIStateTopLevelTransition topLevelTransition in currentState.Transitions)
                    {
                        // Filters on the trigger, so the switch below only ever sees transitions
                        // whose Trigger equals the requested trigger.
                        if (topLevelTransition.Trigger != trigger)
                        {
                            continue;
                        }

                        switch (trigger)
                        {
                            // Channeled triggers are skipped for the target unit; only the source
                            // pass below evaluates them.
                            case AIStateTransitionTrigger.ChanneledStatusEffectAdded:
                                {
                                    continue;
                                }

                            case AIStateTransitionTrigger.ChanneledStatusEffectRemoved:
                                {
                                    continue;
                                }

                            case AIStateTransitionTrigger.StatusEffectAdded:
                                {
                                    // A transition with no status effect configured can't be
                                    // evaluated. It is logged and skipped, and the other
                                    // transitions are still checked.
                                    if (! topLevelTransition.TryGetStatusEffect(out StatusEffectData statusEffectData))
                                    {
                                        Log.Warning(LogGroups.Gameplay, $"AI State Transition failed to specify status effect while checking StatusEffectAdded trigger. Should be caught by unit tests. UnitHandle {targetUnitHandle} - UnitData: {targetUnitData.DebugName} - Current State: {currentState.Name} - Target State: {topLevelTransition.Transition.TransitionToStateName}");
                                        continue;
                                    }
                                    
                                    // "Added" is tested as presence: the transition fires if the
                                    // effect currently exists on the target. It does not look for
                                    // a specific add event.
                                    if (!statusEffectDB.TryFindStatusEffectInstanceHandle(targetUnitHandle, statusEffectData.Guid, out Handle<StatusEffect> newStatusEffectInstanceHandle))
                                    {
                                        continue;
                                    }

                                    // If this transition has no target state, the helper leaves
                                    // the previously matched name in place, and only the
                                    // description changes.
                                    SetTransitionToStateName(targetUnitHandle, targetUnitData, topLevelTransition, ref transitionToStateName);
                                    transitionDescription = $"Status effect added: {statusEffectData.DebugName}";
                                    
                                    // Leaves the switch only; the foreach keeps scanning, so a
                                    // later match can replace this one.
                                    break;
                                }

                            case AIStateTransitionTrigger.StatusEffectRemoved:
                                {
                                    if (! topLevelTransition.TryGetStatusEffect(out StatusEffectData statusEffectData))
                                    {
                                        Log.Warning(LogGroups.Gameplay, $"AI State Transition failed to specify status effect while checking StatusEffectRemoved trigger. Should be caught by unit tests. UnitHandle {targetUnitHandle} - UnitData: {targetUnitData.DebugName} - Current State: {currentState.Name} - Target State: {topLevelTransition.Transition.TransitionToStateName}");
                                        continue;
                                    }
                                    
                                    // "Removed" is tested as absence: if the effect is still found
                                    // on the target, this transition does not fire.
                                    if (statusEffectDB.TryFindStatusEffectInstanceHandle(targetUnitHandle, statusEffectData.Guid, out _))
                                    {
                                        continue;
                                    }

                                    SetTransitionToStateName(targetUnitHandle, targetUnitData, topLevelTransition, ref transitionToStateName);
                                    transitionDescription = $"Status effect removed: {statusEffectData.DebugName}";
                                    
                                    break;
                                }

                            // Any enum value not listed above is logged as an error and ignored,
                            // so a new trigger type never causes a transition until it is handled
                            // here.
                            default:
                                Log.Error(LogGroups.Gameplay, "Unhandled AIStateTransitionTrigger type in CheckAndTriggerAIStateChanges: " + Enum.GetName(typeof(AIStateTransitionTrigger), trigger));
                                continue;
                        }
                    }

                    // Applied after the loop, so a unit changes state at most once per call,
                    // whatever number of transitions matched.
                    if (!string.IsNullOrEmpty(transitionToStateName))
                    {
                        TransitionToNewAIStateImmediately(targetUnitHandle, targetUnitData, transitionToStateName, transitionDescription, unitCombatDB, worldStateChanges);
                    }
                }
                else if (!UnitCombatDBHelper.GetUnitIsPlayer(unitCombatDB, targetUnitHandle))
                {
                    // This warning only fires for units the combat DB does not mark as player
                    // units.
                    Log.Warning(LogGroups.Gameplay, $"Was unable to find state that matched the current state: \"{currentStateName}\" for the AI unit: {targetUnitHandle}");
                }
            }

            // Cleared so the target unit's result cannot carry over and be applied to the source
            // unit.
            transitionToStateName = string.Empty;
            transitionDescription = string.Empty;
            
            // Try to transition the source unit if there is one
            if (sourceUnitHandle.IsValid && TryGetUnitData(sourceUnitHandle, scriptableObjectDB, assetLibrary, out UnitData sourceUnitData, false))
            {
                if (TryGetAIUnitCurrentState(sourceUnitHandle, sourceUnitData, worldState, statusEffectDB, out string currentStateName, out AIState currentState, out int _))
                {
                    // Same filtering and last-match-wins rules as the target pass.
                    foreach (AIStateTopLevelTransition topLevelTransition in currentState.Transitions)
                    {
                        if (topLevelTransition.Trigger != trigger)
                        {
                            continue;
                        }
                        
                        switch (trigger)
                        {
                            case AIStateTransitionTrigger.ChanneledStatusEffectAdded:
                            {
                                if (!topLevelTransition.TryGetStatusEffect(out StatusEffectData statusEffectData))
                                {
                                    Log.Warning(LogGroups.Gameplay, $"AI State Transition failed to specify status effect while checking ChanneledStatusEffectAdded trigger. Should be caught by unit tests. UnitHandle {sourceUnitHandle} - UnitData: {sourceUnitData.DebugName} - Current State: {currentState.Name} - Target State: {topLevelTransition.Transition.TransitionToStateName}");
                                    continue;
                                }
                                
                                // A channeled trigger only accepts effects flagged IsChanneled;
                                // otherwise the transition is logged and skipped.
                                if (!statusEffectData.IsChanneled)
                                {
                                    Log.Warning(LogGroups.Gameplay, $"AI State Transition specified a status effect for ChanneledStatusEffectAdded trigger that has IsChanneled = false. Should be caught by unit tests. UnitHandle {sourceUnitHandle} - UnitData: {sourceUnitData.DebugName} - Current State: {currentState.Name} - Target State: {topLevelTransition.Transition.TransitionToStateName}");
                                    continue;
                                }
                                    
                                // The presence check looks up the effect on the target unit's
                                // status effects, while the resulting transition is applied to the
                                // source unit.
                                if (!statusEffectDB.TryFindStatusEffectInstanceHandle(targetUnitHandle, statusEffectData.Guid, out Handle<StatusEffect> newStatusEffectInstanceHandle))
                                {
                                    continue;
                                }

                                SetTransitionToStateName(sourceUnitHandle, sourceUnitData, topLevelTransition, ref transitionToStateName);
                                transitionDescription = $"Channeled status effect added: {statusEffectData.DebugName}";

                                break;
                            }
                            case AIStateTransitionTrigger.ChanneledStatusEffectRemoved:
                            {
                                if (!topLevelTransition.TryGetStatusEffect(out StatusEffectData statusEffectData))
                                {
                                    Log.Warning(LogGroups.Gameplay, $"AI State Transition failed to specify status effect while checking ChanneledStatusEffectRemoved trigger. Should be caught by unit tests. UnitHandle {sourceUnitHandle} - UnitData: {sourceUnitData.DebugName} - Current State: {currentState.Name} - Target State: {topLevelTransition.Transition.TransitionToStateName}");
                                    continue;
                                }
                                
                                if (!statusEffectData.IsChanneled)
                                {
                                    Log.Warning(LogGroups.Gameplay, $"AI State Transition specified a status effect for ChanneledStatusEffectRemoved trigger that has IsChanneled = false. Should be caught by unit tests. UnitHandle {sourceUnitHandle} - UnitData: {sourceUnitData.DebugName} - Current State: {currentState.Name} - Target State: {topLevelTransition.Transition.TransitionToStateName}");
                                    continue;
                                }
                                    
                                // For the removed case the effect must be absent from the target
                                // unit; if it is still found, this transition is skipped.
                                if (statusEffectDB.TryFindStatusEffectInstanceHandle(targetUnitHandle, statusEffectData.Guid, out _))
                                {
                                    continue;
                                }

                                SetTransitionToStateName(sourceUnitHandle, sourceUnitData, topLevelTransition, ref transitionToStateName);
                                transitionDescription = $"Channeled status effect removed: {statusEffectData.DebugName}";
                                
                                break;
                            }

                            // Plain add/remove triggers belong to the target pass and are ignored
                            // for the source unit.
                            case AIStateTransitionTrigger.StatusEffectAdded:
                            case AIStateTransitionTrigger.StatusEffectRemoved:
                                continue;

                            default:
                                Log.Error(LogGroups.Gameplay, "Unhandled AIStateTransitionTrigger type in CheckAndTriggerAIStateChanges: " + Enum.GetName(typeof(AIStateTransitionTrigger), trigger));
                                continue;
                        }
                    }

                    if (!string.IsNullOrEmpty(transitionToStateName))
                    {
                        TransitionToNewAIStateImmediately(sourceUnitHandle, sourceUnitData, transitionToStateName,
                            transitionDescription, unitCombatDB, worldStateChanges);
                    }
                }
                else if (!UnitCombatDBHelper.GetUnitIsPlayer(unitCombatDB, sourceUnitHandle))
                {
                    Log.Warning(LogGroups.Gameplay, $"Was unable to find state that matched the current state: \"{currentStateName}\" for the AI unit: {sourceUnitHandle}");
                }
            }
        }
        /// <summary>
        /// Takes the state name of a matched transition. A transition without a state name leaves
        /// transitionToStateName as it was.
        /// </summary>
        private static void SetTransitionToStateName(EntityHandle unitHandle, UnitData unitData, AIStateTopLevelTransition topLevelTransition, ref string transitionToStateName)
        {
            if (topLevelTransition.Transition.TryGetTransitionToStateName(out string stateName))
            {
                transitionToStateName = stateName;
            }
            else
            {
                Log.Warning(LogGroups.Gameplay, $"AI State Transition for trigger {topLevelTransition.Trigger} has no target state. UnitHandle {unitHandle} - UnitData: {unitData.DebugName}");
            }
        }

        private static void TransitionToNewAIStateImmediately(EntityHandle unitHandle, UnitData unitData, string transitionToStateName, string logDescriptionOfContext, UnitCombatDB unitCombatDb, WorldStateChanges worldStateChanges)
        {
            // The old state is read before SetCurrentAIState so the log line shows both the state
            // being left and the one being entered.
            string currentState = unitCombatDb.GetCurrentAIState(unitHandle);
            Log.Info(LogGroups.Gameplay, $"Unit has triggered state transition. Context: {logDescriptionOfContext}. Current State: {currentState} - Target State: {transitionToStateName} - UnitHandle - {unitHandle} - UnitData: {unitData.DebugName}");
            // The new state is stored in UnitCombatDB and also recorded as a
            // WorldStateChangeAiStateChanged, so the change is both applied and reported.
            unitCombatDb.SetCurrentAIState(unitHandle, transitionToStateName);
            // Recorded with skipLogging set to false.
            worldStateChanges.Add(new WorldStateChangeAiStateChanged(unitHandle, transitionToStateName), skipLogging: false);
        }

        /// <summary>
        /// Do-while loop: the phase always advances at least once, even if the machine already sits
        /// on advanceToTurnPhase. Each iteration does the work for the phase just entered. The loop
        /// then continues until advanceToTurnPhase is reached, combat resolves, the phase is
        /// PlayerTurn, INITIAL or FINAL, or the combat zone entity is gone. Afterwards the action
        /// stack is resolved and combat resolution is checked once more.
        /// </summary>
        public static void AdvanceTurnPhaseLoop(WorldEngine worldEngine, WorldState worldState, AssetLibrary assetLibrary,
            WorldStateChanges worldStateChanges, TurnPhaseStateMachine turnPhaseStateMachine, EntityHandle combatZoneEntityHandle, TurnPhase? advanceToTurnPhase = null)
        {
            UnitCombatDB unitCombatDB = worldState.GetUnitCombatDB();
            CombatZoneDB.IReadonly combatZoneDbRo = worldState.GetCombatZoneDBRo();
            bool combatHasCompleted = false;
            // Evaluated after each iteration. It reads combatHasCompleted, which the loop body
            // updates, so a resolution found in an iteration stops the loop right after it.
            bool ShouldContinueTurnPhaseLoop()
            {
                var currentTurnPhase = turnPhaseStateMachine.GetCurrentTurnPhase();
                // Checked before the other stop conditions. For example, asking for EndEnemyTurn
                // stops the loop right after the iteration that entered EndEnemyTurn, although
                // that phase would otherwise keep looping.
                if (advanceToTurnPhase != null && currentTurnPhase == advanceToTurnPhase) return false;

                return !combatHasCompleted && currentTurnPhase != TurnPhase.PlayerTurn &&
                       currentTurnPhase != TurnPhase.INITIAL &&
                       currentTurnPhase != TurnPhase.FINAL &&
                       combatZoneDbRo.GetHasEntity(combatZoneEntityHandle);
            }

            WorldBoardDB.IReadonly worldBoardDbRo = worldState.GetWorldBoardDBRo();
            do
            {
                // After this call the state machine holds the new phase, so the phase and turn
                // read below describe the phase just entered.
                AdvanceTurnPhase(worldEngine, worldState, assetLibrary, worldStateChanges, combatZoneEntityHandle);

                TurnPhase currentTurnPhase = turnPhaseStateMachine.GetCurrentTurnPhase();
                int currentTurn = turnPhaseStateMachine.GetCurrentTurn();
                switch (currentTurnPhase)
                {
                    // Totem auras are applied at the end of either side's turn, before any unit
                    // procs for that phase.
                    case TurnPhase.EndEnemyTurn:
                    case TurnPhase.EndPlayerTurn:
                        TotemHelper.ApplyTotemAurasInCombatZone(combatZoneEntityHandle, worldEngine, worldState,
                            assetLibrary, worldStateChanges);
                        break;
                    // Orbs spawn when the player turn starts, before the OnTurnStart procs below
                    // run.
                    case TurnPhase.StartPlayerTurn:
                        SpawnOrbsOnPlayerTurnStart(combatZoneEntityHandle, worldEngine, worldState, assetLibrary,
                            worldStateChanges);
                        break;
                }

                // The zone's units are handed to a pooled list that the using block releases. The
                // loop walks that list, not the live DB collection that procs may change.
                using (GenericPools.GetList(out List<EntityHandle> unitsEntityHandles,
                           unitCombatDB.GetUnitsInCombatZone(combatZoneEntityHandle)))
                {
                    foreach (EntityHandle unitEntityHandle in unitsEntityHandles)
                    {
                        // Earlier procs in this same iteration can kill or remove units, so each
                        // unit is checked again before it is used.
                        if (!unitCombatDB.GetHasEntity(unitEntityHandle) || unitCombatDB.GetIsDead(unitEntityHandle))
                        {
                            continue;
                        }

                        Team unitTeam = unitCombatDB.GetTeam(unitEntityHandle);

                        // OnFirstTurnInCombat fires only on the first StartPlayerTurn, when turn is 0.
                        // It tests with HasFlag, so any unit whose team includes Friendly
                        // qualifies. The turn-start and turn-end procs below require the team to
                        // be exactly Friendly.
                        if (currentTurnPhase == TurnPhase.StartPlayerTurn && unitTeam.HasFlag(Team.Friendly) &&
                            currentTurn == 0)
                        {
                            ProcAllStatusEffects(unitEntityHandle, unitEntityHandle, ProcType.OnFirstTurnInCombat, 0, matchingTags: null,
                                true, worldEngine, worldState, assetLibrary, worldStateChanges);
                        }

                        // NONE means this unit gets no turn proc in this phase, which is the case
                        // for every phase other than StartPlayerTurn and EndPlayerTurn, and for
                        // non-Friendly teams.
                        ProcType procType = ProcType.NONE;
                        switch (currentTurnPhase)
                        {
                            case TurnPhase.StartPlayerTurn:
                                if (unitTeam == Team.Friendly)
                                {
                                    procType = ProcType.OnTurnStart;
                                }

                                break;
                            case TurnPhase.EndPlayerTurn:
                                if (unitTeam == Team.Friendly)
                                {
                                    procType = ProcType.OnTurnEnd;
                                }

                                break;
                        }

                        if (procType != ProcType.NONE)
                        {
                            ProcAllStatusEffects(unitEntityHandle, unitEntityHandle, procType, 0, matchingTags: null, true,
                                worldEngine, worldState, assetLibrary, worldStateChanges);

                            // For Friendly units, the previous-turn skill proc runs right after
                            // OnTurnStart, each on its own ProcAllStatusEffects call.
                            if (unitTeam == Team.Friendly && procType == ProcType.OnTurnStart)
                            {
                                ProcAllStatusEffects(unitEntityHandle, unitEntityHandle,
                                    ProcType.OnLastSkillUsedDuringPreviousTurn, 0, matchingTags: null, true, worldEngine, worldState,
                                    assetLibrary, worldStateChanges);
                            }

                            if (procType == ProcType.OnTurnEnd &&
                                unitCombatDB.GetTeam(unitEntityHandle) == Team.Friendly)
                            {
                                // Movement is measured from the position stored the last time this
                                // loop processed the unit, up to its current board position.
                                FixVec2 unitWorldPosition =
                                    worldBoardDbRo.GetEntityPosition(unitEntityHandle);
                                FixVec2 unitLastWorldPositionInCombat =
                                    unitCombatDB.GetLastWorldPositionInCombat(unitEntityHandle);
                                // The distance is scaled by 10 and floored. A move of 2.37 gives
                                // 23.7, floored to 23. A move of 0.05 gives 0.5, which floors to 0
                                // and fires no proc.
                                int fictionUnitMoved =
                                    ((int)FixMath.Floor((unitWorldPosition - unitLastWorldPositionInCombat)
                                        .GetMagnitude() * 10));

                                if (fictionUnitMoved > 0)
                                {
                                    // The named actionTagIds argument selects the overload that
                                    // takes tag id strings. Here the stack is not resolved, unlike
                                    // the other procs in this loop.
                                    ProcAllStatusEffects(unitEntityHandle, unitEntityHandle,
                                        ProcType.OnPlayerMoved, fictionUnitMoved, actionTagIds: null, false, worldEngine,
                                        worldState, assetLibrary, worldStateChanges);
                                }
                            }
                        }

                        // Done after the OnPlayerMoved check, so that check compares against the
                        // position from the previous processed phase. Storing it first would
                        // always give zero movement.
                        if (unitTeam == Team.Friendly)
                        {
                            worldState.GetUnitCombatDB().SetLastWorldPositionInCombat(unitEntityHandle,
                                worldBoardDbRo.GetEntityPosition(unitEntityHandle));
                        }

                        // Turn counters count turns per side: enemies at EndEnemyTurn, Friendly
                        // units at EndPlayerTurn. The team is read again from the DB for each
                        // check.
                        if (currentTurnPhase == TurnPhase.EndEnemyTurn)
                        {
                            if (unitCombatDB.GetTeam(unitEntityHandle) == Team.Enemy)
                            {
                                int numTurnsTakenThisCombat =
                                    unitCombatDB.GetNumTurnsTakenThisCombat(unitEntityHandle);
                                unitCombatDB.SetNumTurnsTakenThisCombat(unitEntityHandle, numTurnsTakenThisCombat + 1);
                            }
                        }
                        else if (currentTurnPhase == TurnPhase.EndPlayerTurn)
                        {
                            if (unitCombatDB.GetTeam(unitEntityHandle) == Team.Friendly)
                            {
                                int numTurnsTakenThisCombat =
                                    unitCombatDB.GetNumTurnsTakenThisCombat(unitEntityHandle);
                                unitCombatDB.SetNumTurnsTakenThisCombat(unitEntityHandle, numTurnsTakenThisCombat + 1);
                            }
                        }
                    }

                    // The crit roll runs once per combat, at the first player turn start, after
                    // all units' procs for that phase.
                    if (currentTurnPhase == TurnPhase.StartPlayerTurn && currentTurn == 0)
                    {
                        CheckAndRollCritForAllPlayerAbilities(worldEngine, worldState, assetLibrary, worldStateChanges);
                    }

                    // Reset Artillery Movement every Player Turn
                    if (currentTurnPhase == TurnPhase.PlayerTurn)
                    {
                        // Runs when the loop enters PlayerTurn, which also ends the loop. For each
                        // Friendly unit, the value read from one stat is written absolutely into
                        // the other stat.
                        foreach (var playerHandle in unitCombatDB.GetUnitsOnTeam(Team.Friendly))
                        {
                            int artilleryMovement = unitCombatDB.GetFunctionalStat(playerHandle, "h9srdbWs");
                            StatHelper.ModifyStatAbsolute(playerHandle, "kvrYgaKv", artilleryMovement, GameplayChangeContext.Movement, worldEngine, worldState, assetLibrary, worldStateChanges);
                        }
                    }
                    
                    //Some effects that resolve at end of player turn can kill an enemy and result in the combat zone handle becoming invalid, we must check for resolution after advancing the phase
                    combatHasCompleted = WorldEngineHelper.CheckForCombatResolution(worldEngine, worldState, assetLibrary, worldStateChanges, false, false);

                    //Allow units to act now that combat is resolved
                    if (currentTurnPhase == TurnPhase.EndPlayerTurn)
                    {
                        ExecuteTurnPhaseEndPlayerTurnFinished(worldState, combatZoneEntityHandle, worldStateChanges);
                    }
                }
            } while (ShouldContinueTurnPhaseLoop());

            //immedeiately clear all turn phases actions associated with executing enemy turn, as resolution or loss may have resulted last iteration of turn phase loop
            worldEngine.ResolveActionStack(ActionStackResolutionTrigger.AdvanceTurnPhase, worldState, worldStateChanges);
            // A second resolution check runs after the stack resolves, this time with the first
            // flag true, unlike the check inside the loop.
            WorldEngineHelper.CheckForCombatResolution(worldEngine, worldState, assetLibrary, worldStateChanges, true, false);
        }

        /// <summary>
        /// One orb is spawned per unit that GetUnitsOnTeam returns for Friendly; the call takes no
        /// combat zone filter.
        /// </summary>
        private static void SpawnOrbsOnPlayerTurnStart(EntityHandle combatZoneEntityHandle, WorldEngine worldEngine, WorldState worldState, AssetLibrary assetLibrary, WorldStateChanges worldStateChanges)
        {
            UnitCombatDB unitCombatDB = worldState.GetUnitCombatDB();
            string orbPickupDataGuid = assetLibrary.GetOrLoadGlobalGameData().SpawnOrbPickupDataGuid;

            foreach (EntityHandle unitEntityHandle in unitCombatDB.GetUnitsOnTeam(Team.Friendly))
            {
                SpawnManaOrbForPlayer(unitEntityHandle, combatZoneEntityHandle, orbPickupDataGuid, worldEngine, worldState, assetLibrary, worldStateChanges);
            }
        }

        private static void SpawnManaOrbForPlayer(EntityHandle playerEntityHandle, EntityHandle combatZoneEntityHandle, string pickupDataGuid, WorldEngine worldEngine,
            WorldState worldState, AssetLibrary assetLibrary, WorldStateChanges worldStateChanges)
        {
            // Tutorial rules can block all pickup spawning, and then nothing is spawned and no RNG
            // is used.
            if (TutorialHelper.IsPickupSpawningBlockedForTutorial(worldState.GetWorldGenerationDBRo(),
                    worldState.GetCombatZoneDBRo(),
                    assetLibrary))
            {
                return;
            }

            WorldBoardDB worldBoardDB = worldState.GetWorldBoardDB();
            Navigation.WorldStateNavigation.IReadonly navigationDbRo = worldEngine.GetNavigationRo();

            GlobalGameData globalGameData = assetLibrary.GetOrLoadGlobalGameData();
            FixVec2 pickupSpawnRange = globalGameData.PickupSpawnRange;

            // If both searches below fail, the orb spawns at the combat zone's own position, the
            // same point as combatCentreWorldPosition.
            FixVec2 fallbackOrbWorldPosition = worldBoardDB.GetEntityPosition(combatZoneEntityHandle);
            FixVec2 combatCentreWorldPosition = worldBoardDB.GetEntityPosition(combatZoneEntityHandle);
            FixVec2 playerWorldPosition = worldBoardDB.GetEntityPosition(playerEntityHandle);

            // Computed before the validity checks below, so the world RNG is advanced even when
            // the method then returns without spawning.
            FixVec2 optimalOrbPickupSpawnPosition =
                CombatEngineHelper.GetRandomPointBetweenTwoPositions(combatCentreWorldPosition,
                globalGameData.PickupSearchRangeCombatCenter, playerWorldPosition, globalGameData.PickupSearchRangePlayer, worldState, assetLibrary);

            // PickupSpawnRange is read as min (X) and max (Y). The spawn is abandoned if the orb
            // guid is empty, min exceeds max, or either bound is negative. For example, (1, 4)
            // passes and (4, 1) returns.
            if ((string.IsNullOrEmpty(globalGameData.SpawnOrbPickupDataGuid))
                  || (pickupSpawnRange.Y < pickupSpawnRange.X)
                  || (pickupSpawnRange.X < Fix.Zero)
                  || (pickupSpawnRange.Y < Fix.Zero))
            {
                return;
            }

            Fix minSpawnDistance = Fix.Zero;

            // The player's personal seed is incremented on each spawn, so successive turns give
            // different placements. The same RNG instance carries on into the second search.
            RNG orbSpawnRng
                = new RNG(worldState.GetUnitCombatDB().IncrementPersonalRngSeed(playerEntityHandle));

            //First try to find a spawn spot with all requirements, including the minimum spawn distance from other entities
            if (PickupHelper.TryFindPickupSpawnPoint(pickupSpawnRange.X, pickupSpawnRange.Y,
                    optimalOrbPickupSpawnPosition, minSpawnDistance, combatZoneEntityHandle, 
                    orbSpawnRng, ignoreOccupiedSpaces: false, worldEngine, worldState,
                    out FixVec2 spawnLocation))
            {
                fallbackOrbWorldPosition = spawnLocation;
            }
            else if (PickupHelper.TryFindPickupSpawnPoint(pickupSpawnRange.X, pickupSpawnRange.Y,
                         optimalOrbPickupSpawnPosition, minSpawnDistance, combatZoneEntityHandle,
                         orbSpawnRng, ignoreOccupiedSpaces: true, worldEngine, worldState,
                         out spawnLocation))
            {
                fallbackOrbWorldPosition = spawnLocation;
            }

            // The chosen point is passed as both positions, with a zero value for the remaining
            // Fix argument.
            PickupHelper.SpawnPickup(playerEntityHandle, fallbackOrbWorldPosition, fallbackOrbWorldPosition, Fix.Zero,
                pickupDataGuid, worldState, assetLibrary, worldStateChanges);
        }

        /// <summary>
        /// Ranges are (min X, max Y) distances. If A and B are further apart than rangeA.Y +
        /// rangeB.Y, no point can lie in both ranges, so a sample around the midpoint is returned.
        /// Otherwise up to 20 samples around A are tried, and the first whose distance to B is in
        /// [rangeB.X, rangeB.Y) is returned, falling back to the midpoint. Example: A (0,0), B
        /// (10,0), rangeA.Y 3, rangeB.Y 4 gives 10 &gt; 7, so the sample is taken around (5,0).
        /// </summary>
        public static FixVec2 GetRandomPointBetweenTwoPositions(FixVec2 positionA, FixVec2 rangeA, FixVec2 positionB, FixVec2 rangeB, WorldState worldState, AssetLibrary assetLibrary)
        {
            GlobalGameData globalGameData = assetLibrary.GetOrLoadGlobalGameData();

            var  distanceA = (positionA - positionB);
            var distanceBetweenAandB = distanceA.GetMagnitude();
            
            // A per-axis average in fixed point, used both as the centre of the far-apart sample
            // and as the final fallback.
            FixVec2 optimalMidPoint = new FixVec2((positionA.X + positionB.X) / 2, (positionA.Y + positionB.Y) / 2);
            int numberOfIterations = 20;

            // The starting angle is a whole number from Next(0, 360), and later samples step from
            // it.
            Fix randomAngle = (Fix)worldState.GetRNG().Next(0, 360);
            if (distanceBetweenAandB > (rangeA.Y + rangeB.Y))
            {
                return GetRandomPointWithinRangeA(ref randomAngle, optimalMidPoint);
            }
            else
            {
                for (int i = 0; i < numberOfIterations; i++)
                {
                    FixVec2 randomPointWithinRangeA = GetRandomPointWithinRangeA(ref randomAngle, positionA);
                    Fix distance = (positionB - randomPointWithinRangeA).GetMagnitude();

                    // The lower bound is inclusive and the upper bound exclusive, so a sample
                    // exactly rangeB.Y from B is rejected.
                    if (distance >= rangeB.X && distance < rangeB.Y)
                    {
                            return randomPointWithinRangeA;
                    }
                }
                return optimalMidPoint;
            }

            FixVec2 GetRandomPointWithinRangeA(ref Fix angle, FixVec2 centerPosition)
            {
                // Steps the angle by 72 degrees, wrapping at 360, so samples cycle through five
                // directions. Starting at 10 gives 82, 154, 226, 298 and then 10 again, with each
                // loop differing only by the random radius.
                angle = (angle + (360 / (Fix)5)) % 360;
                
                // The distance multiplier comes from NextDouble. It is passed with a Fix.Zero
                // minimum and rangeA.Y as the maximum, so rangeA.X plays no part in the sampling.
                Fix distanceMultiplier = (Fix)worldState.GetRNG().NextDouble();
                FixVec2 spawnLocation = ClientRealityHelper.World_OLD_SpawnPoint(centerPosition, Fix.Zero, rangeA.Y, angle, distanceMultiplier, inNav: false);

                return spawnLocation;
            }
        }


        /// <summary>
        /// Adds the ability's countdown status effect to its owner. Unless the effect opts out, the
        /// count is scaled by a multiplier from run difficulty, the challenge run and the number of
        /// friendly players in the owner's combat zone. Scaling floors the result: 3 at 1.5 gives
        /// 4.5, floored to 4.
        /// </summary>
        private static void SetAbilityCountdownStatusEffect(AIAbilityData aiAbilityData, EntityHandle abilityOwnerEntHandle, WorldEngine worldEngine, WorldState worldState, AssetLibrary assetLibrary, WorldStateChanges worldStateChanges)
        {
            // Exits when no countdown effect is set or HasCountdownStatusEffect is false.
            if (aiAbilityData.CountdownStatusEffect == null || !aiAbilityData.HasCountdownStatusEffect)
                return;
            
            UnitCombatDB.IReadonly unitCombatDBRo = worldState.GetUnitCombatDBRo();

            GlobalGameData globalGameData = assetLibrary.GetOrLoadGlobalGameData();
            WorldGenerationDB.IReadonly worldGenerationDbRo = worldState.GetWorldGenerationDBRo();

            int statusEffectCount = aiAbilityData.CountdownStatusEffect.EffectCountdownCount;

            // OPPORTUNITY COUNTDOWN ABILITY CARDS SHOULD NOT SCALE ON MORE PLAYERS
            if (statusEffectCount > 0)
            {
                if (!aiAbilityData.CountdownStatusEffect.EffectCountdownIgnoresBalanceScaling)
                {
                    int numPlayersInCombatZone = unitCombatDBRo.GetNumFriendlyPlayersInCombatZone(
                        unitCombatDBRo.GetCombatZoneEntityHandle(abilityOwnerEntHandle));

                    Fix opportunityOnAbilityUseMultiplier = DifficultyHelper.GetOpportunityOnAbilityUseMultiplier(assetLibrary, worldGenerationDbRo.GetRunDifficultyLevel(), worldGenerationDbRo.GetChallengeRunDataGuid(), numPlayersInCombatZone);
                    // The scaled count goes through fixed-point multiplication, then is floored
                    // and cast back to int.
                    statusEffectCount = (int) FixMath.Floor(statusEffectCount * opportunityOnAbilityUseMultiplier);
                }

                StatusEffectHelper.AddStatusEffect(abilityOwnerEntHandle, abilityOwnerEntHandle, statusEffectCount,
                    aiAbilityData.CountdownStatusEffect.Guid, null, worldEngine, worldState, assetLibrary, worldStateChanges);
            }
        }


        /// <summary>
        /// Only enemy-team units in the given zone have their countdown effects cleared; Friendly
        /// units are left untouched.
        /// </summary>
        private static void ClearCountdownStatusEffects(EntityHandle combatZoneEntityHandle, WorldEngine worldEngine, WorldState worldState, AssetLibrary assetLibrary, WorldStateChanges worldStateChanges)
        {
            UnitCombatDB.IReadonly unitCombatDb = worldState.GetUnitCombatDBRo();

            var unitsInZone = unitCombatDb.GetUnitsInCombatZone(combatZoneEntityHandle, Team.Enemy); 
            foreach (var entHandle in unitsInZone)
            {
                StatusEffectHelper.ClearCountdownStatusEffects(entHandle, worldEngine, worldState, assetLibrary, worldStateChanges);
            }
        }

        /// <summary>
        /// An entry point taking tag id strings. It asserts valid handles and a real proc type,
        /// then returns early if the unit has no status-effect entry. Otherwise it turns the ids
        /// into ActionTagData and forwards to the data-based overload with no player record
        /// variable.
        /// </summary>
        public static void ProcAllStatusEffects(
            EntityHandle attachedUnitHandle,
            EntityHandle contextTargetUnitEntityHandle,
            ProcType procType,
            int procContextInteger,
            IReadOnlyList<string> actionTagIds,
            bool resolveStack,
            WorldEngine worldEngine,
            WorldState worldState,
            AssetLibrary assetLibrary,
            WorldStateChanges worldStateChanges,
            bool allowPlayerProcOnNearDeadUnits = false)

        {
            Log.Assert(LogGroups.Gameplay, attachedUnitHandle.IsValid, "Expected attachedUnitHandle to be valid");
            Log.Assert(LogGroups.Gameplay, contextTargetUnitEntityHandle.IsValid, "Expected contextTargetUnitEntityHandle to be valid");
            Log.Assert(LogGroups.Gameplay, procType != ProcType.NONE, "Expected procType to be valid");

            StatusEffectDB.IReadonly statusEffectDbRo = worldState.GetStatusEffectDBRo();
            if (!statusEffectDbRo.GetHasEntity(attachedUnitHandle))
                return;

            // Always a non-null list, so callers passing null ids forward an empty tag list
            // instead of null.
            List<ActionTagData> matchingTags = new List<ActionTagData>();
            if (actionTagIds != null)
            {
                foreach (string actionTagId in actionTagIds)
                {
                    // Ids that the asset library cannot resolve are dropped without a log, so the
                    // forwarded list may be shorter than actionTagIds.
                    if (assetLibrary.TryGetData(actionTagId, out ActionTagData actionTagData))
                    {
                        matchingTags.Add(actionTagData);
                    }
                }
            }

            ProcAllStatusEffects(attachedUnitHandle, contextTargetUnitEntityHandle, procType, procContextInteger, matchingTags, resolveStack, worldEngine, worldState, assetLibrary, worldStateChanges, null, allowPlayerProcOnNearDeadUnits);
        }

        /// <summary>
        /// This overload has no existence check of its own. It fills the two position vectors with
        /// FixVec2.Zero and passes null for four further arguments before calling the full
        /// overload.
        /// </summary>
        public static void ProcAllStatusEffects(
            EntityHandle attachedUnitHandle,
            EntityHandle procContextEntHandle,
            ProcType procType,
            int procContextInteger,
            IReadOnlyList<ActionTagData> matchingTags,
            bool resolveStack,
            WorldEngine worldEngine,
            WorldState worldState,
            AssetLibrary assetLibrary,
            WorldStateChanges worldStateChanges,
            PlayerRecordVariableData playerRecordVariableData = null,
            bool allowPlayerProcOnNearDeadUnits = false)
        {
            ProcAllStatusEffects(attachedUnitHandle, procContextEntHandle, procType, procContextInteger,
                matchingTags, FixVec2.Zero, FixVec2.Zero, null, null, null, null, resolveStack, worldEngine, worldState, assetLibrary,
                worldStateChanges, playerRecordVariableData, allowPlayerProcOnNearDeadUnits);
        }
    }
}
