/*
 * Runs an AI unit's turn by walking its evaluation blocks in order: for each block,
 * TrySelectActionFromEvaluationBlock picks the first action that is off cooldown and whose
 * conditions all hold, ExecuteEvaluationBlocks plays it as an ability or a movement, and then
 * writes a cooldown keyed by entity, block index and action index. Selection only reads from the
 * WorldState's read-only databases (cooldowns, combat units, board positions, status effects),
 * while playing an action writes through the mutable databases and appends to WorldStateChanges. A
 * triggered flag and a target state name are passed by reference from block to block.
 * CanTriggerAIStateTransition refuses any transition once that flag says one has already fired.
 * Helpers turn a unit handle into its UnitData, switch an enemy's interactability, and gather the
 * occupied spaces of friendly and enemy units in a combat zone.
 */
using System;
using System.Collections.Generic;
using FixedPointy;
using LansaLix.Ares.SharedSOs;
using LansaLix.SharedDataLoader;

namespace LansaLix.Ares
{
    public static partial class CombatEngineHelper
    {
        /// <summary>
        /// Looks up UnitData in two steps: the handle goes to a guid through ScriptableObjectDB,
        /// and the guid goes to the asset through AssetLibrary. Returns false if either step fails.
        /// expectedToFind only decides whether a failure is logged as an error; the result is the
        /// same either way.
        /// </summary>
        public static bool TryGetUnitData(EntityHandle unitHandle, ScriptableObjectDB.IReadonly scriptableObjectDbRo,
            AssetLibrary assetLibrary, out UnitData unitData, bool expectedToFind = true)
        {
            bool foundUnitData = false;
            unitData = null;
            
            // The trailing false is passed to the lookup itself; this method handles the error
            // logging, so the message can name the unit handle.
            if (scriptableObjectDbRo.TryGetGuid(unitHandle, out var dataId, false))
            {
                // When this second step fails, unitData holds whatever TryGetData put in its out
                // parameter, so callers should rely on the return value rather than on a null
                // check.
                if (assetLibrary.TryGetData(dataId, out unitData, false))
                {
                    foundUnitData = true;
                }
                else if (expectedToFind)
                {
                    Log.Error(LogGroups.Gameplay,
                        $"Could not get unit data for unit {unitHandle} with guid: {dataId}");
                }
            }
            else if (expectedToFind)
            {
                Log.Error(LogGroups.Gameplay, $"Could not find dataId in {nameof(ScriptableObjectDB)} for unit: {unitHandle}");
            }

            // Only true when both lookups succeeded.
            return foundUnitData;
        }
        
        /// <summary>
        /// Sets invulnerability, ignoring of movement radius and the Disabled collision flag to the
        /// inverse of isInteractable, whatever those values were before. For example,
        /// isInteractable = true clears all three, and false sets all three.
        /// </summary>
        public static void ToggleEnemyInteractabilityState(
            EntityHandle entityHandle,
            UnitCombatDB unitCombatDb,
            bool isInteractable,
            WorldBoardDB worldBoardDb,
            WorldStateChanges worldStateChanges)
        {
            // (on) If enemy is be made interactable then make them vulnerable and movement-responsive, 
            //  if they've been made non-interactable... force this state on, regardless of their current flags
            unitCombatDb.SetInvulnerable(entityHandle, !isInteractable);
            unitCombatDb.SetIgnoreMovementRadius(entityHandle, !isInteractable);

            // Without the Disabled flag the board treats the entity as collidable again, so this
            // has to change together with the combat flags above.
            worldBoardDb.SetEntityCollisionFilterFlag(entityHandle, CollisionFilterFlags.Disabled, !isInteractable);

            // Records the change so that consumers of WorldStateChanges see it; the three flags
            // passed are the same three values just written.
            worldStateChanges.Add(new WorldStateChangeUnitInteractabilityStateChanged(entityHandle, !isInteractable, !isInteractable, !isInteractable));
        }

        /// <summary>
        /// Appends to existingUnitOccupiedSpaces and never clears it, so any entries already in the
        /// list stay. Friendly units are added first and enemy units after them. A unit is left out
        /// if its UnitData cannot be resolved, and that failure is logged because TryGetUnitData is
        /// called with its default expectedToFind.
        /// </summary>
        public static void GetOccupiedSpaces(
            EntityHandle combatZoneEntityHandle, 
            List<UnitOccupiedSpace> existingUnitOccupiedSpaces,
            WorldState worldState,
            AssetLibrary assetLibrary)
        {
            // Read-only views; this method only reads state and fills the caller's list.
            var unitCombatDbRo = worldState.GetUnitCombatDBRo();
            var worldBoardDbRo = worldState.GetWorldBoardDBRo();
            
            // Get occupied spaces for friendly units
            foreach (var occupiedUnitHandle in unitCombatDbRo.GetUnitsInCombatZone(combatZoneEntityHandle, Team.Friendly, false, false))
            {
                // Each occupied space uses the unit's movement radius, not any other size, as the
                // space it takes up.
                var radius = unitCombatDbRo.GetMovementRadius(occupiedUnitHandle);
                var occupiedUnitPosition =
                    worldBoardDbRo.GetEntityPosition(occupiedUnitHandle);

                // The guid stored in each entry comes from the resolved UnitData.
                if (TryGetUnitData(occupiedUnitHandle, worldState.GetScriptableObjectDBRo(), assetLibrary, out var occupiedUnitData))
                {
                    existingUnitOccupiedSpaces.Add(new UnitOccupiedSpace(occupiedUnitHandle,
                        occupiedUnitPosition, radius, occupiedUnitData.Guid));
                }
            }

            // Get occupied spaces for enemy units
            foreach (var occupiedUnitHandle in unitCombatDbRo.GetUnitsInCombatZone(combatZoneEntityHandle, Team.Enemy, false, true))
            {
                // Enemy pass; it is the same as the friendly pass except that the fourth argument
                // to GetUnitsInCombatZone is true.
                var radius = unitCombatDbRo.GetMovementRadius(occupiedUnitHandle);
                var occupiedUnitPosition =
                    worldBoardDbRo.GetEntityPosition(occupiedUnitHandle);

                if (TryGetUnitData(occupiedUnitHandle, worldState.GetScriptableObjectDBRo(), assetLibrary, out var occupiedUnitData))
                {
                    existingUnitOccupiedSpaces.Add(new UnitOccupiedSpace(occupiedUnitHandle,
                        occupiedUnitPosition, radius, occupiedUnitData.Guid));
                }
            }
        }

     
        /// <summary>
        /// Returns true only after actually switching the unit to the new state. The triggered flag
        /// is passed by value, so this method cannot set it; the caller has to record that a
        /// transition happened, or a later call will not be blocked.
        /// </summary>
        public static bool TryTriggerAIStateTransition(
            EntityHandle unitHandle, UnitData unitData, AIActionDataWrapper selectedAction, bool isTransitionAlreadyTriggered, 
            string transitionToStateName, int currentEvaluationBlockIndex, int selectedActionIndex,
            UnitCombatDB unitCombatDb, WorldStateChanges worldStateChanges)
        {
            // Check if this action has a state transition
            if (CanTriggerAIStateTransition(unitHandle, selectedAction, isTransitionAlreadyTriggered, 
                transitionToStateName, currentEvaluationBlockIndex, selectedActionIndex, out var newTransitionToStateName))
            {
                // Switches state at once, using a fixed reason string that labels the switch as
                // movement-triggered.
                TransitionToNewAIStateImmediately(unitHandle, unitData, newTransitionToStateName,
                    "Movement-triggered phase transition",
                    unitCombatDb, worldStateChanges);
                return true;
            }

            return false;
        }

        
        /// <summary>
        /// Evaluates every block in evaluationBlocksRo, and each block can play at most one action,
        /// so one call can play several actions. Cooldown keys start at evaluationBlockIndexOffset,
        /// so a caller that evaluates more than one set of blocks must pass offsets that keep their
        /// indices apart. isOnSpawn only stops the final "nothing selected" log.
        /// </summary>
        public static void ExecuteEvaluationBlocks(
            EntityHandle entHandle, UnitData unitData, AIMovementBehavior unitMovementBehavior,
            IEnumerable<AIEvaluationBlock> evaluationBlocksRo, int evaluationBlockIndexOffset, 
            bool isOnSpawn, FixedPointy.FixVec2 combatZonePosition, FixedPointy.Fix combatZoneRadius, 
            List<UnitOccupiedSpace> existingUnitOccupiedSpaces, List<UnitOccupiedSpace> existingThreatOccupiedSpaces, 
            List<UnitOccupiedSpace> completedTurnOccupiedSpaces,
            UnitCombatDB unitCombatDb,
            AIActionCooldownDB cooldownDB,
            AIActionIntentDB aiActionIntentDb,
            WorldBoardDB.IReadonly worldBoardDBRo,
            WorldEngine worldEngine, WorldState worldState, AssetLibrary assetLibrary, 
            GlobalGameData globalGameData, WorldStateChanges worldStateChanges)
        {
            // Goes up by one for every block, even a block that selects nothing, so the index
            // always matches the block's position plus the offset.
            int evaluationBlockIndex = evaluationBlockIndexOffset;
            // HP stats and movement radius are read once, before the loop, so changes made by
            // earlier blocks' actions are not seen by later blocks' SelfHealth conditions or
            // movement.
            HpEnergyShield stats = UnitCombatDBHelper.GetHpEnergyShieldStats(entHandle, unitCombatDb);
            var unitMovementRadius = unitCombatDb.GetMovementRadius(entHandle);
            
            // actionSelected is only used for the final log; the transition flag and name carry
            // across blocks through the ref parameters of AIPlayAbility.
            bool actionSelected = false;
            bool isTransitionAlreadyTriggered = false;
            string transitionToStateName = string.Empty;

            foreach (var evaluationBlock in evaluationBlocksRo)
            {
                // Position is read again for each block instead of once for the whole pass.
                var unitPosition = worldBoardDBRo.GetEntityPosition(entHandle);
                // The team is also read per block and passed in so selection can work out team
                // alignment against every other unit.
                if (TrySelectActionFromEvaluationBlock(entHandle, unitCombatDb.GetTeam(entHandle), stats, unitPosition,
                        evaluationBlock, evaluationBlockIndex, worldState, assetLibrary, out AIActionDataWrapper selectedAction, out int selectedActionIndex))
                {
                    bool actionPlayed = false;

                    // An action that offers both an ability and a movement is played as an
                    // ability; movement is only tried if there is no ability.
                    if (selectedAction.TryGetAbility(out AIAbilityData aiAbilityData))
                    {
                        AIPlayAbility(entHandle, unitPosition, unitData, selectedAction, aiAbilityData,
                            evaluationBlockIndex, selectedActionIndex, ref transitionToStateName, ref isTransitionAlreadyTriggered,
                            worldEngine, worldState, assetLibrary, worldStateChanges, existingThreatOccupiedSpaces);

                        actionPlayed = true;
                    }
                    else if (selectedAction.TryGetMovement(out AIMovementData aiMovementData))
                    {
                        // The trailing false is a fixed argument of AIPlayMovement. Only ability
                        // plays take part in the state-transition tracking.
                        AIPlayMovement(entHandle, unitPosition, unitMovementRadius,
                            unitMovementBehavior, unitData.CanFlee(entHandle, worldState),
                            combatZonePosition, combatZoneRadius, selectedAction, aiMovementData,
                            existingUnitOccupiedSpaces, existingThreatOccupiedSpaces, completedTurnOccupiedSpaces,
                            globalGameData, worldEngine, worldState, assetLibrary, worldStateChanges, false);

                        actionPlayed = true;
                    }
      
                    // A cooldown is written only when an action was actually played; an action of
                    // an unrecognized type gets no cooldown and is only logged.
                    if (actionPlayed)
                    {
                        // The cooldown roll. Example: odds 30 and a roll of 12 give 12 <= 30, so
                        // the cooldown is 1; a roll of 50 gives GetCooldown() + 1. When the odds
                        // are 0 or below, the second branch is always taken.
                        int oddsToGoOnCooldown = selectedAction.GetOddsToGoOnCooldown();
                        int dieRoll = worldState.GetRNG().Next(0, 100);
                        if (oddsToGoOnCooldown > 0 && dieRoll <= oddsToGoOnCooldown)
                        {
                            cooldownDB.SetCooldown(entHandle, evaluationBlockIndex, selectedActionIndex, 1);
                        }
                        else
                        {
                            // The stored value is one more than the configured cooldown. Selection
                            // skips an action whose stored value is anything other than 0.
                            cooldownDB.SetCooldown(entHandle, evaluationBlockIndex, selectedActionIndex, selectedAction.GetCooldown() + 1);
                        }

                        actionSelected = true;
                    }
                    else
                    {
                        // Reached when TrySelectActionFromEvaluationBlock returns an action that
                        // is neither an ability nor a movement.
                        Log.Error(LogGroups.Gameplay,
                            $"Selected action for AI entity id {entHandle} ({unitData.DebugName}) with evaluation block index {evaluationBlockIndex} " +
                            $"and action index {selectedActionIndex} was not a recognized type: {Enum.GetName(typeof(AIActionType), selectedAction.GetActionType())}");
                    }
                }
                else
                {
                    // Every action in the block was on cooldown, failed the seek-target check, or
                    // failed a condition; the block index still advances below.
                    Log.Info(LogGroups.Gameplay,
                        $"Evaluation block for AI entity id {entHandle} ({unitData.DebugName}) with block index {evaluationBlockIndex} had no actions, " +
                        $"that were off cooldown, where all conditions were met");
                }
                
                evaluationBlockIndex++;
            }

            // Logs once per pass, and only outside spawn evaluation, when no block played
            // anything.
            if (!isOnSpawn && !actionSelected)
            {
                Log.Info(LogGroups.Gameplay,
                    $"Finished Evaluations. AI entity id {entHandle} had no actions, that were off cooldown, " +
                    $"where all conditions were met");
            }
        }
        
        
       /// <summary>
       /// Returns true only if the action carries a state transition with a resolvable target name
       /// and no transition has fired yet in this pass. When a second one is found, the assert
       /// reports both the earlier and the conflicting state names.
       /// </summary>
       static bool CanTriggerAIStateTransition(EntityHandle unitHandle, AIActionDataWrapper selectedAction, bool isTransitionAlreadyTriggered, string transitionToStateName, 
            int currentEvaluationBlockIndex, int selectedActionIndex, out string newTransitionToStateName)
        {
            bool canTriggerAIStateTransition = false;
            newTransitionToStateName = null;
            // newTransitionToStateName can be filled in even when the method returns false, so
            // callers should only use it after a true result.
            if (selectedAction.TryGetStateTransition(out AIStateTransition stateTransition) &&
                stateTransition.TryGetTransitionToStateName(out newTransitionToStateName))
            {
                // An action without a transition leaves the result false and raises no assert.
                canTriggerAIStateTransition = !isTransitionAlreadyTriggered;
                Log.Assert(LogGroups.Gameplay, canTriggerAIStateTransition,
                    $"Multiple AI state transitions triggered simultaneously - Unit Handle: {unitHandle} - previously picked new state: \"{transitionToStateName ?? "empty string"}\" - conflicting new state: {newTransitionToStateName} - evaluation block index: {currentEvaluationBlockIndex} - action index: {selectedActionIndex}");
            }

            return canTriggerAIStateTransition;
        }
        
        
        /// <summary>
        /// Walks the block's actions in order and returns the first one that passes, together with
        /// its position in the block. Conditions are ANDed, and checking stops at the first one
        /// that fails. When nothing qualifies, selectedAction is null and selectedActionIndex is
        /// -1.
        /// </summary>
        static bool TrySelectActionFromEvaluationBlock(
            EntityHandle actionOwnerUnitHandle, Team actionOwnerUnitTeam, HpEnergyShield stats, FixedPointy.FixVec2 pos, 
            AIEvaluationBlock evaluationBlock, int currentEvaluationBlockIndex, WorldState worldState, 
            AssetLibrary assetLibrary,
            out AIActionDataWrapper selectedAction, out int selectedActionIndex)
        {
            bool selectedActionSuccessfully = false;
            selectedAction = null;
            // -1 is the "nothing selected" value, because real indices start at 0.
            selectedActionIndex = -1;
            
            var aiActionCooldownDBRo = worldState.GetAIActionCooldownDBRo();
            var unitCombatDbRo = worldState.GetUnitCombatDBRo();
            var worldBoardDbRo = worldState.GetWorldBoardDBRo();
            var statusEffectDbRo = worldState.GetStatusEffectDBRo();
            var globalGameData = assetLibrary.GetOrLoadGlobalGameData();
            var scriptableObjectDbRo = worldState.GetScriptableObjectDBRo();
            // Only the NumberOfAlliesAlive condition uses the combat zone handle.
            EntityHandle combatZoneEntityHandle = unitCombatDbRo.GetCombatZoneEntityHandle(actionOwnerUnitHandle);

            int actionIndex = -1;
            foreach (var actionData in evaluationBlock.GetActions())
            {
                // Incremented before any continue, so actions that are skipped still use up an
                // index and cooldown keys stay in line with the positions set by
                // ExecuteEvaluationBlocks.
                actionIndex++;
                // An action with no cooldown entry counts as available, and so does one whose
                // entry is 0; any other value skips it.
                if (aiActionCooldownDBRo.TryGetCooldown(actionOwnerUnitHandle, currentEvaluationBlockIndex, actionIndex, out int turnsOnCooldown) &&
                    turnsOnCooldown != 0)
                {
                    continue;
                }

                // seek targeting action is a special case, not a typical condition on an action.... do the check here
                if (actionData.IsMovement && actionData.TryGetMovement(out var moveData))
                {
                    // A SeekTarget movement is only offered if there is something to seek. That
                    // needs at least one unit that is not dead and not prespawned, whose team
                    // alignment relative to the owner overlaps the action's filter, and whose
                    // UnitData has the AIBehaviorType the movement targets.
                    if (moveData.GetAIStateMovementBehaviorFlag() == AIStateMovementBehaviorFlag.SeekTarget)
                    {
                        var behaviorType = moveData.AiMovementBehaviorTarget;
                        var teamAlignment = actionData.GetTargetUnitTeamFilter();
                        
                        bool unitForSeekExists = false;
                        foreach (var entityHandle in unitCombatDbRo.GetUnits())
                        {
                            // The filter is matched with a bitwise AND, so a filter that combines
                            // several alignments accepts units of any of them.
                            if (!unitCombatDbRo.GetIsDead(entityHandle) && !unitCombatDbRo.IsPreSpawned(entityHandle) &&
                                ((teamAlignment & TeamAlignmentHelper.GetTeamAlignment(actionOwnerUnitTeam,
                                    unitCombatDbRo.GetTeam(entityHandle))) != TeamAlignment.None))
                            {
                                if (TryGetUnitData(entityHandle, scriptableObjectDbRo, assetLibrary, out var unitData))
                                {
                                    if (behaviorType == unitData.AIBehaviorType)
                                    {
                                        unitForSeekExists = true;
                                    }
                                }
                            }
                        }

                        // With no matching unit the action is skipped before its conditions are
                        // checked, and selection moves on to the next action.
                        if (!unitForSeekExists)
                        {
                            continue;
                        }
                    }
                }

        
                // An action with no conditions passes as soon as it clears the cooldown and seek
                // checks.
                bool meetsConditions = true;
                foreach (var condition in actionData.GetConditions())
                {
                    var conditionType = condition.GetConditionType();
                    switch (conditionType)
                    {
                        case AIActionConditionType.SelfHealth:
                            // Compared against current and maximum HP from the stats snapshot
                            // taken by the caller.
                            if (!condition.IsConditionMet(stats.hp, stats.maxHp))
                            {
                                meetsConditions = false;
                            }
                            break;
                        case AIActionConditionType.DistanceToAlly:
                            bool alliedUnitInRange = false;
                            foreach (var entityHandle in unitCombatDbRo.GetUnits())
                            {
                                // Passes if any living, non-prespawned unit with Friendly
                                // alignment lies within the condition's distance. Whether the
                                // owner itself can count here depends on what TeamAlignmentHelper
                                // returns for a unit paired with its own team.
                                if (!unitCombatDbRo.GetIsDead(entityHandle) && !unitCombatDbRo.IsPreSpawned(entityHandle) &&
                                    (TeamAlignmentHelper.GetTeamAlignment(actionOwnerUnitTeam,
                                        unitCombatDbRo.GetTeam(entityHandle)) & TeamAlignment.Friendly) != TeamAlignment.None)
                                {
                                    var alliedUnitPosition = worldBoardDbRo.GetEntityPosition(entityHandle);
                                    // Uses the exact Fix distance, unlike the enemy check below.
                                    if (!condition.IsConditionMetWithNoMaxValuePercentWontWork((pos - alliedUnitPosition).GetMagnitude()))
                                    {
                                        continue;
                                    }

                                    alliedUnitInRange = true;
                                    break;
                                }
                            }

                            if (!alliedUnitInRange)
                            {
                                meetsConditions = false;
                            }
                            break;
                        case AIActionConditionType.DistanceToEnemy:
                            // we're going a little farther here with the distance calc here to key off the possibility of
                            // the unit would do a skill that moves it towards the target, which is more often than not melee - melee
                            // range + like 1, is how close they'll have to be to actually affect the target.... so we clump the most common case
                            // together in not too far cost
                            bool enemyUnitInRange = false;
                            foreach (var entityHandle in unitCombatDbRo.GetUnits())
                            {
                                // Uses IsPermanentlyDead instead of GetIsDead, so units that are
                                // dead but not permanently dead still count as enemies for this
                                // distance check.
                                if (!unitCombatDbRo.IsPermanentlyDead(entityHandle) && !unitCombatDbRo.IsPreSpawned(entityHandle) &&
                                    (TeamAlignmentHelper.GetTeamAlignment(actionOwnerUnitTeam, unitCombatDbRo.GetTeam(entityHandle))
                                        & TeamAlignment.Opponent) != TeamAlignment.None)
                                {
                                    var enemyUnitPosition = worldBoardDbRo.GetEntityPosition(entityHandle);

                                    // The distance is cut to a whole number before the comparison.
                                    // For example, a magnitude of 4.9 becomes 4, so a condition
                                    // capped at 4 still passes.
                                    if (!condition.IsConditionMetWithNoMaxValuePercentWontWork((Fix)(int)(pos - enemyUnitPosition).GetMagnitude()))
                                    {
                                        continue;
                                    }

                                    enemyUnitInRange = true;
                                    break;
                                }
                            }

                            if (!enemyUnitInRange)
                            {
                                meetsConditions = false;
                            }
                            break;
                        case AIActionConditionType.TargetInRange:
                            // If the action is not an ability, the block below is skipped and the
                            // condition counts as met.
                            Log.Assert(LogGroups.Gameplay, !actionData.IsMovement, 
                                "Condition type TargetInRange is incompatible with AI movement actions");

                            if (actionData.TryGetAbility(out var abilityData))
                            {
                                bool targetInRange = false;
                                var ability = abilityData.GetAbility();
                                var range = ability.GetTargetInfo().GetRangeRo();

                                // Candidate targets are units whose alignment relative to the
                                // owner matches any of the alignments used by the ability's
                                // actions, ORed together.
                                TeamAlignment aggregateTeamAlignment = TeamAlignment.None;
                                foreach (var actionDataWrapper in ability.GetActionDataWrappers())
                                {
                                    aggregateTeamAlignment |= actionDataWrapper.GetTeamAlignment();
                                }
                                
                                foreach (var entityHandle in unitCombatDbRo.GetUnits())
                                {
                                    if (!unitCombatDbRo.IsPermanentlyDead(entityHandle) &&
                                        !unitCombatDbRo.IsPreSpawned(entityHandle) &&
                                        (TeamAlignmentHelper.GetTeamAlignment(actionOwnerUnitTeam,
                                                unitCombatDbRo.GetTeam(entityHandle))
                                            & aggregateTeamAlignment) != TeamAlignment.None)
                                    {
                                        var targetUnitPosition = worldBoardDbRo.GetEntityPosition(entityHandle);

                                        var distance = (pos - targetUnitPosition).GetMagnitude();

                                        // maxRange is recomputed from the ability for each target,
                                        // so the move-distance bonus below never builds up across
                                        // targets.
                                        var maxRange = range.GetMaxRange();
                                        if (abilityData.GetTiming() == AIActionTimingType.OnNextTurnDirectAttack)
                                        {
                                            // not using an extra method and instead using the aiAbilityData's
                                            // variables right now because the range range needs correcting.
                                            // need to deal with something later where the intent lasts for
                                            // more than 1 turn and the range would have to apply the extra
                                            // mov. distance for every extra turn accrued...
                                            if (actionData.TryGetDirectAttackMovementData(out var directAttackMoveData))
                                            {
                                                // need to use the ownewr unit, since this entity could be dead
                                                var myMoveDistance = AIMoveHelper.GetUnitMaxMoveDistance(actionOwnerUnitHandle,
                                                    unitCombatDbRo, globalGameData);

                                                if (directAttackMoveData.GetCanMoveToReachTarget())
                                                {
                                                    // Example: a max range of 2 and a move distance of 3
                                                    // give 5, so a target 4.5 away counts as in range
                                                    // for a next-turn direct attack that is allowed to
                                                    // move to its target.
                                                    maxRange += myMoveDistance;
                                                }
                                            }
                                            else
                                            {
                                                Log.Error(LogGroups.Gameplay, "Failed to get movement data for direct attack intent ability: " + ability.DebugName);
                                            }
                                        }

                                        // Both bounds are inclusive, and one target in the band is
                                        // enough.
                                        if (distance >= range.GetMinRange() && distance <= maxRange)
                                        {
                                            targetInRange = true;
                                            break;
                                        }
                                    }
                                }

                                if (!targetInRange)
                                {
                                    meetsConditions = false;
                                }
                            }

                            break;
                        case AIActionConditionType.SelfHasStatusEffect:
                        case AIActionConditionType.SelfDoesNotHaveStatusEffect:
                            // Both status-effect conditions share this code, and only the required
                            // outcome differs.
                            bool unitExistsInStatusEffectDB = statusEffectDbRo.GetHasEntity(actionOwnerUnitHandle);
                            Log.Assert(LogGroups.Gameplay, unitExistsInStatusEffectDB, $"Unit was not in status effect DB while processing evalution block - EvaluationBlockIndex:{currentEvaluationBlockIndex} - ActionIndex:{actionIndex} - {actionOwnerUnitHandle}");
                            
                            bool gotStatusEffectData = condition.TryGetStatusEffect(out StatusEffectData statusEffectData);
                            
                            Log.Assert(LogGroups.Gameplay, gotStatusEffectData, $"Evalution block SelfDoesNotHaveStatusEffect condition did not specify status effect data - EvaluationBlockIndex:{currentEvaluationBlockIndex} - ActionIndex:{actionIndex}");
                            
                            bool hasStatusEffect = false;
                            // If the unit is missing from the status-effect DB or the condition
                            // has no effect data, hasStatusEffect stays false.
                            // SelfDoesNotHaveStatusEffect then passes and SelfHasStatusEffect
                            // fails.
                            if (unitExistsInStatusEffectDB && gotStatusEffectData)
                            {
                                hasStatusEffect =
                                    statusEffectDbRo.TryFindStatusEffectInstanceHandle(actionOwnerUnitHandle,
                                        statusEffectData.Guid,
                                        out _, false);
                            }

                            // The condition fails whenever the presence found differs from the
                            // presence required.
                            bool requiresHasStatusEffect = conditionType == AIActionConditionType.SelfHasStatusEffect;
                            if (hasStatusEffect != requiresHasStatusEffect)
                            {
                                meetsConditions = false;
                            }
                                break;
                        // The count comes from GetNumEnemyUnitsInCombatZone with dead and
                        // prespawned units both included, minus one for the owner; for example, 4
                        // counted gives 3.
                        case AIActionConditionType.NumberOfAlliesAlive:
                            // don't count self
                            int allyCount = unitCombatDbRo.GetNumEnemyUnitsInCombatZone(combatZoneEntityHandle, worldState, assetLibrary, includingDead: true, includingPrespawned: true) - 1;
                            if (!condition.IsConditionMetWithNoMaxValuePercentWontWork(allyCount))
                            {
                                meetsConditions = false;
                            }

                            break;
                        default:
                            // An unknown condition type only asserts and leaves meetsConditions
                            // unchanged, so it does not stop the action from being chosen.
                            Log.Assert(LogGroups.Gameplay, false, "Unhandled action condition type when triggering AI action: " + Enum.GetName(typeof(AIActionConditionType), condition.GetConditionType()));
                            break;
                    }

                    // Stops checking this action's conditions after the first failure.
                    if (!meetsConditions)
                    {
                        break;
                    }
                }

                // The first action that passes wins, and later actions in the block are not looked
                // at.
                if (meetsConditions)
                {
                    selectedAction = actionData;
                    selectedActionIndex = actionIndex;
                    selectedActionSuccessfully = true;
                    break;
                }
            }

            return selectedActionSuccessfully;
        }
    }
}
