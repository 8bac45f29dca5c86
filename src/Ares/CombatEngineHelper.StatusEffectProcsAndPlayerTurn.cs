/*
 * Decides which status effects attached to a unit fire for a given proc event, queues their
 * actions, and runs the combat turn-phase steps for the player side. ProcAllStatusEffects walks
 * every status instance on a unit and calls ProcStatusEffect for each one. ProcStatusEffect asks
 * CheckProcShouldFire about each proc effect, records proc counts and player records, and pushes
 * the effect's actions onto the action stack. Countdown statuses are then decremented and re-armed
 * through UpdateCountDownEffect. AdvanceTurnPhase moves a combat zone's turn state machine forward
 * and dispatches to the per-phase routines, which heal units, reduce cooldowns, clear per-turn
 * proc counts and refresh or empty resources.
 */
#define LANSALIX_LOGGING_ENABLED
using System.Collections.Generic;
using FixedPointy;
using JetBrains.Annotations;
using LansaLix.Ares.SharedSOs;
using LansaLix.Ares.SharedSOs.WorldGen;
using LansaLix.Ares.WorldHandle;
using LansaLix.SharedDataLoader;
using LansaLix.AnalyticsTracking;


namespace LansaLix.Ares
{
    public static partial class CombatEngineHelper
    {
        /// <summary>
        /// Entry point for one proc event on one unit. Context target and integer are written onto
        /// each status instance before it is checked, because CheckProcShouldFire reads them from
        /// the instance. Equipment data is looked up per instance. A set of status data ids stops a
        /// second instance of the same status from queueing its actions again once an earlier one
        /// has collapsed its actions. When resolveStack is set, the action stack is resolved only
        /// once, after all statuses have been processed.
        /// </summary>
        public static void ProcAllStatusEffects(EntityHandle attachedUnitHandle, EntityHandle procContextEntHandle, ProcType procType, int procContextInteger, IReadOnlyList<ActionTagData> matchingTags, FixVec2 casterUnitPositionPrevious, FixVec2 casterUnitPositionNew, AbilityData triggeredByAbility, StatusEffectData triggeredByStatusEffect, Chunk triggeredByChunkUnlock, StageBookData triggeredByBookSelected, bool resolveStack, WorldEngine worldEngine, WorldState worldState, AssetLibrary assetLibrary, WorldStateChanges worldStateChanges, PlayerRecordVariableData playerRecordVariableData = null, bool allowPlayerProcOnNearDeadUnits = false)
        {
            // The profiling sample covers the whole method, including the early returns.
            using (new ProfilingUtils.Sample($"{nameof(CombatEngineHelper)}.{nameof(ProcAllStatusEffects)}"))
            {
                StatusEffectDB statusEffectDb = worldState.GetStatusEffectDB();
                EquipmentDB.IReadonly equipmentReadonly = worldState.GetEquipmentDBRo();

                // A NONE proc type never matches any proc effect, so return before taking pooled
                // collections.
                if (procType == ProcType.NONE)
                {
                    return;
                }

                // The list comes from a pool and is returned when the using block ends, so it must
                // not be kept past this scope.
                using (GenericPools.GetList(out List<StatusEffectState> listStatusEffectStates))
                {
                    // The loop walks this pooled list rather than the DB itself, so procs that add
                    // or remove statuses on the unit do not change what is being iterated.
                    if (!statusEffectDb.TryGetStatusEffectsCopy(attachedUnitHandle, ref listStatusEffectStates))
                    {
                        // Some units may have zero status at any given time
                        return;
                    }

                    // Holds the status data ids whose proc collapsed its actions during this call.
                    // It is keyed by data id, not by instance, so every instance of the same
                    // status shares one entry.
                    using (GenericPools.GetHashSet<string>(out HashSet<string> statusesTriggeredThisFrame))
                    {
                        // modifies current state based on attached status Definition
                        foreach (StatusEffectState statusEffectState in listStatusEffectStates)
                        {
                            string statusDataId = statusEffectState.StatusDataId;

                            // A status id with no matching asset is logged and skipped, and the
                            // remaining statuses still proc.
                            if (!assetLibrary.TryGetData(statusDataId, out StatusEffectData statusEffectData))
                            {
                                {
                                    Log.Error(LogGroups.Gameplay, $"Status ID {statusDataId} exists on {attachedUnitHandle}, but that status ID doesn't exist.");
                                    continue;
                                }
                            }

                            // These context values stay on the instance after this call; the next
                            // proc event overwrites them.
                            statusEffectState.SetContextTargetUnit(procContextEntHandle);
                            statusEffectState.SetContextInteger(procContextInteger);

                            EquipmentData contextEquipmentData = null;
                            EntityHandle contextEquipmentHandle = statusEffectState.ContextEquipmentHandle;
                            // Equipment data is resolved only when the handle is valid, the
                            // equipment DB still holds it, it has a data id, and that id is in the
                            // asset library; otherwise null is passed and the proc runs without
                            // equipment context.
                            if (contextEquipmentHandle.IsValid && equipmentReadonly.GetHasEntity(contextEquipmentHandle))
                            {
                                string dataId = equipmentReadonly.GetEquipmentDataId(contextEquipmentHandle);
                                if (dataId != null)
                                {
                                    if (assetLibrary.TryGetData(dataId, out EquipmentData equipmentData))
                                    {
                                        contextEquipmentData = equipmentData;
                                    }
                                }
                            }

                            // If an earlier instance of the same status already collapsed its
                            // actions this call, this flag is passed as ProcStatusEffect's
                            // suppressActionStackResolve. For example, with two instances of one
                            // collapsing status, the first queues its actions and adds its id, and
                            // the second still updates counts and records but queues nothing.
                            bool statusChangedAlreadyThisStep = statusesTriggeredThisFrame.Contains(statusDataId);
                            bool modifiedUnitStateForThisStatus;
                            // The out value is ProcStatusEffect's procDidTriggerActionCollapse,
                            // which is true only when an unsuppressed proc effect with
                            // CollapseMultiInstanceActions fired.
                            ProcStatusEffect(attachedUnitHandle, procType, statusEffectState, statusEffectData, contextEquipmentData, matchingTags, casterUnitPositionPrevious, casterUnitPositionNew, triggeredByAbility, triggeredByStatusEffect, triggeredByChunkUnlock, triggeredByBookSelected, statusChangedAlreadyThisStep, out modifiedUnitStateForThisStatus, worldEngine, worldState, worldStateChanges, assetLibrary, playerRecordVariableData, allowPlayerProcOnNearDeadUnits);

                            // this WILL modify unit state and it's on the person who's calling the function
                            if (modifiedUnitStateForThisStatus)
                            {
                                statusesTriggeredThisFrame.Add(statusDataId);
                            }

                        }

                        if (resolveStack)
                        {
                            // Resolution happens after the whole loop, so actions queued by every
                            // status on the unit sit on the stack together before any of them
                            // runs.
                            worldEngine.ResolveActionStack(ActionStackResolutionTrigger.ProcStatusEffect, worldState, worldStateChanges);
                        }
                    }
                }

            }



        }

        // IMPORTANT: This function can be called on another persons WorldState!! (Eg, enemy onDeath effects trigger on friendly)
        public static void ProcStatusEffect(EntityHandle attachedUnitHandle, ProcType procType, StatusEffectState statusEffectState, StatusEffectData statusEffect, [CanBeNull] EquipmentData equipmentData, IReadOnlyList<ActionTagData> matchingTags, FixVec2 casterUnitPositionPrevious, FixVec2 casterUnitPositionNew, [CanBeNull] AbilityData triggeredByAbility, [CanBeNull] StatusEffectData triggeredByStatusEffect, [CanBeNull] Chunk triggeredByChunkUnlock, [CanBeNull] StageBookData triggeredByBookSelected, bool suppressActionStackResolve, out bool procDidTriggerActionCollapse, WorldEngine worldEngine, WorldState worldState, WorldStateChanges worldStateChanges, AssetLibrary assetLibrary, [CanBeNull] PlayerRecordVariableData playerRecordVariableData = null, bool allowPlayerProcOnNearDeadUnits = false)
        {
            // The out flag is set before the early return so callers always receive false when
            // nothing fires.
            procDidTriggerActionCollapse = false;

            if (procType == ProcType.NONE)
            {
                return;
            }

            // Incrementing the unit's personal seed on every call means two proc events on the
            // same unit roll different values, and replaying the same world state gives the same
            // rolls. A single RNG is shared by all proc effects of this status, so each chance
            // check consumes the next value in order.
            RNG rng = new RNG(worldState.GetUnitCombatDB().IncrementPersonalRngSeed(attachedUnitHandle, true));
            UnitCombatDB.IReadonly unitCombatDBRo = worldState.GetUnitCombatDBRo();
            StatusEffectDB statusEffectDB = worldState.GetStatusEffectDB();
            CombatZoneDB.IReadonly combatZoneDBRo = worldState.GetCombatZoneDBRo();
            WorldBoardDB.IReadonly worldBoardDBRo = worldState.GetWorldBoardDBRo();
            GlobalGameData globalGameData = assetLibrary.GetOrLoadGlobalGameData();

            bool firstEffectActivation = true;
            // Proc effects are checked in list order, and idx is the key used for per-effect turn,
            // encounter and pending counts in the status effect DB.
            for (int idx = 0; idx < statusEffect.ProcEffects.Count; idx++)
            {
                StatusEffectData.ProcEffect procEffect = statusEffect.ProcEffects[idx];
                if (CheckProcShouldFire(attachedUnitHandle, statusEffect, procType, procEffect, idx, statusEffectState, matchingTags, triggeredByStatusEffect, triggeredByChunkUnlock, triggeredByBookSelected, worldState, assetLibrary, rng, worldEngine, playerRecordVariableData, allowPlayerProcOnNearDeadUnits))
                {
                    // Player record updates run even when action queueing is suppressed, so
                    // duplicate instances of a status each still count toward records.
                    foreach (PlayerRecordVariableData variableData in procEffect.ProcEffectPlayerRecordUpdates)
                    {
                        // A status on an enemy updates the record of every friendly unit. A status
                        // on a friendly unit updates only that unit's record. Units on any other
                        // team update nothing.
                        if (unitCombatDBRo.GetTeam(attachedUnitHandle) == Team.Enemy)
                        {
                            // Handles a status on an enemy unit that makes the player gain cocoons or other records
                            foreach (EntityHandle friendlyUnitHandle in unitCombatDBRo.GetUnitsOnTeam(Team.Friendly))
                            {
                                PlayerRecordHelper.UpdatePlayerRecord(friendlyUnitHandle, variableData.Guid, worldEngine, worldState, assetLibrary, worldStateChanges, updateQuestProgress: true);
                            }
                        }
                        else if (unitCombatDBRo.GetTeam(attachedUnitHandle) == Team.Friendly)
                        {
                            PlayerRecordHelper.UpdatePlayerRecord(attachedUnitHandle, variableData.Guid, worldEngine, worldState, assetLibrary, worldStateChanges, updateQuestProgress: true);
                        }
                    }

                    // Handle pausing at the beginning of the respective turn for StartX, EndX
                    bool skipsPauseOnActionStatus = unitCombatDBRo.GetSkipsPauseOnAction(attachedUnitHandle);
                    // In the case an attacked unit reflects a status back at the attacker, we don't want to suppress the reflected proc's action

                    if (!suppressActionStackResolve)
                    {
                        // Announces the proc to the world state change list only when this
                        // instance is allowed to queue actions.
                        WorldStateChangeUnitStatusEffectAction worldStateChangeUnitStatusEffectAction = new WorldStateChangeUnitStatusEffectAction(attachedUnitHandle, statusEffectState.ContextTargetUnitEntityHandle, statusEffect, procType, skipsPauseOnActionStatus, procEffect);
                        worldStateChanges.Add(worldStateChangeUnitStatusEffectAction, skipLogging: false);
                    }

                    // "OnHitting" type procs don't actually run until the end of the combat step after the ability hits
                    // So we need to track the proc count as *pending* to ensure it counts as soon as possible, preventing
                    // multiple procs from running for ProcLimitPerCombatXXX within the same combat step in some cases
                    if (procType == ProcType.OnHitting)
                    {
                        // OnHitting actions run later in the combat step, so the count is marked
                        // as pending here. Per-turn and per-encounter limits then see this proc
                        // before the actions run, which stops a second proc in the same step.
                        statusEffectDB.SetPendingProcEffectCount(attachedUnitHandle, statusEffectState, idx);
                    }
                    else
                    {
                        // Every other proc type counts toward the turn immediately, which
                        // CheckProcShouldFire compares against ProcLimitPerCombatTurn.
                        statusEffectDB.IncrementProcEffectCountForTurn(attachedUnitHandle, statusEffectState, idx);
                    }

                    if (firstEffectActivation)
                    {
                        firstEffectActivation = false;
                    }

                    EntityHandle unitCombatZoneEntityHandle = unitCombatDBRo.GetCombatZoneEntityHandle(attachedUnitHandle);

                    // Stays false when the unit has no valid combat zone, so out of combat the
                    // default finish action is used.
                    bool isEnemyTurnPhase = unitCombatZoneEntityHandle.IsValid && combatZoneDBRo.GetTurnPhase(unitCombatZoneEntityHandle).IsEnemyTurn();
                    
                    // Starts as the normal finish action. Only a PauseOnProc effect firing on
                    // OnTurnEnd during an enemy turn phase switches to the enemy end-turn variant.
                    ActionData pauseActionStatus = globalGameData.GetFinishStatusEffectActionData();
                    if (procEffect.PauseOnProc)
                    {
                        if (procType == ProcType.OnTurnEnd && isEnemyTurnPhase)
                        {
                            pauseActionStatus = globalGameData.GetEnemyEndTurnFinishStatusEffectActionData();
                        }
                        else
                        {
                            pauseActionStatus = globalGameData.GetFinishStatusEffectActionData();
                        }
                    }

                    if (!suppressActionStackResolve)
                    {
                        // The unit's current board position is passed along with the caster's
                        // previous and new positions, so the queued actions can use both where the
                        // proc happened and where the caster moved.
                        AddStatusEffectProcToActionStack(attachedUnitHandle, worldState, worldBoardDBRo.GetEntityPosition(attachedUnitHandle), procEffect.GetActionDataList(), pauseActionStatus, statusEffectState, statusEffect, casterUnitPositionPrevious, casterUnitPositionNew, triggeredByAbility, equipmentData);
                    }

                    if (!suppressActionStackResolve && procEffect.CollapseMultiInstanceActions)
                    {
                        // Reported back to ProcAllStatusEffects, which records the status id so
                        // later instances of the same status are suppressed.
                        procDidTriggerActionCollapse = true;
                    }

                }

                // Special case - duration countdown statuses "proc" as a timer on turn start, and update the count 
                // no need to check for the various Proc check cases, since countdowns have no "matching tags" or "chance" filters
                if (procType == ProcType.Countdown && procEffect.ProcType == ProcType.Countdown && statusEffect.IsEffectCountdown)
                {
                    UpdateCountDownEffect(attachedUnitHandle, statusEffectState, worldEngine, worldState, worldStateChanges, assetLibrary);
                }
            }
        }

        /// <summary>
        /// Advances a countdown status by one tick. It removes one stack each time, and when the
        /// last stack goes it adds the status back with a fresh count. Example: a countdown with 3
        /// stacks goes to 2, then 1; on the tick it is read as 1, the instance is removed and the
        /// status is re-added at its max count.
        /// </summary>
        private static void UpdateCountDownEffect(EntityHandle attachedUnitHandle, StatusEffectState statusEffectState, WorldEngine worldEngine, WorldState worldState, WorldStateChanges worldStateChanges, AssetLibrary assetLibrary)
        {
            UnitCombatDB.IReadonly unitCombatDBReadonly = worldState.GetUnitCombatDBRo();
            WorldGenerationDB.IReadonly worldGenerationDbReadonly = worldState.GetWorldGenerationDBRo();
            GlobalGameData globalGameData = assetLibrary.GetOrLoadGlobalGameData();

            // If the stack count is one, we can remove the current one, and spawn a new one
            // This can have no parameters allowing it to proc every turn, or per an attack from the stasis owner
            int statusCounter = statusEffectState.Stacks;

            // Removes one stack from this specific instance handle, so other instances of the same
            // status are untouched.
            if (statusCounter > 0)
            {
                // Remove current instance
                StatusEffectHelper.RemoveStatusEffect(attachedUnitHandle, 1, statusEffectState.StatusDataId, statusEffectState.InstanceHandle, worldEngine, worldState, assetLibrary, worldStateChanges);
            }

            if (statusCounter == 1)
            {
                // adds in the balance factor for effects that proc, factoring in number of units alive on your team and if the balance is factored out
                // E.g, a countdown that normally has 2 stacks, might turn into 3 stacks at the same balance scaling as pulsing damage is.
                
                // spawn a new instance
                int numFriendlyPlayersInCombatZone = unitCombatDBReadonly.GetNumFriendlyPlayersInCombatZone(unitCombatDBReadonly.GetCombatZoneEntityHandle(attachedUnitHandle));
                
                Fix maxCountdownCountPlayerBalanceMultiplier = (Fix)1;
                // The multiplier depends on run difficulty, challenge run and how many friendly
                // players are in the unit's combat zone. It replaces the starting value of 1.
                maxCountdownCountPlayerBalanceMultiplier = DifficultyHelper.GetOpportunityOnAbilityUseMultiplier(assetLibrary, worldGenerationDbReadonly.GetRunDifficultyLevel(), worldGenerationDbReadonly.GetChallengeRunDataGuid(), numFriendlyPlayersInCombatZone);
                int maxCountdownCount = statusEffectState.EffectMaxCountdownCount;
                if (!statusEffectState.EffectCountdownIgnoresBalanceScaling)
                {
                    // factoring in balance when needed
                    maxCountdownCount = (int)FixMath.Floor((Fix)statusEffectState.EffectMaxCountdownCount * maxCountdownCountPlayerBalanceMultiplier);
                }

                // The unit is both source and target of the re-added status, and it receives the
                // scaled count as stacks.
                StatusEffectHelper.AddStatusEffect(attachedUnitHandle, attachedUnitHandle, maxCountdownCount, statusEffectState.StatusDataId, null, worldEngine, worldState, assetLibrary, worldStateChanges);
            }

        }

        // Look through a set of status effects and see if they proc now
        // IMPORTANT: The statusEffectState passed in could refer to an instance of the StatusEffect on the enemy's unit (in this case, a certain if/then might need change)
        private static bool CheckProcShouldFire(EntityHandle attachedUnitHandle, StatusEffectData statusEffectData, ProcType procType, StatusEffectData.ProcEffect procEffect, int procEffectIndex, StatusEffectState statusEffectState, IReadOnlyList<ActionTagData> matchingTags, [CanBeNull] StatusEffectData triggeredByStatusEffect, [CanBeNull] Chunk triggeredByChunkUnlock, [CanBeNull] StageBookData triggeredByBookSelected, WorldState.IReadonly worldStateRo, AssetLibrary assetLibrary, RNG rng, WorldEngine worldEngine, PlayerRecordVariableData playerRecordVariableData = null, bool allowPlayerProcOnNearDeadUnits = false)
        {
            UnitCombatDB.IReadonly unitCombatDbReadonly = worldStateRo.GetUnitCombatDBRo();
            StatusEffectDB.IReadonly statusEffectDbReadonly = worldStateRo.GetStatusEffectDBRo();
            CombatZoneDB.IReadonly combatZoneDBRo = worldStateRo.GetCombatZoneDBRo();
            AbilityDB.IReadonly abilityDbReadonly = worldStateRo.GetAbilityDBRo();

            if (procEffect.ProcType == procType && unitCombatDbReadonly.GetHasEntity(attachedUnitHandle))
            {
                // A source unit that is no longer in the combat DB counts as Team.None, so the
                // near-death check below does not block procs from removed sources.
                Team originalSourceUnitTeam = unitCombatDbReadonly.GetHasEntity(statusEffectState.SourceUnitEntityHandle) ?
                    unitCombatDbReadonly.GetTeam(statusEffectState.SourceUnitEntityHandle) : Team.None;

                // DisallowDuringCombatPreview 
                if (worldEngine.IsDoingCombatPreview && procEffect.DisallowDuringCombatPreview)
                {
                    // Don't let certain procs occur when we're doing combat previews
                    return false;
                }

                // Near Death check
                if (!allowPlayerProcOnNearDeadUnits && unitCombatDbReadonly.GetIsNearDeath(attachedUnitHandle) && originalSourceUnitTeam == Team.Friendly)
                {
                    // Unit is no longer fighting - e.g dead
                    return false;
                }

                // Count Limits Per Turn
                if (procEffect.ProcLimitPerCombatTurn > 0 && statusEffectDbReadonly.GetProcEffectCountForTurn(attachedUnitHandle, statusEffectState, procEffectIndex) >= procEffect.ProcLimitPerCombatTurn)
                {
                    return false;
                }

                // Count Limits Per Encounter
                if (procEffect.ProcLimitPerCombatEncounter > 0 && statusEffectDbReadonly.GetProcEffectCountForEncounter(attachedUnitHandle, statusEffectState, procEffectIndex) >= procEffect.ProcLimitPerCombatEncounter)
                {
                    return false;
                }

                // StatusEffectState Stacks
                if (procEffect.ProcType != ProcType.OnStatusInstanceRemoved && statusEffectState.GetEffectiveStacks(abilityDbReadonly, statusEffectData) <= 0)
                {
                    // Stacks are empty, dangling status effect
                    return false;
                }

                // In the following this function is used for both statusEffectState on the person this status is attached to, and statusEffectState on a triggered status
                // Prioritize inferring the data properties as much as possible, as they are cached before the action is actually executed
                // Use the status instance only when needed

                // PARAM: AttachedHasStatusEffect
                bool attachedMeetsRequirement = true;
                // When no attached-status requirement is set, the flag stays true and the
                // requirement is skipped.
                if (procEffect.TryGetAttachedHasStatusEffect(out StatusEffectData attachedHasStatusEffectData))
                {
                    attachedMeetsRequirement = statusEffectDbReadonly.TryFindStatusEffectInstanceHandle(attachedUnitHandle, attachedHasStatusEffectData.Guid, out _);
                }

                // PARAM: attachedDoesNotHaveStatusEffectDataIds
                    // e.g., ... do something If(not x) ....
                bool attachedMeetsAnyDoesNotHaveRequirement = !StatusEffectHelper.GetHasAnyStatusEffectInstance(attachedUnitHandle, procEffect.AttachedDoesNotHaveStatusEffectDataIds, false, statusEffectDbReadonly);

                // PARAM: SourceHasStatusEffect
                bool sourceMeetsRequirement = true;
                if (procEffect.TryGetSourceHasStatusEffect(out StatusEffectData sourceHasStatusEffectData))
                {
                    // Checked against the status's source unit, which may be on a different team
                    // from the attached unit.
                    sourceMeetsRequirement = statusEffectDbReadonly.TryFindStatusEffectInstanceHandle(statusEffectState.SourceUnitEntityHandle, sourceHasStatusEffectData.Guid, out _);
                }

                // PARAM: sourceDoesNotHaveStatusEffectDataIds
                bool sourceMeetsAnyDoesNotHaveRequirement = !StatusEffectHelper.GetHasAnyStatusEffectInstance(statusEffectState.SourceUnitEntityHandle, procEffect.SourceDoesNotHaveStatusEffectDataIds, false, statusEffectDbReadonly);

                // PARAM: ContextTargetHasStatusEffect
                bool contextTargetMeetsRequirement = true;
                if (procEffect.TryGetContextTargetHasStatusEffect(out StatusEffectData contextTargetHasStatusEffectData))
                {
                    // Uses the context target written by ProcAllStatusEffects, so direct callers
                    // of ProcStatusEffect must set it on the instance first.
                    contextTargetMeetsRequirement = statusEffectDbReadonly.TryFindStatusEffectInstanceHandle(statusEffectState.ContextTargetUnitEntityHandle, contextTargetHasStatusEffectData.Guid, out _);
                }

                // PARAM: ContextTargetDoesNotHaveStatusEffectDataIds
                bool contextTargetMeetsAnyDoesNotHaveRequirement = !StatusEffectHelper.GetHasAnyStatusEffectInstance(statusEffectState.ContextTargetUnitEntityHandle, procEffect.ContextTargetDoesNotHaveStatusEffectDataIds, false, statusEffectDbReadonly);
                // The param status is a requirement only for OnEnemyDied, where the dying context
                // target must not carry it. For other proc types the flag stays true.
                bool meetsMissingParamStatus = true;
                procEffect.TryGetParamStatusEffect(out StatusEffectData paramStatusEffectData);
                if (paramStatusEffectData != null)
                {
                    if (procType == ProcType.OnEnemyDied)
                    {
                        meetsMissingParamStatus = !statusEffectDbReadonly.TryFindStatusEffectInstanceHandle(statusEffectState.ContextTargetUnitEntityHandle, paramStatusEffectData.Guid, out _);
                    }
                }

                // End states & Param checks

                // PARAM: Tags
                // Tag Filtering
                bool matchingTag = StatusEffectHelper.GetPassesTags(procEffect, matchingTags);

                // Passed all checks, allow to generate and execute the action
                if (   attachedMeetsRequirement 
                    && attachedMeetsAnyDoesNotHaveRequirement 
                    && sourceMeetsRequirement 
                    && sourceMeetsAnyDoesNotHaveRequirement 
                    && contextTargetMeetsRequirement 
                    && contextTargetMeetsAnyDoesNotHaveRequirement
                    && meetsMissingParamStatus
                    && matchingTag)
                {
                    // Chance filtering
                    int procChance = procEffect.ChanceToProc;
                    // The roll happens only after every requirement above has passed.
                    int randomValue = rng.Range(0, 100);
                    
                    // if the procChance is not greater than the randomValue, the proc is skipped.
                    if (procChance <= randomValue)
                    {
                        return false;
                    }

                    // ---- Multi-stack proc support

                    if (procType == ProcType.Countdown)
                    {
                        if (statusEffectState.IsCountdownEffect)
                        {
                            bool processStack = false;
                            
                            if (statusEffectState.Stacks == 1)
                            {
                                // Countdown timers always proc when they reach 1
                                processStack = true;
                            }

                            if (processStack)
                            {

                                return true;
                            }
                        }

                        return false;
                    }

                    if (procType == ProcType.OnFirstTurnInCombat)
                    {
                        EntityHandle unitCombatZoneEntityHandle = unitCombatDbReadonly.GetCombatZoneEntityHandle(attachedUnitHandle);
                        bool hasCombatState = combatZoneDBRo.TryGetCombatStateRo(unitCombatZoneEntityHandle, out var combatStateRo);

                        // Fires only on turn 0 of a combat zone other than the one the status was
                        // added in, so a status gained during a fight does not fire its first-turn
                        // effect in that same fight.
                        return unitCombatZoneEntityHandle.IsValid
                            && unitCombatZoneEntityHandle != statusEffectState.CombatZoneWhereAddedHandle  // proc effect wasn't added in the same combat zone
                            && hasCombatState
                            && combatStateRo.GetTurnPhaseStateMachineRo().GetCurrentTurn() == 0;            // we're still on turn index zero
                    }

                    if (procType == ProcType.OnTurnStart ||
                        procType == ProcType.OnTurnEnd)
                    {
                        // If the unit has no valid zone or combat state, the skip cannot be judged
                        // and the check falls through to the later rules, which end in true.
                        if (procEffect.SkipFirstCombatTurn)
                        {
                            // e.g, Storm Cloud should skip first combat turn, but not the rest of them
                            EntityHandle unitCombatZoneEntityHandle = unitCombatDbReadonly.GetCombatZoneEntityHandle(attachedUnitHandle);
                            bool hasCombatState = combatZoneDBRo.TryGetCombatStateRo(unitCombatZoneEntityHandle, out var combatStateRo);

                            if (unitCombatZoneEntityHandle.IsValid && hasCombatState)
                            {
                                // Rejects turn 0 and allows every later turn.
                                return combatStateRo.GetTurnPhaseStateMachineRo().GetCurrentTurn() != 0;
                            }
                        }
                    }

                    if (procType == ProcType.OnStatusEffectOwnerDied)
                    {
                        // Fires only when the unit that died, passed as context target, is the
                        // status's own source.
                        if (statusEffectState.SourceUnitEntityHandle == statusEffectState.ContextTargetUnitEntityHandle)
                        {
                            // Unit with status effect died
                            return true;
                        }

                        return false;
                    }

                    // PARAM: Health Threshold as a percentage 0-100 (OnHealthThreshold)
                    if (procType == ProcType.OnHealthThreshold)
                    {
                        // ParamInt is a percentage. Example: 50 gives 0.5.
                        Fix healthPercentage = Fix.Ratio(procEffect.ParamInt, 100);

                        int unitMaxHealth = UnitCombatDBHelper.GetUnitMaxHealth(attachedUnitHandle, unitCombatDbReadonly);

                        // Both stats are divided by the same max health so they can be compared
                        // against the threshold ratio.
                        Fix unitHealthNew = Fix.Ratio(unitCombatDbReadonly.GetFunctionalStat(attachedUnitHandle, "nJj1wHLS"), unitMaxHealth);
                        Fix unitHealthPrevious = Fix.Ratio(unitCombatDbReadonly.GetFunctionalStat(attachedUnitHandle, "qgVhjeco"), unitMaxHealth);

                        // Fires only when health crosses the threshold downward. Example: with a
                        // threshold of 0.5 and max health 200, going from 110 (0.55) to 90 (0.45)
                        // fires, but going from 90 to 80 does not.
                        if (unitHealthNew < healthPercentage &&
                            unitHealthPrevious >= healthPercentage)
                        {
                            return true;
                        }

                        return false;
                    }

                    // PARAM: settable status effect for on status Added
                    if (procType == ProcType.OnOtherStatusEffectAdded)
                    {
                        // This branch and the OnAttachedAddsStatusEffect branch below use the same
                        // check: the triggering status's Guid must be among the proc effect's
                        // param statuses. Without a triggering status, the proc is rejected.
                        if (triggeredByStatusEffect != null)
                        {
                            using (GenericPools.GetList(out List<StatusEffectData> statusEffectDatas))
                            {
                                if (procEffect.TryGetParamStatusEffects(statusEffectDatas, assetLibrary))
                                {
                                    foreach (StatusEffectData currentStatusEffectData in statusEffectDatas)
                                    {
                                        if (triggeredByStatusEffect.Guid == currentStatusEffectData.Guid)
                                        {
                                            return true;
                                        }
                                    }
                                }
                            }
                        }

                        return false;
                    }

                    // PARAM: settable status effect for on status Added
                    if (procType == ProcType.OnAttachedAddsStatusEffect)
                    {
                        // Same matching as OnOtherStatusEffectAdded, applied to statuses the
                        // attached unit adds.
                        if (triggeredByStatusEffect != null)
                        {
                            using (GenericPools.GetList(out List<StatusEffectData> statusEffectDatas))
                            {
                                if (procEffect.TryGetParamStatusEffects(statusEffectDatas, assetLibrary))
                                {
                                    foreach (StatusEffectData currentStatusEffectData in statusEffectDatas)
                                    {
                                        if (triggeredByStatusEffect.Guid == currentStatusEffectData.Guid)
                                        {
                                            return true;
                                        }
                                    }
                                }
                            }
                        }

                        return false;
                    }

                    // PARAM: Tags on the Chunk data
                    if (procType == ProcType.OnChunkUnlocked)
                    {
                        // With no unlocked chunk supplied, the proc is rejected even when the proc
                        // effect has no tag filter.
                        if (triggeredByChunkUnlock != null)
                        {
                            if (procEffect.GetParamOnChunkUnlockProcTags().IsNullOrEmpty())
                            {
                                // Nothing to filter by, consider proc valid
                                return true;
                            }
                            else
                            {
                                // Passes when any tag on the chunk is in the proc effect's tag
                                // list. A chunk with no tags never passes a non-empty filter.
                                if (!triggeredByChunkUnlock.onChunkUnlockProcTags.IsNullOrEmpty())
                                {
                                    foreach (string chunkachievementTag in triggeredByChunkUnlock.onChunkUnlockProcTags)
                                    {
                                        if (procEffect.GetParamOnChunkUnlockProcTags().Contains(chunkachievementTag))
                                        {
                                            return true;
                                        }
                                    }
                                }
                            }
                        }

                        return false;
                    }

                    // PARAM: Guid id on the Book data
                    if (procType == ProcType.OnBookSelected)
                    {
                        if (triggeredByBookSelected != null)
                        {
                            // The pooled list is filled with the proc effect's param books, and
                            // the proc passes on the first Guid that matches the selected book.
                            using (GenericPools.GetList(out List<StageBookData> stageBookDatas))
                            {
                                if (procEffect.TryGetParamBooks(stageBookDatas, assetLibrary))
                                {
                                    foreach (StageBookData currentStageBookData in stageBookDatas)
                                    {
                                        if (currentStageBookData.Guid == triggeredByBookSelected.Guid)
                                        {
                                            return true;
                                        }
                                    }
                                }
                            }
                        }

                        return false;
                    }

                    if (procType == ProcType.OnPlayerRecordUpdated)
                    {
                        if (playerRecordVariableData != null)
                        {
                            // Fires only for the record variable this proc effect names.
                            return procEffect.PlayerRecordVariableData?.Guid == playerRecordVariableData.Guid;
                        }
                        return false;

                    }


                    // Valid to proc at this point
                    return true;
                }
            }

            // Reached when the proc type does not match or the unit is no longer in the combat DB.
            return false;
        }

        // Rolls crits after relics have been enacted
        private static void CheckAndRollCritForAllPlayerAbilities(WorldEngine worldEngine, WorldState worldState, AssetLibrary assetLibrary, WorldStateChanges worldStateChanges)
        {
            UnitCombatDB.IReadonly unitCombatDBReadonly = worldState.GetUnitCombatDBRo();
            AbilityDB abilityDB = worldState.GetAbilityDB();

            IEnumerable<EntityHandle> playerUnitHandles = unitCombatDBReadonly.GetUnitsOnTeam(Team.Friendly);
            foreach (EntityHandle playerUnitHandle in playerUnitHandles)
            {
                IEnumerable<Handle<AbilityInUse>> abilityInUseHandles = abilityDB.GetAllAbilitiesInUse(playerUnitHandle);

                foreach (var abilityHandle in abilityInUseHandles)
                {
                    AbilityDBHelper.RollCritForAbility(playerUnitHandle, abilityHandle, guaranteeCrit: false, worldEngine, worldState, assetLibrary, worldStateChanges);
                }
            }
        }

        /// <summary>
        /// Advances the turn state machine of one combat zone and runs the work for the new phase.
        /// Nothing happens if the zone has no combat state. The action stack is resolved right
        /// after the phase change is recorded, before any phase-specific work runs. The completion
        /// change is added last, after that work.
        /// </summary>
        private static void AdvanceTurnPhase(WorldEngine worldEngine, WorldState worldState, AssetLibrary assetLibrary, WorldStateChanges worldStateChanges, EntityHandle combatZoneEntityHandle)
        {
            GlobalGameData globalGameData = assetLibrary.GetOrLoadGlobalGameData();
            UnitCombatDB unitCombatDb = worldState.GetUnitCombatDB();
            WorldGenerationDB.IReadonly worldGenerationDbReadonly = worldState.GetWorldGenerationDBRo();
            CombatState combatState = worldState.GetCombatZoneDB().GetCombatState(combatZoneEntityHandle);


            if (combatState != null)
            {
                // The state machine returns the new phase and the turn index, which the phase
                // routines use, for example to clear encounter proc counts on turn 0.
                combatState.turnPhaseStateMachine.AdvanceTurnPhase(out TurnPhase newTurnPhase, out int turnIndex);

                worldStateChanges.Add(new WorldStateChangeAdvanceTurnPhase(combatZoneEntityHandle, newTurnPhase));

                worldEngine.ResolveActionStack(ActionStackResolutionTrigger.AdvanceTurnPhase, worldState, worldStateChanges);

                // Start of player turn
                if (newTurnPhase == TurnPhase.StartPlayerTurn)
                {
                    // Counts and damage trackers are reset before the combat resolution check, so
                    // they apply even when the combat ends here.
                    unitCombatDb.IncrementActionCount();
                    unitCombatDb.ResetDamageDealtToEnemiesThisTurn();

                    // If combat has already resolved, the turn-start work is skipped: no healing,
                    // no cooldown reduction and no resource refresh.
                    bool combatFinished = WorldEngineHelper.CheckForCombatResolution(worldEngine, worldState, assetLibrary, worldStateChanges, checkWaves: false);

                    if (!combatFinished)
                    {
                        ExecuteTurnPhaseStartPlayerTurn(worldEngine, worldState, assetLibrary, worldStateChanges, combatZoneEntityHandle, turnIndex);
                    }
                }
                else if (newTurnPhase == TurnPhase.EndPlayerTurn)
                {
                    Log.Info(LogGroups.Gameflow, "Advance turn", LogOptions.Summary);
                    
                    // sent analytics to track averages for damage dealt to enemies per battle turn
                    if (worldGenerationDbReadonly.GetIsRankedRun())
                    {
                        // Dead friendly units are included, so the unit count is the party size
                        // and not only the survivors.
                        using (GenericPools.GetList(out List<EntityHandle> friendlyUnits, unitCombatDb.GetUnitsInCombatZoneIncludingDead(combatZoneEntityHandle, Team.Friendly)))
                        {
                            AnalyticsHelper.TrackDamageDealtToEnemiesPerTurn(worldState, worldEngine, friendlyUnits.Count, assetLibrary);
                        }
                    }
                }
                else if (newTurnPhase == TurnPhase.StartEnemyTurn)
                {
                    ExecuteTurnPhaseStartEnemyTurn(turnIndex, worldEngine, worldState, assetLibrary, worldStateChanges, combatZoneEntityHandle);
                }
                else if (newTurnPhase == TurnPhase.EnemyTurn)
                {
                    ExecuteTurnPhaseEnemyTurn(turnIndex, worldEngine, worldState, assetLibrary, worldStateChanges, combatZoneEntityHandle, globalGameData);
                }

                worldStateChanges.Add(new WorldStateChangeAdvanceTurnPhaseComplete(newTurnPhase));
            }
        }

        /// <summary>
        /// Runs the start of the player's turn in a zone, in order: heal every unit, activate
        /// respawn orbs if no friendly unit is alive, reduce cooldowns and count turns, advance
        /// pickup turn counts, reset proc counts and ended-turn flags, then refresh resources.
        /// </summary>
        private static void ExecuteTurnPhaseStartPlayerTurn(WorldEngine worldEngine, WorldState worldState, AssetLibrary assetLibrary, WorldStateChanges worldStateChanges, EntityHandle combatZoneEntityHandle, int turnIndex)
        {
            UnitCombatDB unitCombatDB = worldState.GetUnitCombatDB();
            PickupDB pickupDB = worldState.GetPickupDB();
            StatusEffectDB statusEffectDB = worldState.GetStatusEffectDB();
            UnitResourceDB unitResourceDB = worldState.GetUnitResourceDB();
            CombatZoneDB.IReadonly combatZoneDBReadonly = worldState.GetCombatZoneDBRo();

            // Heal all units in the combat zone
            foreach (EntityHandle entityHandle in unitCombatDB.GetUnitsInCombatZone(combatZoneEntityHandle, Team.None))
            {
                // Each unit's heal amount is its own functional stat, so units with a value of 0
                // receive a zero heal.
                int entityHealAmount = unitCombatDB.GetFunctionalStat(entityHandle, "SgbJbG2n");

                PlayerRecordUpdateParameters playerRecordUpdateParameters = new PlayerRecordUpdateParameters(worldEngine, worldState, assetLibrary, setShouldUpdateRecord: true);
                DamageHelper.ApplyHeal(DamageHelper.GetHeal(entityHealAmount, casterEntityHandle: null, targetEntityHandle: entityHandle, worldState), EntityHandle.InvalidEntity, entityHandle, null, null, null, null, null, playerRecordUpdateParameters, GameplayChangeContext.StartOfCombatTurn, worldEngine, worldState, assetLibrary, worldStateChanges, out _, false, false);
            }
            // Counted after the heals, so a unit the heal keeps alive counts toward this total.
            int oldAliveUnitsCount = WorldEngineHelper.CountAliveUnitsInCombatZone(combatZoneEntityHandle, Team.Friendly, unitCombatDB, out _);

            // Respawn orbs activate only when no friendly unit in the zone is alive at this point.
            if (oldAliveUnitsCount == 0)
            {
                RespawnOrbHelper.ActivateAllRespawnOrbs(combatZoneEntityHandle, worldEngine, worldState, assetLibrary, worldStateChanges);
            }

            foreach (EntityHandle unitHandle in unitCombatDB.GetUnitsInCombatZone(combatZoneEntityHandle, Team.Friendly))
            {
                // Cooldowns go down by exactly one turn for each friendly unit.
                AbilityDBHelper.ReduceCooldownForAllAbilities(unitHandle, turnCountToReduce: 1, worldEngine, worldState, assetLibrary, worldStateChanges);
                // Capture Total Turns
                PlayerRecordHelper.IncrementPlayerRecord(unitHandle, "Rdo9OtzA", 1, worldEngine, worldState, assetLibrary, worldStateChanges);
            }

            IncrementPickupTurnCounts(combatZoneEntityHandle, pickupDB);

            // On turn start resource refresh
            foreach (EntityHandle unitHandle in unitCombatDB.GetUnitsInCombatZone(combatZoneEntityHandle, Team.Friendly))
            {
                // Encounter counts are cleared only on the first turn, so
                // ProcLimitPerCombatEncounter spans the whole fight, while turn counts are cleared
                // every player turn.
                if (turnIndex == 0)
                {
                    statusEffectDB.ClearProcEffectCountsForEncounter(unitHandle);
                }
                statusEffectDB.ClearProcEffectCountsForTurn(unitHandle);
                // Marks each friendly unit as not having ended its turn yet.
                unitCombatDB.SetHasEndedTurnState(unitHandle, false);
            }

            // Resources refresh after all the earlier steps, so it is the last thing done at the
            // start of the player's turn.
            RefreshResourcesOnTurnStart(combatZoneEntityHandle, Team.Friendly, unitCombatDB, unitResourceDB, combatZoneDBReadonly, worldStateChanges);
        }

        /// <summary>
        /// At the end of the player's turn, sets mana to empty for each friendly unit in the zone,
        /// with the end-of-combat-turn context.
        /// </summary>
        private static void ExecuteTurnPhaseEndPlayerTurnFinished(WorldState worldState, EntityHandle combatZoneEntityHandle, WorldStateChanges worldStateChanges)
        {
            UnitCombatDB unitCombatDB = worldState.GetUnitCombatDB();
            UnitResourceDB unitResourceDB = worldState.GetUnitResourceDB();

            foreach (EntityHandle unitHandle in unitCombatDB.GetUnitsInCombatZone(combatZoneEntityHandle, Team.Friendly))
            {
                WorldEngineHelper.SetManaToEmpty(unitHandle, GameplayChangeContext.EndOfCombatTurn, unitResourceDB, worldStateChanges);
            }
        }
    }
}
