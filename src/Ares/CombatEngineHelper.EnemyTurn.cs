using FixedPointy;

using JetBrains.Annotations;

using LansaLix.Ares.SharedSOs;

using System;
using System.Collections.Generic;

namespace LansaLix.Ares
{
    public static partial class CombatEngineHelper
    {
        /// <summary>
        /// Runs once per enemy team turn, before ExecuteTurnPhaseEnemyTurn. Corruption must rise
        /// before blight is applied and before anything reads corruption this turn.
        /// </summary>
        static void ExecuteTurnPhaseStartEnemyTurn(int turnIndex, [NotNull] WorldEngine worldEngine, [NotNull] WorldState worldState, [NotNull] SharedDataLoader.AssetLibrary assetLibrary, [NotNull] WorldStateChanges worldStateChanges, EntityHandle combatZoneEntityHandle)
        {
            UnitCombatDB unitCombatDb = worldState.GetUnitCombatDB();
            UnitResourceDB unitResourceDb = worldState.GetUnitResourceDB();
            StatusEffectDB statusEffectDb = worldState.GetStatusEffectDB();
            PickupDB pickupDb = worldState.GetPickupDB();
            ScriptableObjectDB.IReadonly scriptableObjectDbRo = worldState.GetScriptableObjectDBRo();
            CombatZoneDB.IReadonly combatZoneDaRo = worldState.GetCombatZoneDBRo();

            // Record the beginning of the turn phase
            worldStateChanges.Add(new WorldStateChangeEnemyTeamTurnSubphaseBegin(combatZoneEntityHandle));

            // "on turn" clear: countdown status effects with CountDownAtTurnStart == true and TargetsPlayer == false and CountDownActive == true
            ClearCountdownStatusEffects(combatZoneEntityHandle, worldEngine, worldState, assetLibrary, worldStateChanges);

            // Increment corruption (this must come before anything that references corruption at the start of the enemy team turn)
            if (turnIndex > 0)
            {
                // Corruption is incremented at the start of each new player Combat Turn, except the first
                BlightHelper.IncrementCorruption(1, unitCombatDb, worldStateChanges);
            }

            // Try apply blight to units if any is spawned on this turn
            BlightHelper.ApplyBlightIfNecessary(combatZoneEntityHandle, turnIndex, worldEngine, worldState, assetLibrary, worldStateChanges);

            // Only units whose UnitData resolves get their cooldowns ticked. Units without data
            // keep their cooldowns unchanged.
            foreach (EntityHandle unitEntHandle in unitCombatDb.GetUnitsInCombatZone(combatZoneEntityHandle, Team.Enemy))
            {
                // Decrement cooldowns
                if (TryGetUnitData(unitEntHandle, scriptableObjectDbRo, assetLibrary, out UnitData unitData))
                {
                    AIActionCooldownDB cooldownDb = worldState.GetAIActionCooldownDB();
                    // The starting index skips the unit's spawn evaluation blocks, which are
                    // counted before any state blocks.
                    int totalEvaluationBlocksIndex = unitData.SpawnEvaluationBlockIndexCount(unitEntHandle, worldState);
                    IReadOnlyList<AIState> aiStatesRo = unitData.GetCurrentAIStatesRo(unitEntHandle, worldState, statusEffectDb, out int triggeredEvaluationBlockIndexOffset);

                    foreach (AIState aiState in aiStatesRo)
                    {
                        var evalBlocks         = aiState.EvaluationBlocks;
                        var evalBlockList      = evalBlocks;
                        var numEvalBlocks      = evalBlockList.Count;

                        for (int evaluationBlockIndex = 0; evaluationBlockIndex < numEvalBlocks; evaluationBlockIndex++)
                        {
                            // Cooldowns are keyed by a flat block index across spawn blocks, the
                            // triggered offset and every state's blocks in order. With 2 spawn
                            // blocks, an offset of 3 and the second block of the first state, the
                            // key is 2 + 3 + 1 = 6. It has to match the index
                            // TryGetAIUnitCurrentState and ExecuteEvaluationBlocks use.
                            var totalEvalBlockSize = totalEvaluationBlocksIndex + triggeredEvaluationBlockIndexOffset;
                            AIEvaluationBlock evaluationBlock = evalBlockList[evaluationBlockIndex];
                            var abilityIndex = 0;
                            var numActionData = evaluationBlock.GetActions().Count;

                            for (; abilityIndex < numActionData; abilityIndex++)
                            {
                                if (cooldownDb.TryGetCooldown(unitEntHandle, totalEvalBlockSize, abilityIndex, out int cooldown))
                                {
                                    // Cooldowns stop at zero and never go negative. Abilities with
                                    // no stored entry stay absent rather than being created here.
                                    if (cooldown > 0)
                                    {
                                        cooldown--;
                                        cooldownDb.SetCooldown(unitEntHandle, totalEvalBlockSize, abilityIndex, cooldown);
                                    }
                                }
                            }
                            // Advances once per block in every state, not only the current one, so
                            // later states keep the same keys they have when executed.
                            totalEvaluationBlocksIndex++;
                        }
                    }
                }
            }

            // Clears previously stored procs this turn (allows enemies to have unlimited procs per turn)
            foreach (EntityHandle unitEntHandle in unitCombatDb.GetUnitsInCombatZone(combatZoneEntityHandle, Team.Enemy))
            {
                // Clearing every turn resets the per-turn proc limit, so enemies are never capped
                // across turns.
                statusEffectDb.ClearProcEffectCountsForTurn(unitEntHandle);
            }

            // Refresh HP/Energy Shield and Mana
            RefreshResourcesOnTurnStart(combatZoneEntityHandle, Team.Enemy, unitCombatDb, unitResourceDb, combatZoneDaRo, worldStateChanges);

            // Update pickups
            CountdownTurnsAndUnspawnExpiredPickups(combatZoneEntityHandle, pickupDb, worldEngine, worldStateChanges);
        }

        /// <summary>
        /// Team-wide wrapper. Each unit in the zone on the given team gets the per-unit refresh
        /// below.
        /// </summary>
        static void RefreshResourcesOnTurnStart(
            EntityHandle combatZoneHandle,
            Team team,
            UnitCombatDB unitCombatDb,
            UnitResourceDB unitResourceDb,
            CombatZoneDB.IReadonly combatZoneDbRo,
            [NotNull] WorldStateChanges worldStateChanges)
        {
            foreach (EntityHandle unitEntHandle in unitCombatDb.GetUnitsInCombatZone(combatZoneHandle, team))
            {
                RefreshResourcesOnTurnStart(unitEntHandle, unitCombatDb, unitResourceDb, combatZoneDbRo, worldStateChanges);
            }
        }

        /// <summary>
        /// Only acts while the combat zone's current turn phase counts as active combat. Outside
        /// combat the player keeps any free movement.
        /// </summary>
        public static void RecenterCombatPlayer(WorldState worldState, EntityHandle entityHandle, WorldStateChanges worldStateChanges)
        {
            WorldBoardDB worldBoardDb = worldState.GetWorldBoardDB();
            UnitCombatDB unitCombatDb = worldState.GetUnitCombatDB();
            UnitResourceDB unitResourceDb = worldState.GetUnitResourceDB();
            CombatZoneDB combatZoneDb = worldState.GetCombatZoneDB();

            EntityHandle combatZoneEntHandle = unitCombatDb.GetCombatZoneEntityHandle(entityHandle);
            if ((combatZoneDb.TryGetCombatStateRo(combatZoneEntHandle, out CombatState.IReadonly combatStateRo) && TurnPhaseExtensions.IsCombatActive(combatStateRo.GetTurnPhaseStateMachineRo().GetCurrentTurnPhase())))
            {
                FixVec2 lastPositionInCombat = unitCombatDb.GetLastWorldPositionInCombat(entityHandle);
                FixVec2 currentPosition = worldBoardDb.GetEntityPosition(entityHandle);
                // Nothing is recorded when the player is already at its last combat position, so
                // repeated calls add no changes.
                if (lastPositionInCombat != currentPosition)
                {
                    // The goal and the moving flag are cleared together with the position.
                    // Otherwise the unit would keep walking toward its old goal after the snap.
                    worldBoardDb.SetEntityGoalPosition(entityHandle, false, default);
                    worldBoardDb.SetEntityPosition(entityHandle, lastPositionInCombat);
                    worldBoardDb.SetEntityIsMoving(entityHandle, false);
                    worldStateChanges.Add(new WorldStateChangeCombatPlayerRecentered(entityHandle, lastPositionInCombat));
                }
            }
        }

        /// <summary>
        /// Re-publishes the unit's functional HP and max HP with energy shield reported as 0, then
        /// fills mana. The change is tagged StartOfCombatTurn so listeners can tell it apart from
        /// damage or healing.
        /// </summary>
        public static void RefreshResourcesOnTurnStart(
            EntityHandle unitEntHandle,
            UnitCombatDB unitCombatDb,
            UnitResourceDB unitResourceDb,
            CombatZoneDB.IReadonly combatZoneDbRo,
            [NotNull] WorldStateChanges worldStateChanges)
        {
            var team               = unitCombatDb.GetTeam(unitEntHandle);
            var isInActiveCombat   = CombatZoneDBHelper.IsInActiveCombat(unitEntHandle, unitCombatDb, combatZoneDbRo);
            var functionalHp       = unitCombatDb.GetFunctionalStat(unitEntHandle, "nJj1wHLS");
            var maxHp              = UnitCombatDBHelper.GetUnitMaxHealth(unitEntHandle, unitCombatDb);
            // This stat is zeroed before the change record is built, which is why the record
            // always carries energyShield = 0.
            unitCombatDb.SetStat(unitEntHandle, "A3xbQ1as", 0);

            worldStateChanges.Add(new WorldStateChangeModifyHpEnergyShieldStat(unitEntHandle, team, isInActiveCombat, new HpEnergyShield { hp = functionalHp, maxHp = maxHp, energyShield = 0 }, GameplayChangeContext.StartOfCombatTurn));

            WorldEngineHelper.SetManaToMax(
                unitEntHandle,
                GameplayChangeContext.StartOfCombatTurn,
                unitCombatDb,
                unitResourceDb,
                worldStateChanges
            );
        }

        /// <summary>
        /// Runs three passes over the enemies. The first resolves turn-start procs and stored
        /// intents. The second runs boss phase transitions and evaluation blocks. The third runs
        /// blocks for units that appeared during the second pass. The phase ends early when combat
        /// resolves.
        /// </summary>
        static void ExecuteTurnPhaseEnemyTurn(int turnIndex, [NotNull] WorldEngine worldEngine, [NotNull] WorldState worldState, [NotNull] SharedDataLoader.AssetLibrary assetLibrary, [NotNull] WorldStateChanges worldStateChanges, EntityHandle combatZoneEntityHandle, GlobalGameData globalGameData)
        {
            WorldBoardDB worldBoardDb = worldState.GetWorldBoardDB();
            UnitCombatDB unitCombatDb = worldState.GetUnitCombatDB();
            StatusEffectDB.IReadonly statusEffectDbRo = worldState.GetStatusEffectDBRo();
            AIActionIntentDB aiActionIntentDb = worldState.GetAIActionIntentDB();
            TotemDB.IReadonly totemDb = worldState.GetTotemDBRo();
            CombatZoneDB.IReadonly combatZoneDbRo = worldState.GetCombatZoneDBRo();
            ScriptableObjectDB.IReadonly scriptableObjectDB = worldState.GetScriptableObjectDBRo();
            var navigation = worldEngine.GetNavigationRo();
            EntityDB.IReadonly entityDbRo = worldState.GetEntityDBRo();

            using UsingGenericPoolObject<List<FixVec2>> pooledNextSimulatePath = GenericPools.GetList(out List<FixVec2> nextSimulatePath);
            using UsingGenericPoolObject<List<UnitOccupiedSpace>> pooledUnitOccupiedSpaces = GenericPools.GetList<UnitOccupiedSpace>(out var existingUnitOccupiedSpaces);
            using UsingGenericPoolObject<List<UnitOccupiedSpace>> pooledThreatOccupiedSpaces = GenericPools.GetList<UnitOccupiedSpace>(out var existingThreatOccupiedSpaces);
            using UsingGenericPoolObject<List<UnitOccupiedSpace>> pooledCompletedMovementOccupiedSpaces = GenericPools.GetList<UnitOccupiedSpace>(out var completedMovementOccupiedSpaces);

            FixVec2 combatPlayerPosition = worldBoardDb.GetEntityPosition(combatZoneEntityHandle);
            FixVec2 roomCenter = combatPlayerPosition;
            Fix combatZoneRadius = combatZoneDbRo.GetFenceRadius(combatZoneEntityHandle);
            GetOccupiedSpaces(combatZoneEntityHandle, existingUnitOccupiedSpaces, worldState, assetLibrary);

            // Computed once for the whole turn. Blight that changes during this phase is not
            // reflected in movement scoring here.
            Fix minimumTargetingRadiusFromBlight = BlightHelper.GetInverseCombatZoneBlightRadius(unitCombatDb.GetUnits(), worldState, assetLibrary);

            // Perform AI actions for all units on this team
            using var pooledAlphaSortedUnitEntHandles = GenericPools.GetList(out List<EntityHandle> alphaSortedUnitEntHandles, unitCombatDb.GetUnitsInCombatZone(combatZoneEntityHandle, Team.Enemy, false, true));
            using UsingGenericPoolObject<HashSet<EntityHandle>> pooledBossPhaseUnitEnts = GenericPools.GetHashSet<EntityHandle>(out var bossPhaseUnitEnts);
            // Sorting by EntityHandle gives a fixed unit order, so the same world state always
            // produces the same sequence of changes.
            alphaSortedUnitEntHandles.Sort();
            foreach (EntityHandle unitEntHandle in alphaSortedUnitEntHandles)
            {
                // Units already gone or dead are skipped before any subphase begin is recorded for
                // them.
                if ((!unitCombatDb.GetHasEntity(unitEntHandle) || unitCombatDb.GetIsDead(unitEntHandle)) || !entityDbRo.GetHasEntity(unitEntHandle))
                    continue;

                // Track which ents are in active boss phase changes so we can run their second blocks last
                if (unitCombatDb.GetIsInBossPhaseTransition(unitEntHandle))
                {
                    // Only recorded here. The transition itself runs in the second pass, after the
                    // action stack has been resolved.
                    bossPhaseUnitEnts.Add(unitEntHandle);
                }

                bool foundUnitData = TryGetUnitData(unitEntHandle, scriptableObjectDB, assetLibrary, out UnitData unitData);
                if (!foundUnitData)
                {
                    RecordUnitSubphaseEnd(unitEntHandle);
                    continue;
                }

                // Collect spaces occupied by other units to prevent AI from moving onto spaces that won't be free by the time this unit moves
                existingUnitOccupiedSpaces.Clear();
                // Rebuilt for every unit because earlier units may have moved, died or spawned
                // others.
                GetOccupiedSpaces(combatZoneEntityHandle, existingUnitOccupiedSpaces, worldState, assetLibrary);

                // Record turn phase beginning
                bool skipsPauseOnAction = unitCombatDb.GetSkipsPauseOnAction(unitEntHandle);
                worldStateChanges.Add(new WorldStateChangeEnemyUnitTurnSubphaseBegin(combatZoneEntityHandle, unitEntHandle, skipsPauseOnAction));

                // Ensure unit is still alive and valid
                if (!unitCombatDb.GetHasEntity(unitEntHandle) || unitCombatDb.GetIsDead(unitEntHandle))
                {
                    RecordUnitSubphaseEnd(unitEntHandle);
                    continue;
                }

#region AT TURN START
                // At_Turn_Start procs
                if (turnIndex == 0)
                {
                    // On the first turn, the first-turn procs fire before the regular OnTurnStart
                    // procs, so both kinds fire on turn 0.
                    ProcAllStatusEffects(unitEntHandle, unitEntHandle, ProcType.OnFirstTurnInCombat, 0, null, true, worldEngine, worldState, assetLibrary, worldStateChanges, null, false);
                }
                ProcAllStatusEffects(unitEntHandle, unitEntHandle, ProcType.OnTurnStart, 0, null, true, worldEngine, worldState, assetLibrary, worldStateChanges, null, false);

                // Failsafe, units shouldnt start their turn as dead, but if they did they would not be removed before killing themselves this turn
                bool isDead = unitCombatDb.GetIsDead(unitEntHandle);

                // Clear stun at the start of your *own* turn
                DamageHelper.ClearStun(unitEntHandle, GameplayChangeContext.StartOfCombatTurn, worldEngine, worldState, worldStateChanges, assetLibrary);
#endregion
#region ON NEXT TURN INTENTS

                // ON NEXT TURN INTENTS
                // See above where dead units are checked.
                if (!isDead && aiActionIntentDb.TryGetIntent(unitEntHandle, out AIActionTimingType timingType, out _, out AIActionIntentType _, out string abilityCastIntentGuid, out FixVec2 intentTargetPosition, out bool playAnimationIfNoTargetsHit, out string transitionToStateName, out int forcedTargetEntity, out bool effectIsSourcedFromOwner))
                {
                    // Intents are removed before they run, so an intent is consumed even if its
                    // ability GUID fails to load. Intents whose timing is not OnNextTurn are
                    // removed without executing.
                    AIActionIntentDBHelper.RemoveAIUnitRegularIntents(aiActionIntentDb, unitEntHandle, worldStateChanges);
                    if (timingType == AIActionTimingType.OnNextTurn)
                    {
                        if (assetLibrary.TryGetData(abilityCastIntentGuid, out AbilityData intentAbilityData))
                        {
                            // For ON_NEXT_TURN abilities and direct attacks computed using AIActionIntentDBHelper.ComputeBeastGorgCooldemonUnitRegularIntent, their target position
                            // is computed using AIActionIntentDBHelper.ComputeNextTurnTargetPosition, which fails to see if the target limit is met and compute the proper target position using
                            // TargetSelector.FindTargetLimitTargetPosition. We need to check for this here in case the target limit is 0.      When we preview which tiles will be hit, we
                            // compute the target position using TargetSelector.FindTargetLimitTargetPosition during the previewing phase, so we need to do the computation agin here so that they
                            // match.  Otherwise if the ability is a straight line limited on next turn with a limit of 0, the straight line AOE will be computed using the ability's original
                            // target position.
                            // NOTE: This solution is incomplete as it does not cover skipping an ability entirely if no targets are hit due to target limit being 0; it only fixes the
                            // requirement that the previewing and execution must match.
                            if (intentAbilityData.MovesToTarget && intentAbilityData.GetTargetInfo().GetRangeMode() == RangeMode.RuhnstoneStraightLineTargetLimit)
                            {
                                // Recomputes the target the same way the preview did, so
                                // straight-line target-limited abilities hit the tiles that were
                                // previewed.
                                intentTargetPosition = TargetSelector.FindTargetLimitTargetPosition(unitEntHandle, intentAbilityData.GetTargetInfo(), intentTargetPosition, worldState, worldBoardDb, totemDb, out EntityHandle _);
                            }
                            ExecuteOnNextTurnIntent(unitEntHandle, unitData, intentAbilityData, intentTargetPosition, playAnimationIfNoTargetsHit, transitionToStateName, worldEngine, worldState, assetLibrary, worldStateChanges);
                        }

                        // The intent's ability may have killed or removed the caster. The unit's
                        // subphase is closed and the rest of its turn is skipped.
                        if (!unitCombatDb.GetHasEntity(unitEntHandle) || unitCombatDb.GetIsDead(unitEntHandle))
                        {
                            RecordUnitSubphaseEnd(unitEntHandle);
                            continue;
                        }
                    }
                }

                // Recollect spaces occupied by other units in case one was destroyed from an on_turn_start or on_next_turn_intent
                existingUnitOccupiedSpaces.Clear();
                // Refreshed because turn-start procs or next-turn intents may have destroyed or
                // moved units.
                GetOccupiedSpaces(combatZoneEntityHandle, existingUnitOccupiedSpaces, worldState, assetLibrary);
#endregion
#region DIRECT ATTACK INTENTS
                // DIRECT ATTACK INTENTS
                // This check is for the unlikely situation where an ability can kill the casting unit.
                if (!isDead && aiActionIntentDb.TryGetDirectAttackIntent(unitEntHandle, out AIActionIntentType _, out string abilityGuid, out TeamAlignment _, out TargetFilterMode _, out bool _, out effectIsSourcedFromOwner, out Fix maxRange, out Fix minRange, out Fix preferredDistance, out Fix _, out bool moveToTargetRange, out string transitionNewStateName, out bool _))
                {
                    // Removed up front, so a missing ability or target still consumes the direct
                    // attack intent.
                    AIActionIntentDBHelper.RemoveAIUnitDirectAttackIntents(aiActionIntentDb, unitEntHandle, worldStateChanges);
                    if (assetLibrary.TryGetData(abilityGuid, out AbilityData abilityData))
                    {
                        FixVec2 casterPosition = worldBoardDb.GetEntityPosition(unitEntHandle);
                        EntityHandle primaryTargetEntHandle = unitCombatDb.GetDirectTargetEntityHandle(unitEntHandle);
                        if (primaryTargetEntHandle.IsValid && entityDbRo.GetHasEntity(primaryTargetEntHandle))
                        {
                            FixVec2 targetAttackPosition = worldBoardDb.GetEntityPosition(primaryTargetEntHandle);
                            Fix maximumMoveDistance = AIMoveHelper.GetUnitMaxMoveDistance(unitEntHandle, unitCombatDb, globalGameData);
                            Fix movementRadius = unitCombatDb.GetMovementRadius(unitEntHandle);

                            // Distances are compared squared to avoid a square root. A minRange of
                            // 2 compares against 4.
                            Fix sqrDistToTarget = (casterPosition - targetAttackPosition).GetSqrMagnitude();
                            bool isFurtherThanBasicAttackMinRange = sqrDistToTarget >= FixMath.Square(minRange);
                            // The unit moves only when the intent asks for it and it is at least
                            // minRange away. Units already inside minRange stay put.
                            if (moveToTargetRange && isFurtherThanBasicAttackMinRange)
                            {
                                AIMovementBehavior behavior = unitData.GetAIMovementBehavior(unitEntHandle, worldState, globalGameData);
                                if (GetHighestScoringMovePosition(unitEntHandle, behavior, casterPosition, movementRadius, targetAttackPosition, maximumMoveDistance, combatPlayerPosition, combatZoneRadius, preferredDistance, existingUnitOccupiedSpaces, existingThreatOccupiedSpaces, completedMovementOccupiedSpaces, nextSimulatePath, minimumTargetingRadiusFromBlight, worldEngine, worldState, assetLibrary, null))
                                {
                                    AIMoveHelper.MovePath(unitEntHandle, nextSimulatePath, worldEngine, worldState, assetLibrary, worldStateChanges, false, null, false);
                                }
                            }

                            // Within basic attack radius
                            if (sqrDistToTarget <= FixMath.Square(maxRange + unitCombatDb.GetTargetingRadius(primaryTargetEntHandle)))
                            {
                                Log.Assert(LogGroups.Gameplay, worldEngine.IsWorldCommandQueueEmpty(), "about to play direct attack ability but the action queue is not empty and this might cause ordering issues");

                                // If the unit has a "Attack State" then we shove them into that state.
                                if (!string.IsNullOrEmpty(transitionNewStateName))
                                {
                                    // The state transition happens before the ability plays, so
                                    // effects triggered by the ability see the new AI state.
                                    TransitionToNewAIStateImmediately(unitEntHandle, unitData, transitionNewStateName, "Direct Attack Intent resolved: " + abilityData.DebugName, unitCombatDb, worldStateChanges);
                                }

                                AbilityDBHelper.PlayAbilityWithoutCost(unitEntHandle, abilityData, WorldHandle.Handle<WorldHandle.AbilityInUse>.Invalid, null, null, targetAttackPosition, primaryTargetEntHandle, effectIsSourcedFromOwner, false, worldEngine, worldState, assetLibrary, worldStateChanges);
                            }
                        }
                        else
                        {
                            Log.Warning(LogGroups.Gameplay, $"AI (UnitEntityHandle: {unitEntHandle}) was unable to pick a target when triggering direct attack intent for ability: {abilityGuid}");
                        }
                    }
                    else
                    {
                        Log.Warning(LogGroups.Gameplay, $"AI (UnitEntityHandle: {unitEntHandle}) was unable to find ability data with given GUID for direct attack intent: {abilityGuid}");
                    }

                    // Erase the target from the unit since this target has been resolved
                    unitCombatDb.SetDirectTargetEntityHandle(unitEntHandle, EntityHandle.InvalidEntity);
                }
#endregion
#region END OF UNIT TURN

                // Re-check for deaths from OnNextTurnIntents and killing self
                if (unitCombatDb.GetHasEntity(unitEntHandle) && !unitCombatDb.GetIsDead(unitEntHandle))
                {
                    // End-of-turn procs fire only for units that survived their intents. The
                    // subphase end is recorded either way.
                    ProcAllStatusEffects(unitEntHandle, unitEntHandle, ProcType.OnTurnEnd, 0, null, true, worldEngine, worldState, assetLibrary, worldStateChanges, null, false);
                }

                WorldStateChangeEnemyUnitTurnSubphaseEnd unitTurnPhaseEndItem = new(combatZoneEntityHandle, unitEntHandle);
                worldStateChanges.Add(unitTurnPhaseEndItem); // End unit subphase action


                void RecordUnitSubphaseEnd(EntityHandle unitEntityHandle)
                {
                    // Closes the current unit's subphase so every begin record is matched before
                    // the next unit starts.
                    WorldStateChangeEnemyUnitTurnSubphaseEnd unitSubPhaseEndItem = new(combatZoneEntityHandle, unitEntHandle);
                    worldStateChanges.Add(unitSubPhaseEndItem);
                }
#endregion
            }

            // Resolve out the remaining action stack after all the unit subphases
            worldEngine.ResolveActionStack(ActionStackResolutionTrigger.TurnPhaseEnemyTurn, worldState, worldStateChanges);

            // Ends the first-pass team subphase and opens a new one for the evaluation-block
            // passes.
            worldStateChanges.Add(new WorldStateChangeEnemyTeamTurnSubphaseEnd(combatZoneEntityHandle));
            worldStateChanges.Add(new WorldStateChangeEnemyTeamTurnSubphaseBegin(combatZoneEntityHandle));

            // When combat has already been won or lost, the second pass never runs.
            if (WorldEngineHelper.CheckForCombatResolution(worldEngine, worldState, assetLibrary, worldStateChanges, checkWaves: false))
            {
                return;
            }

            // Execute second blocks for all units here
            alphaSortedUnitEntHandles.Clear();
            using UsingGenericPoolObject<List<EntityHandle>> pooledSecondBlockAlphaSortedUnitEntHandles = GenericPools.GetList(out alphaSortedUnitEntHandles, unitCombatDb.GetUnitsInCombatZone(combatZoneEntityHandle, Team.Enemy, false, true));
            using UsingGenericPoolObject<HashSet<EntityHandle>> pooledFirstPhaseExecutedUnits = GenericPools.GetHashSet(out var firstPhaseExecutedUnits, unitCombatDb.GetUnitsInCombatZone(combatZoneEntityHandle, Team.Enemy, false, true));
            // Uses the same order as the first pass so both passes see units in the same
            // order.
            alphaSortedUnitEntHandles.Sort();

            foreach (EntityHandle unitEntHandle in alphaSortedUnitEntHandles)
            {
                // Execute Boss Transition
                if (worldState.GetUnitCombatDB().GetIsInBossPhaseTransition(unitEntHandle))
                {
                    // Get the new unit
                    bool foundUnitData = TryGetUnitData(unitEntHandle, scriptableObjectDB, assetLibrary, out UnitData unitData);
                    if (foundUnitData)
                    {
                        if (unitData.TryGetCurrentPhase(unitEntHandle, worldState, out AIPhase newUnitPhase))
                        {
                            // preloading will have happened in the move intent builder so we are good to keep going and transition here
                            DamageHelper.TransitionToNewPhase(unitEntHandle, worldEngine, worldState, worldStateChanges, assetLibrary, newUnitPhase, unitData);

                            // Resolve out the action stack to eliminate ordering issues
                            worldEngine.ResolveActionStack(ActionStackResolutionTrigger.TurnPhaseEnemyTurn, worldState, worldStateChanges);
                        }
                    }
                }

                // Track units we've already done second blocks for
                firstPhaseExecutedUnits.Add(unitEntHandle);

                // A false result means the win or lose condition was hit. The team subphase end
                // was already recorded inside that call.
                if (!ExecuteSecondPhaseEnemyBlocks(combatZoneEntityHandle, existingUnitOccupiedSpaces, unitEntHandle, roomCenter, combatZoneRadius, existingThreatOccupiedSpaces, completedMovementOccupiedSpaces, worldEngine, worldState, assetLibrary, worldStateChanges))
                {
                    // A player has won/lost, end this turn phase immediately
                    return;
                }
            }

            alphaSortedUnitEntHandles.Clear();
            using UsingGenericPoolObject<List<EntityHandle>> pooledRemainingAlphaSortedUnitEntHandles = GenericPools.GetList(out alphaSortedUnitEntHandles, unitCombatDb.GetUnitsInCombatZone(combatZoneEntityHandle, Team.Enemy, false, true));
            alphaSortedUnitEntHandles.Sort();

            foreach (EntityHandle unitEntHandle in alphaSortedUnitEntHandles)
            {
                // Only execute for units that werent in a first phase
                if (firstPhaseExecutedUnits.Contains(unitEntHandle))
                    continue;

                // Run second block for remaining units
                if (!ExecuteSecondPhaseEnemyBlocks(combatZoneEntityHandle, existingUnitOccupiedSpaces, unitEntHandle, roomCenter, combatZoneRadius, existingThreatOccupiedSpaces, completedMovementOccupiedSpaces, worldEngine, worldState, assetLibrary, worldStateChanges))
                {
                    // A player has won/lost, end this turn phase immediately
                    return;
                }
            }

            // Only reached when no unit ended the combat. The early-return paths record this end
            // inside ExecuteSecondPhaseEnemyBlocks.
            worldStateChanges.Add(new WorldStateChangeEnemyTeamTurnSubphaseEnd(combatZoneEntityHandle));

            // End of turn phase for units

            foreach (EntityHandle unitEntHandle in unitCombatDb.GetUnitsInCombatZone(combatZoneEntityHandle, Team.None))
            {
                // Units with no team still get end-of-turn procs once per enemy turn, after all
                // enemy subphases have closed.
                ProcAllStatusEffects(unitEntHandle, unitEntHandle, ProcType.OnEndEnemyTurnCleanup, 0, null, true, worldEngine, worldState, assetLibrary, worldStateChanges, null, false);
            }
        }

        /// <summary>
        /// Executes AI moving logic in decreasing priority when ever present. Transitioning between states, adding abilities to queued, occupied space tracking.
        /// </summary>
        static bool ExecuteSecondPhaseEnemyBlocks(EntityHandle combatZoneEntityHandle, List<UnitOccupiedSpace> existingUnitOccupiedSpaces, EntityHandle entHandle, FixVec2 combatZonePosition, Fix combatZoneRadius, List<UnitOccupiedSpace> existingThreatOccupiedSpaces, List<UnitOccupiedSpace> completedMovementOccupiedSpaces, WorldEngine worldEngine, WorldState worldState, SharedDataLoader.AssetLibrary assetLibrary, WorldStateChanges worldStateChanges)
        {
            ScriptableObjectDB.IReadonly scriptableObjectDb = worldState.GetScriptableObjectDBRo();
            UnitCombatDB unitCombatDb = worldState.GetUnitCombatDB();
            StatusEffectDB.IReadonly statusEffectDbRo = worldState.GetStatusEffectDBRo();
            AIActionCooldownDB aiActionCooldownDb = worldState.GetAIActionCooldownDB();
            AIActionIntentDB aiActionIntentDb = worldState.GetAIActionIntentDB();
            WorldBoardDB.IReadonly worldBoardDbRo = worldState.GetWorldBoardDBRo();
            GlobalGameData globalGameData = assetLibrary.GetOrLoadGlobalGameData();
            CombatZoneDB combatZoneDb = worldState.GetCombatZoneDB();

            // Recollect Occupied Spaces for this unit to let the AI recognize other unit movement changes
            existingUnitOccupiedSpaces.Clear();
            // Refreshed before each unit so its movement sees where earlier units ended up.
            GetOccupiedSpaces(combatZoneEntityHandle, existingUnitOccupiedSpaces, worldState, assetLibrary);

            bool foundUnitData = TryGetUnitData(entHandle, scriptableObjectDb, assetLibrary, out UnitData unitData);
            // A unit without data is treated as a non-event. Returning true lets the remaining
            // units continue.
            if (!foundUnitData)
            {
                // Not found, nothing to do so assume success.
                return true;
            }

            // Record turn phase beginning
            bool skipsPauseOnAction = unitCombatDb.GetSkipsPauseOnAction(entHandle);
            worldStateChanges.Add(new WorldStateChangeEnemyUnitTurnSubphaseBegin(combatZoneEntityHandle, entHandle, skipsPauseOnAction));

            // Failsafe incase the unit died on actions in the first enemy block
            if (!unitCombatDb.GetHasEntity(entHandle) || unitCombatDb.GetIsDead(entHandle))
            {
                RecordUnitSubphaseEnd();
                return true;
            }

            if (foundUnitData)
            {
                int totalEvaluationBlocksIndex = unitData.SpawnEvaluationBlockIndexCount(entHandle, worldState);

                // Find the state to execute - if no valid state, nothing happens this turn
                bool foundState = TryGetAIUnitCurrentState(entHandle, unitData, worldState, statusEffectDbRo, out string currentAiState, out AIState unitCurrentState, out int triggeredEvaluationBlockIndexOffset);
                if (foundState)
                {
                    // Use the current evaluation blocks
                    IReadOnlyList<AIEvaluationBlock> evaluationBlocks = unitCurrentState.EvaluationBlocks;
                    AIMovementBehavior unitMovementBehavior = unitData.GetAIMovementBehavior(entHandle, worldState, globalGameData);
                    // The flat start index is the spawn block count plus the offset of the chosen
                    // state. For example, 2 + 4 = 6 when earlier blocks total 4.
                    ExecuteEvaluationBlocks(entHandle, unitData, unitMovementBehavior, evaluationBlocks, totalEvaluationBlocksIndex + triggeredEvaluationBlockIndexOffset, false, combatZonePosition, combatZoneRadius, existingUnitOccupiedSpaces, existingThreatOccupiedSpaces, completedMovementOccupiedSpaces, unitCombatDb, aiActionCooldownDb, aiActionIntentDb, worldBoardDbRo, worldEngine, worldState, assetLibrary, globalGameData, worldStateChanges);

                    // add unit to occupied spaces so single tile units don't overlap
                    FixVec2 movedPosition = worldBoardDbRo.GetEntityPosition(entHandle);;
                    Fix movedSize = unitCombatDb.GetMovementRadius(entHandle); // use their movement radius
                    string movedId = unitData.Guid;                              // add the unit id to the unit as an occupied space
                    UnitOccupiedSpace movedOccupiedSpace = new UnitOccupiedSpace(entHandle, movedPosition, movedSize, movedId);
                    // Later units in this phase read this list, so they avoid the tile this unit
                    // ended on.
                    completedMovementOccupiedSpaces.Add(movedOccupiedSpace);
                }
                else
                {
                    // With no matching state the unit does nothing this turn, but its subphase is
                    // still closed below.
                    Log.Warning(LogGroups.Gameplay, $"Was unable to find state that matched the current state: \"{currentAiState}\" for the AI unit: {entHandle}");
                }
            }

            RecordUnitSubphaseEnd();

            // Check blight win condition towards the end of each unit (so that if there is multiple units left in the infernal layer that each unit attacks the player at least once before loosing)
            bool hitBlightWinCondition = WorldEngineHelper.IsWinConditionMet(combatZoneEntityHandle, combatZoneDb, unitCombatDb, scriptableObjectDb, assetLibrary);
            if (hitBlightWinCondition || WorldEngineHelper.HasLostBattle(combatZoneEntityHandle, unitCombatDb))
            {
                // Closes the team subphase here because the caller returns at once without adding
                // its own end.
                worldStateChanges.Add(new WorldStateChangeEnemyTeamTurnSubphaseEnd(combatZoneEntityHandle));
                return false;
            }

            return true;


            void RecordUnitSubphaseEnd()
            {
                WorldStateChangeEnemyUnitTurnSubphaseEnd unitTurnPhaseEndItem = new(combatZoneEntityHandle, entHandle);
                worldStateChanges.Add(unitTurnPhaseEndItem);
            }
        }

        /// <summary>
        /// An empty current state name matches the first triggered state.
        /// </summary>
        static bool TryGetAIUnitCurrentState(EntityHandle unitHandle, UnitData unitData, WorldState.IReadonly worldStateRo, StatusEffectDB.IReadonly statusEffectDbRo, out string currentUnitAIStateName, out AIState value, out int evaluationBlockIndexOffset)
        {
            bool foundState = false;
            value = null;
            // The offset starts at zero, then adds the triggered offset and the block counts of
            // every state before the match. With a triggered offset of 1 and a first state of 3
            // blocks, a match on the second state gives 4.
            evaluationBlockIndexOffset = 0;

            var unitCombatDbRo = worldStateRo.GetUnitCombatDBRo();

            currentUnitAIStateName = unitCombatDbRo.GetCurrentAIState(unitHandle);
            bool anyState          = string.IsNullOrEmpty(currentUnitAIStateName);

            // Ensure unit is still alive and valid;
            if (!unitCombatDbRo.GetHasEntity(unitHandle)) return false;

            IReadOnlyList<AIState> triggeredStates = unitData.GetCurrentAIStatesRo(unitHandle, worldStateRo, statusEffectDbRo, out int triggeredEvaluationBlockIndexOffset);
            evaluationBlockIndexOffset += triggeredEvaluationBlockIndexOffset;

            foreach (AIState aiState in triggeredStates)
            {
                if (anyState || aiState.Name == currentUnitAIStateName)
                {
                    value = aiState;
                    foundState = true;
                    break;
                }
                // Only runs for states that did not match, so the matched state's own blocks are
                // never counted.
                evaluationBlockIndexOffset += aiState.EvaluationBlocks.Count;
            }

            return foundState;
        }

        static void ExecuteOnNextTurnIntent(EntityHandle entHandle, UnitData unitData, AbilityData nextTurnAbilityData, FixVec2 nextTurnIntentTargetPos, bool playAnimationIfNoTargetsHit, string transitionToStateName, WorldEngine worldEngine, WorldState worldState, SharedDataLoader.AssetLibrary assetLibrary, WorldStateChanges worldStateChanges)
        {
            // Expects an empty command queue. Otherwise this ability could resolve out of order
            // with queued actions.
            Log.Assert(LogGroups.Gameplay, worldEngine.IsWorldCommandQueueEmpty(), "about to play on_next_intent ability but the action queue is not empty and this might cause ordering issues");

            // If the unit has a "Attack State" then we shove them into that state.
            if (!string.IsNullOrEmpty(transitionToStateName))
            {
                TransitionToNewAIStateImmediately(entHandle, unitData, transitionToStateName, "Next Turn Intent resolved: " + nextTurnAbilityData.DebugName, worldState.GetUnitCombatDB(), worldStateChanges);
            }

            // No direct target is passed. The ability resolves from the stored intent position
            // only.
            AbilityDBHelper.PlayAbilityWithoutCost(entHandle, nextTurnAbilityData, WorldHandle.Handle<WorldHandle.AbilityInUse>.Invalid, null, null, nextTurnIntentTargetPos, null, playAnimationIfNoTargetsHit, false, worldEngine, worldState, assetLibrary, worldStateChanges);
        }
    }
}
