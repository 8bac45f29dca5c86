/*
 * Keeps one corruption value in the unit combat database, not one per unit, and turns it into
 * blight. Each blight level adds its step to a running threshold, and when that threshold equals
 * the current corruption, one random effect of that level is chosen, its index is recorded on the
 * combat zone, and its status effects and enemy spawns are applied. The recorded index list is the
 * state the other methods share: GetActiveBlightEffects pairs its i-th entry with the i-th level,
 * so units spawned later and the status-effect queries replay the same effects. The threshold
 * queries walk the same running sums, and the ground-gunk checks read living gunk enemies and
 * their current ability intent.
 */
using System.Collections.Generic;
using FlatBuffers;
using FixedPointy;
using LansaLix.Ares;
using LansaLix.Ares.SharedSOs;
using LansaLix.Ares.SharedSOs.WorldGen;
using LansaLix;
using LansaLix.SharedDataLoader;
using LansaLix.Logging;
using System;
using System.Collections;
using UnityEngine;

namespace LansaLix.Ares
{
    public static class BlightHelper
    {
        /// <summary>
        /// Negative increments are allowed; the sum is clamped at zero before SetCorruption, so the
        /// assert there does not fire. For example, prior 3 with incr -5 passes 0.
        /// </summary>
        public static void IncrementCorruption(int incr, UnitCombatDB unitCombatDb, WorldStateChanges worldStateChanges)
        {
            int priorCorruption = unitCombatDb.GetCorruption();
            SetCorruption(Math.Max(0, priorCorruption + incr), unitCombatDb, worldStateChanges);
        }
        public static void SetCorruption(int corruptionNew, UnitCombatDB unitCombatDb, WorldStateChanges worldStateChanges)
        {
            int corruptionPrevious = unitCombatDb.GetCorruption();
            // The assert only logs a negative input; the clamp below still keeps the stored value
            // non-negative.
            Log.Assert(LogGroups.Gameplay, corruptionNew >= 0, $"SetCorruption expected non-negative value {corruptionNew}");

            corruptionNew = Math.Max(0, corruptionNew);
            Log.Info(LogGroups.Gameplay, $"SetCorruption: old {corruptionPrevious}, new {corruptionNew}");
            unitCombatDb.SetCorruption(corruptionNew);
            // A change record is added on every call, even when the new value equals the old one.
            worldStateChanges.Add(new WorldStateChangeCorruptionUpdated(corruptionNew), skipLogging: false);
        }

        /// <summary>
        /// Returns false for a missing entity, a non-unit entity, or a unit whose UnitData cannot
        /// be resolved; otherwise it returns the data's gunk flag.
        /// </summary>
        public static bool IsGroundGunk(
            EntityHandle entityHandle,
            WorldState.IReadonly worldStateRo,
            AssetLibrary assetLibrary)
        {
            var scriptableObjectDbRo = worldStateRo.GetScriptableObjectDBRo();
            var entityDbRo = worldStateRo.GetEntityDBRo();
            if (!entityDbRo.GetHasEntity(entityHandle) ||
                entityDbRo.GetEntityType(entityHandle) != EntityType.Unit)
            {
                return false;
            }
            UnitData unitData;
            if (!CombatEngineHelper.TryGetUnitData(entityHandle, scriptableObjectDbRo, assetLibrary, out unitData))
            {
                return false;
            }
            return unitData.IsGroundGunk;
        }

        /// <summary>
        /// Starts from the run configuration's blight data for the current tier. A non-empty
        /// override guid on the combat zone replaces it only if the asset library resolves it; a
        /// guid that fails to resolve falls back to the tier data.
        /// </summary>
        public static BlightData GetBlightDataForEncounter(EntityHandle combatZoneHandle, CombatZoneDB.IReadonly combatZoneDbRo, WorldGenerationDB.IReadonly worldGenerationDbRo, LansaLix.SharedDataLoader.AssetLibrary assetLibrary)
        {
            var runConfigData = WorldGenerationHelper.CurrentRunConfigurationData(worldGenerationDbRo, assetLibrary.GetOrLoadGlobalGameData());
            int currentTier = worldGenerationDbRo.GetCurrentTier();
            var runBlightData = runConfigData.GetDifficultyScalingDataForTier(currentTier).BlightData;
            var stageDataGuid = worldGenerationDbRo.GetStageGuid();
            var blightDataOverrideGuid = combatZoneDbRo.GetBlightDataGuid(combatZoneHandle);
            if (!string.IsNullOrEmpty(blightDataOverrideGuid) && assetLibrary.TryGetData<BlightData>(blightDataOverrideGuid, out var encounterBlightData))
            {
                runBlightData = encounterBlightData;
            }

            return runBlightData;
        }

        /// <summary>
        /// Meant to be called once per turn: it fires at most one blight level, and only when
        /// corruption lands exactly on a level's running threshold.
        /// </summary>
        public static void ApplyBlightIfNecessary(EntityHandle combatZoneHandle, int turnIndex, WorldEngine worldEngine, WorldState worldState, AssetLibrary assetLibrary, WorldStateChanges worldStateChanges)
        {
            var combatZoneDb = worldState.GetCombatZoneDB();
            var unitCombatDbRo = worldState.GetUnitCombatDBRo();
            var worldBoardDbRo = worldState.GetWorldBoardDBRo();
            var worldGenerationDbRo = worldState.GetWorldGenerationDBRo();
            var scriptableObjectDbRo = worldState.GetScriptableObjectDBRo();
            var rnd = worldState.GetRNG();
            // The reseed uses the turn index and runs before TryGetRandomElement draws from rnd
            // below.
            RunStabilizationHelper.Reseed(RunStabilizationHelper.ReseedContext.Gameplay, turnIndex, EntityHandle.InvalidEntity, EntityHandle.InvalidEntity, worldState, assetLibrary);

            // Unranked runs filter at rank 0, so a rank-filtered spawn appears there only if its
            // inclusive range contains 0.
            int rankForFiltering = worldGenerationDbRo.GetIsRankedRun() ? worldGenerationDbRo.GetRunDifficultyLevel() : 0;
            var blightData = GetBlightDataForEncounter(combatZoneHandle, combatZoneDb, worldGenerationDbRo, assetLibrary);

            int unitCorruption = unitCombatDbRo.GetCorruption();
            int currentTurnIndex = GetCurrentTurnIndex(combatZoneHandle, combatZoneDb);

            // Thresholds are running sums of each level's step. With steps 5, 3 and 4 the
            // thresholds are 5, 8 and 12, so corruption 8 selects the second level. Only equality
            // matches, so corruption that skips a threshold (7 to 9) does not fire that level
            // here.
            int currentBlight = 0;
            foreach (BlightLevelData blightLevelData in blightData.BlightLevelData)
            {
                currentBlight += blightLevelData.CorruptionToApplyRelativeToPreviousBlight;
                if (currentBlight != unitCorruption)
                {
                    continue;
                }

                // When the level yields no effect, -1 is recorded instead. This keeps the index
                // list aligned position by position with the levels, and GetActiveBlightEffects
                // skips negative entries.
                if (blightLevelData.PossibleEffects.TryGetRandomElement(rnd, out var blightEffect, out var blightEffectIndex))
                {
                    // The index is stored rather than the effect, so later readers resolve it
                    // against the same level's PossibleEffects.
                    combatZoneDb.AddBlightEffectIndex(combatZoneHandle, blightEffectIndex);

                    var combatZonePosition = worldBoardDbRo.GetEntityPosition(combatZoneHandle);
                    var combatZoneFenceRadius = combatZoneDb.GetFenceRadius(combatZoneHandle);
                    var chunkFenceEntityHandle = ChunkHelper.ChunkContainingPosition(
                        combatZonePosition,
                        worldGenerationDbRo,
                        worldBoardDbRo,
                        scriptableObjectDbRo,
                        assetLibrary);
                    // The layer of the chunk holding the zone's position is passed as the spawn
                    // height to every spawned unit.
                    int chunkHeight = worldGenerationDbRo.GetChunkLayerRelativeToStageStart(chunkFenceEntityHandle);

                    foreach (var statusEffectStackPair in blightEffect.StatusEffectsToApplyToPlayers)
                    {
                        // Each status entry is applied to every friendly unit currently in the
                        // zone, with InvalidEntity as the source entity.
                        var friendlyUnits = unitCombatDbRo.GetUnitsInCombatZone(combatZoneHandle, Team.Friendly);
                        foreach (var unit in friendlyUnits)
                        {
                            StatusEffectHelper.AddStatusEffect(
                                EntityHandle.InvalidEntity,
                                unit,
                                statusEffectStackPair.Stacks,
                                currentTurnIndex,
                                combatZoneHandle,
                                statusEffectStackPair.StatusEffectData,
                                null,
                                worldEngine,
                                worldState,
                                assetLibrary,
                                worldStateChanges);
                        }
                    }

                    // This mirrors the friendly loop, applying each enemy entry to every enemy
                    // unit in the zone.
                    foreach (var statusEffectStackPair in blightEffect.StatusEffectsToApplyToEnemies)
                    {
                        var enemies = unitCombatDbRo.GetUnitsInCombatZone(combatZoneHandle, Team.Enemy);
                        foreach (var unit in enemies)
                        {
                            StatusEffectHelper.AddStatusEffect(
                                EntityHandle.InvalidEntity,
                                unit,
                                statusEffectStackPair.Stacks,
                                currentTurnIndex,
                                combatZoneHandle,
                                statusEffectStackPair.StatusEffectData,
                                null,
                                worldEngine,
                                worldState,
                                assetLibrary,
                                worldStateChanges);
                        }
                    }

                    // A unit spawns when it has no rank filter or when rankForFiltering lies
                    // within minRank..maxRank inclusive. Spawns go to the Enemy team at the zone's
                    // position.
                    foreach (var unitData in blightEffect.UnitsToSpawn)
                    {
                        if (!unitData.rankFilter.filterByRank ||
                            (rankForFiltering >= unitData.rankFilter.minRank && rankForFiltering <= unitData.rankFilter.maxRank))
                        {
                            SpawnUnitHelper.SpawnUnitOrSwappedUnits(
                                combatZonePosition,
                                combatZonePosition,
                                Fix.Zero,
                                Team.Enemy,
                                unitData.enemyUnitDataId,
                                true,
                                CombatEncounterEnemyScalingModel.GeneralEnemy,
                                chunkHeight,
                                -1,
                                false,
                                false,
                                false,
                                false,
                                worldEngine,
                                worldState,
                                assetLibrary,
                                worldStateChanges,
                                false);
                        }
                    }

                    // Assume for now we'll only ever apply one blight per turn.
                    return;
                }

                // corruption matched, but no blight effect should be applied for this encounter
                combatZoneDb.AddBlightEffectIndex(combatZoneHandle, -1);
                return;
            }
        }

        /// <summary>
        /// Scans units in the order given and returns the X of the targeting parameter at the
        /// dynamic targeting index of the first live, already spawned blight unit whose intent
        /// ability resolves and whose index is in range. It returns zero when none qualifies.
        /// </summary>
        public static Fix GetInverseCombatZoneBlightRadius(IEnumerable<EntityHandle> combatUnits, WorldState.IReadonly worldStateRo, AssetLibrary assetLibrary)
        {
            var unitCombatDbRo = worldStateRo.GetUnitCombatDBRo();
            var aiActionIntentDbRo = worldStateRo.GetAIActionIntentDBRo();
            var scriptableObjectDbRo = worldStateRo.GetScriptableObjectDBRo();
            foreach (var combatUnitHandle in combatUnits)
            {
                // A unit is skipped when its data is missing, it is not a combat-zone blight, it
                // is dead, or it is still pre-spawned.
                if (!CombatEngineHelper.TryGetUnitData(combatUnitHandle, scriptableObjectDbRo, assetLibrary, out var unitData) ||
                    !unitData.IsCombatZoneBlight ||
                    unitCombatDbRo.GetIsDead(combatUnitHandle) ||
                    unitCombatDbRo.IsPreSpawned(combatUnitHandle))
                {
                    continue;
                }

                var abilityId = aiActionIntentDbRo.GetIntentAbilityId(combatUnitHandle);
                if (!string.IsNullOrEmpty(abilityId) && assetLibrary.TryGetData<AbilityData>(abilityId, out var abilityData))
                {
                    var dynamicTargetingIndex = unitCombatDbRo.GetDynamicTargetingIndex(combatUnitHandle);
                    var targetingParams = abilityData.GetTargetInfo().GetTargetingParamsFixVec2();
                    // Index 0 is excluded. With three parameters, index 2 returns params[2].X, and
                    // a unit whose index fails this check lets the loop move on to the next unit.
                    if (dynamicTargetingIndex > 0 && dynamicTargetingIndex < targetingParams.Count)
                    {
                        return targetingParams[dynamicTargetingIndex].X;
                    }
                }
            }

            return Fix.Zero;
        }

        /// <summary>
        /// Replays every recorded effect of the zone onto one unit, choosing the enemy or the
        /// player lists by its team. Units of any other team receive nothing, and an invalid zone
        /// handle does nothing.
        /// </summary>
        public static void ApplyBlightToNewlySpawnedUnit(EntityHandle unitHandle, EntityHandle combatZoneHandle, WorldEngine worldEngine, WorldState worldState, AssetLibrary assetLibrary, WorldStateChanges worldStateChanges)
        {
            if (combatZoneHandle.IsInvalid)
            {
                return;
            }

            var combatZoneDbRo = worldState.GetCombatZoneDBRo();
            var unitCombatDbRo = worldState.GetUnitCombatDBRo();
            var worldGenerationDbRo = worldState.GetWorldGenerationDBRo();

            // The pooled list is returned when the using scope ends with the method.
            using var activeBlightEffectsHandle = GenericPools.GetList<BlightEffect>(out var activeBlightEffectsList);
            GetActiveBlightEffects(combatZoneHandle, combatZoneDbRo, unitCombatDbRo, worldGenerationDbRo, assetLibrary, activeBlightEffectsList);

            // A zone without combat state yields turn 0, which is then stamped on the added status
            // effects.
            int currentTurnIndex = GetCurrentTurnIndex(combatZoneHandle, combatZoneDbRo);
            foreach (var blightEffect in activeBlightEffectsList)
            {
                if (unitCombatDbRo.GetTeam(unitHandle) == Team.Enemy)
                {
                    foreach (var statusEffectStackPair in blightEffect.StatusEffectsToApplyToEnemies)
                    {
                        StatusEffectHelper.AddStatusEffect(
                            EntityHandle.InvalidEntity,
                            unitHandle,
                            statusEffectStackPair.Stacks,
                            currentTurnIndex,
                            combatZoneHandle,
                            statusEffectStackPair.StatusEffectData,
                            null,
                            worldEngine,
                            worldState,
                            assetLibrary,
                            worldStateChanges);
                    }
                }
                else if (unitCombatDbRo.GetTeam(unitHandle) == Team.Friendly)
                {
                    foreach (var statusEffectStackPair in blightEffect.StatusEffectsToApplyToPlayers)
                    {
                        StatusEffectHelper.AddStatusEffect(
                            EntityHandle.InvalidEntity,
                            unitHandle,
                            statusEffectStackPair.Stacks,
                            currentTurnIndex,
                            combatZoneHandle,
                            statusEffectStackPair.StatusEffectData,
                            null,
                            worldEngine,
                            worldState,
                            assetLibrary,
                            worldStateChanges);
                    }
                }
            }
        }

        /// <summary>
        /// Appends to results without clearing it. Recorded indices [2, -1, 0] over three levels
        /// give effect 2 of level 0 and effect 0 of level 2. Entries beyond the level count,
        /// negative entries, and out-of-range indices add nothing.
        /// </summary>
        public static void GetActiveBlightEffects(EntityHandle combatZoneHandle, CombatZoneDB.IReadonly combatZoneDbRo, UnitCombatDB.IReadonly unitCombatDbRo, WorldGenerationDB.IReadonly worldGenerationDbRo, AssetLibrary assetLibrary, List<BlightEffect> results)
        {
            if (combatZoneHandle.IsInvalid)
            {
                return;
            }

            var blightData = GetBlightDataForEncounter(combatZoneHandle, combatZoneDbRo, worldGenerationDbRo, assetLibrary);
            var blightEffectIndices = combatZoneDbRo.GetBlightEffectIndices(combatZoneHandle);
            for (int iIndex = 0; iIndex < blightEffectIndices.Count; iIndex++)
            {
                if (iIndex < blightData.BlightLevelData.Count)
                {
                    int blightEffectIndex = blightEffectIndices[iIndex];
                    if (blightEffectIndex >= 0 && blightEffectIndex < blightData.BlightLevelData[iIndex].PossibleEffects.Count)
                    {
                        var blightEffect = blightData.BlightLevelData[iIndex].PossibleEffects[blightEffectIndex];
                        results.Add(blightEffect);
                    }
                }
            }
        }

        /// <summary>
        /// Flattens the player-side status entries of every active effect into results, appending
        /// after any existing items.
        /// </summary>
        public static void GetBlightStatusEffectsAppliedToPlayers(EntityHandle combatZoneHandle, CombatZoneDB.IReadonly combatZoneDbRo, UnitCombatDB.IReadonly unitCombatDbRo, WorldGenerationDB.IReadonly worldGenerationDbRo, AssetLibrary assetLibrary, List<StatusEffectStackPair> results)
        {
            using var activeBlightEffectsHandle = GenericPools.GetList<BlightEffect>(out var activeBlightEffectsList);
            GetActiveBlightEffects(combatZoneHandle, combatZoneDbRo, unitCombatDbRo, worldGenerationDbRo, assetLibrary, activeBlightEffectsList);

            foreach (var blightEffect in activeBlightEffectsList)
            {
                results.AddRange(blightEffect.StatusEffectsToApplyToPlayers);
            }
        }

        /// <summary>
        /// Same as the player variant but collects the enemy-side entries.
        /// </summary>
        public static void GetBlightStatusEffectsAppliedToEnemies(EntityHandle combatZoneHandle, CombatZoneDB.IReadonly combatZoneDbRo, UnitCombatDB.IReadonly unitCombatDbRo, WorldGenerationDB.IReadonly worldGenerationDbRo, AssetLibrary assetLibrary, List<StatusEffectStackPair> results)
        {
            using var activeBlightEffectsHandle = GenericPools.GetList<BlightEffect>(out var activeBlightEffectsList);
            GetActiveBlightEffects(combatZoneHandle, combatZoneDbRo, unitCombatDbRo, worldGenerationDbRo, assetLibrary, activeBlightEffectsList);

            foreach (var blightEffect in activeBlightEffectsList)
            {
                results.AddRange(blightEffect.StatusEffectsToApplyToEnemies);
            }
        }

        /// <summary>
        /// The unit is used only to find its combat zone. Outside a zone the result is 0.
        /// </summary>
        public static int RelativeCorruptionToNextBlight(EntityHandle unitHandle, UnitCombatDB.IReadonly unitCombatDbRo, CombatZoneDB.IReadonly combatZoneDbRo, WorldGenerationDB.IReadonly worldGenerationDbRo, AssetLibrary assetLibrary)
        {
            var combatZoneEntityHandle = unitCombatDbRo.GetCombatZoneEntityHandle(unitHandle);
            if (combatZoneEntityHandle.IsInvalid)
            {
                return 0;
            }

            int unitCorruption = unitCombatDbRo.GetCorruption();
            var blightData = GetBlightDataForEncounter(combatZoneEntityHandle, combatZoneDbRo, worldGenerationDbRo, assetLibrary);

            int currentBlight = 0;
            // Returns the step of the first level whose running threshold exceeds corruption, not
            // the amount still missing. With thresholds 5, 8 and 12, corruption 6 returns 3, and
            // corruption 12 or more returns 0.
            foreach (var blightLevelData in blightData.BlightLevelData)
            {
                currentBlight += blightLevelData.CorruptionToApplyRelativeToPreviousBlight;
                if (currentBlight > unitCorruption)
                {
                    return blightLevelData.CorruptionToApplyRelativeToPreviousBlight;
                }
            }

            return 0;
        }

        /// <summary>
        /// True when any living enemy-team gunk unit has a resolvable intent ability whose
        /// targeting, checked from that unit's intent anchor, contains the entity.
        /// </summary>
        public static bool UnitIsInGroundGunk(
            EntityHandle entityHandle,
            WorldState.IReadonly worldStateRo,
            AssetLibrary assetLibrary)
        {
            var unitCombatDbRo = worldStateRo.GetUnitCombatDBRo();
            var aiActionIntentDbRo = worldStateRo.GetAIActionIntentDBRo();
            
            var unitsOnTeam = unitCombatDbRo.GetUnitsOnTeam(Team.Enemy);
            foreach (var otherUnitHandle in unitsOnTeam)
            {
                // A unit is skipped when it is dead, is not gunk, has no intent, or has an intent
                // ability id the library cannot resolve.
                if (unitCombatDbRo.GetIsDead(otherUnitHandle) ||
                    !IsGroundGunk(otherUnitHandle, worldStateRo, assetLibrary) ||
                    !aiActionIntentDbRo.TryGetIntent(
                        otherUnitHandle,
                        out _, out _, out _,
                        out var abilityId,
                        out var anchorPosition,
                        out _,
                        out _, out _, out _) ||
                    !assetLibrary.TryGetData<AbilityData>(abilityId, out var abilityData))
                {
                    continue;
                }

                if (TargetSelector.ContainsTarget(
                        otherUnitHandle, Team.Enemy,
                        entityHandle,
                        abilityData.GetTargetInfo(),
                        false,
                        anchorPosition,
                        out _,
                        worldStateRo))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Returns the running threshold of the last level already reached, taken just before the
        /// first threshold that exceeds corruption. Outside a combat zone the result is 0.
        /// </summary>
        public static int TotalCorruptionToCurrentBlight(EntityHandle unitHandle, UnitCombatDB.IReadonly unitCombatDbRo, CombatZoneDB.IReadonly combatZoneDbRo, WorldGenerationDB.IReadonly worldGenerationDbRo, AssetLibrary assetLibrary)
        {
            var combatZoneEntityHandle = unitCombatDbRo.GetCombatZoneEntityHandle(unitHandle);
            if (combatZoneEntityHandle.IsInvalid)
            {
                return 0;
            }

            int unitCorruption = unitCombatDbRo.GetCorruption();
            var blightData = GetBlightDataForEncounter(combatZoneEntityHandle, combatZoneDbRo, worldGenerationDbRo, assetLibrary);

            int corruptionThreshold = 0;
            foreach (var blightLevelData in blightData.BlightLevelData)
            {
                // cachedCorruption holds the previous threshold. With thresholds 5, 8 and 12,
                // corruption 9 returns 8 and corruption 3 returns 0. Corruption of 12 or more also
                // returns 0, because no threshold exceeds it.
                int cachedCorruption = corruptionThreshold;
                corruptionThreshold += blightLevelData.CorruptionToApplyRelativeToPreviousBlight;
                if (corruptionThreshold > unitCorruption)
                {
                    return cachedCorruption;
                }
            }

            return 0;
        }

        /// <summary>
        /// Reads the current turn from the zone's turn-phase state machine and returns 0 when the
        /// zone has no combat state.
        /// </summary>
        private static int GetCurrentTurnIndex(EntityHandle combatZoneHandle, CombatZoneDB.IReadonly combatZoneDbRo)
        {
            if (!combatZoneDbRo.TryGetCombatStateRo(combatZoneHandle, out var combatStateRo))
            {
                return 0;
            }

            var turnPhaseStateMachineRo = combatStateRo.GetTurnPhaseStateMachineRo();
            return turnPhaseStateMachineRo.GetCurrentTurn();
        }
    }
}
