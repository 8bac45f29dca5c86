/*
 * Turns a run's difficulty level into gameplay effects by reading the ranked tier table in the
 * global game data. Tier lookups scan that table for the highest StartingThreshold the level
 * reaches. The chosen tiers then supply the status effects put on enemies and on a team's combat
 * zone, the boss affix and suffix buffs, and the balance multipliers; where a challenge run's data
 * is found, it takes precedence over the tier's. At the end of a run, each player outside the hub
 * and intro stage gets a win or loss stat and, on victory, a new ranked difficulty stat from
 * GetNextRankLevel. Ranked difficulty is stored per party size, through the stat that
 * StatDataGuids.GetRankedDifficultyStat picks for a player count.
 */
using System;
using System.Collections.Generic;
using FixedPointy;
using LansaLix.Ares.SharedSOs;
using LansaLix.Ares.WorldGenRuntime;
using LansaLix.SharedDataLoader;
using UnityEngine;

namespace LansaLix.Ares
{
    public static class DifficultyHelper
    {
        public const int DefaultRankedDifficultyLevel = 0;
        public const int MaxUnrankedDifficultyLevel = 1000;
        public const int DefaultUnrankedDifficultyLevel = 1000; // Should be equal to Max level, so a run with no difficulty defined will be the highest-intensity.
        public const string NeedlessDifficultyLevelDataGuid = "VWfNmM1H";
        public const string EasyModeChallengeRunDataGuid = "K7Lj5nIH";

        /// <summary>
        /// Reads the run difficulty from world generation state and applies each enemy status
        /// effect that level yields, but only those whose scaling-model filter accepts this enemy's
        /// scaling model. Each effect uses the entity as both source and target and is placed in
        /// its combat zone. Nothing is added when the level reaches no tier.
        /// </summary>
        public static void AddEnemyDifficultyStatusEffects(EntityHandle entityHandle, WorldEngine worldEngine, WorldState worldState, AssetLibrary assetLibrary, WorldStateChanges worldStateChanges)
        {
            var globalGameData = assetLibrary.GetOrLoadGlobalGameData();
            var unitCombatDbRO = worldState.GetUnitCombatDBRo();
            var combatZoneEntityHandle = unitCombatDbRO.GetCombatZoneEntityHandle(entityHandle);
            var runDifficultyLevel = worldState.GetWorldGenerationDBRo().GetRunDifficultyLevel();

            // The list comes from a pool and is scoped to this using block, so it must not be kept
            // past it.
            using (GenericPools.GetList(out List<EnemyLevelStatusEffectData> statusEffects))
            {
                if (DifficultyHelper.TryGetEnemyStatusEffectDataForDifficultyLevel(globalGameData, runDifficultyLevel, statusEffects))
                {
                    foreach (var enemyLevelStatusEffectData in statusEffects)
                    {
                        // Only add if passes the enemy scaling model filter
                        if (StageMutatorHelper.ShouldApplyToEnemyScale(unitCombatDbRO.GetScalingModel(entityHandle), enemyLevelStatusEffectData.StageMutatorEnemyScalingModelFilter))
                        {
                            StatusEffectHelper.AddStatusEffect(entityHandle, entityHandle, 1, 0, combatZoneEntityHandle, enemyLevelStatusEffectData.StatusEffectData, null, worldEngine, worldState, assetLibrary, worldStateChanges, true);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Unlike the enemy path, no scaling-model filter applies: every effect returned for the
        /// run difficulty is added, with the entity as source and target, to the entity's combat
        /// zone.
        /// </summary>
        public static void UpdateTeamDifficultyLevelScaling(EntityHandle entityHandle, WorldEngine worldEngine, WorldState worldState, AssetLibrary assetLibrary, WorldStateChanges worldStateChanges)
        {
            var unitCombatDbRO = worldState.GetUnitCombatDBRo();
            var globalGameData = assetLibrary.GetOrLoadGlobalGameData();
            var worldGenerationDb = worldState.GetWorldGenerationDB();

            using (GenericPools.GetList(out List<StatusEffectData> statusEffects))
            {
                if (DifficultyHelper.TryGetTeamStatusEffectsForDifficultyLevel(globalGameData, worldGenerationDb.GetRunDifficultyLevel(), statusEffects))
                {
                    foreach (var statusEffect in statusEffects)
                    {
                        var combatZoneEntityHandle = unitCombatDbRO.GetCombatZoneEntityHandle(entityHandle);

                        // Add to the combat zone so that other allies / enemies pick it up
                        StatusEffectHelper.AddStatusEffect(entityHandle, entityHandle, 1, 0, combatZoneEntityHandle, statusEffect, null, worldEngine, worldState, assetLibrary, worldStateChanges, false);
                    }
                    return;
                }
            }
        }

        /// <summary>
        /// Returns the tier with the highest StartingThreshold that difficultyLevel reaches, and
        /// its index through foundCoarseLevel. Example with thresholds [0, 100, 250] and level 180:
        /// index 1 passes (100 &gt; 0), index 2 fails (180 &lt; 250), so tier 1 is returned. The
        /// table need not be sorted, because the scan compares thresholds rather than positions.
        /// </summary>
        public static DifficultyTierData GetDifficultyTierData(GlobalGameData globalGameData, int difficultyLevel, out int foundCoarseLevel)
        {
            var difficultyLevelData = globalGameData.RankedDifficultyData.DifficultyLevelData;
            int startingThreshold = 0;
            foundCoarseLevel = 0;
            for (int i = 0; i < difficultyLevelData.Count; i++)
            {
                var difficultyTier = difficultyLevelData[i];
                bool meetsLevelThreshold = difficultyLevel >= difficultyTier.StartingThreshold;
                // The strict > means that among tiers with equal thresholds the first listed wins,
                // and a later tier whose threshold is 0 or lower never replaces index 0.
                bool currentThresholdHighest = difficultyLevel >= difficultyTier.StartingThreshold && difficultyTier.StartingThreshold > startingThreshold;
                if (meetsLevelThreshold && currentThresholdHighest)
                {
                    startingThreshold = difficultyTier.StartingThreshold;
                    foundCoarseLevel = i;
                }
            }

            // Index 0 is the result when no tier passes, including levels below every threshold;
            // the table must hold at least one tier for this indexing to succeed.
            return difficultyLevelData[foundCoarseLevel];
        }

        /// <summary>
        /// Matches on each tier's TierNumber field, not on its position in the list.
        /// </summary>
        public static DifficultyTierData GetDifficultyTierDataAtTierNumber(GlobalGameData globalGameData, int tierNumber)
        {
            var difficultyLevelData = globalGameData.RankedDifficultyData.DifficultyLevelData;
            foreach (var difficultyTier in difficultyLevelData)
            {
                if (difficultyTier.TierNumber == tierNumber)
                {
                    return difficultyTier;
                }
            }
            
            // When no TierNumber matches, the first tier is the fallback; the assert flags an
            // empty table before it is indexed.
            Log.Assert(LogGroups.GameData, difficultyLevelData.Count > 0, "", LogOptions.None);
            return difficultyLevelData[0];
        }

        /// <summary>
        /// Gives null when no ChallengeRunData exists for the guid, which lets callers fall back to
        /// tier data with ?. and ??.
        /// </summary>
        public static ChallengeRunData GetChallengeRunData(string guid, AssetLibrary assetLibrary)
        {
            if (assetLibrary.TryGetData(guid, out ChallengeRunData challengeRunData, false)) return challengeRunData;
            return null;
        }

        /// <summary>
        /// Reads the entity's ranked difficulty stat for the given party size, then maps that level
        /// to a tier index.
        /// </summary>
        private static int GetTierLevel(EntityHandle entityHandle, int numPlayersInRun, GlobalGameData globalGameData, UnitCombatDB.IReadonly unitCombatDbRo)
        {
            int difficultyLevel = unitCombatDbRo.GetFunctionalStat(entityHandle, StatDataGuids.GetRankedDifficultyStat(numPlayersInRun));
            return GetTierLevel(globalGameData, difficultyLevel);
        }

        /// <summary>
        /// Uses the same scan and tie rules as GetDifficultyTierData but returns only the index.
        /// With thresholds [0, 100, 250], a level of 50 gives 0 and a level of 250 gives 2.
        /// </summary>
        public static int GetTierLevel(GlobalGameData globalGameData, int difficultyLevel)
        {
            var difficultyLevelData = globalGameData.RankedDifficultyData.DifficultyLevelData;
            int startingThreshold = 0;
            int foundRank = 0;
            for (int i = 0; i < difficultyLevelData.Count; i++)
            {
                var difficultyTier = difficultyLevelData[i];
                bool meetsLevelThreshold = difficultyLevel >= difficultyTier.StartingThreshold;
                bool currentThresholdHighest = difficultyLevel >= difficultyTier.StartingThreshold && difficultyTier.StartingThreshold > startingThreshold;
                if (meetsLevelThreshold && currentThresholdHighest)
                {
                    startingThreshold = difficultyTier.StartingThreshold;
                    foundRank = i;
                }
            }

            return foundRank;
        }

        /// <summary>
        /// Gives the highest tier index across a party, never below 0. With an explicit member
        /// array, each member is resolved through the combat DB. Without it, the source entity's
        /// party list is matched against every unit.
        /// </summary>
        public static int GetMaxPartyTierLevel(EntityHandle sourceEntityHandle, UnitCombatDB.IReadonly unitCombatDbRo, GlobalGameData globalGameData, Networking.PartyMember[] partyMembers = null)
        {
            int maxRank = 0;
            if (partyMembers != null)
            {
                foreach (var partyMember in partyMembers)
                {
                    var enemyPlayerEntityHandle = unitCombatDbRo.GetEntityHandleByPlayerId(partyMember.playerId);
                    // A member with no entity in the combat DB is ranked by the difficulty level
                    // recorded on the member itself. Otherwise the entity's stat is used, keyed by
                    // the size of the array.
                    int rankLevel = enemyPlayerEntityHandle == EntityHandle.InvalidEntity ? GetTierLevel(globalGameData, partyMember.rankedModeDifficultyLevel) : GetTierLevel(enemyPlayerEntityHandle, partyMembers.Length, globalGameData, unitCombatDbRo);
                    maxRank = Math.Max(maxRank, rankLevel);
                }
            }
            else
            {
                var partyMembersString = unitCombatDbRo.GetPartyMembers(sourceEntityHandle);
                foreach (var playerId in partyMembersString)
                {
                    var units = unitCombatDbRo.GetUnits();
                    foreach (var unit in units)
                    {
                        // Ids are compared case-insensitively, and only player units that carry a
                        // non-empty party id count. The ranked stat is keyed by the number of
                        // party ids listed.
                        if (UnitCombatDBHelper.GetUnitIsPlayer(unitCombatDbRo, unit, out string id) && id.Equals(playerId, StringComparison.OrdinalIgnoreCase) && !string.IsNullOrEmpty(unitCombatDbRo.GetPartyId(unit)))
                        {
                            var rank = DifficultyHelper.GetTierLevel(unit, partyMembersString.Count, globalGameData, unitCombatDbRo);
                            maxRank = Math.Max(maxRank, rank);
                        }
                    }
                }
            }

            return maxRank;
        }

        /// <summary>
        /// Returns the largest StartingThreshold, which is a difficulty level rather than a tier
        /// index. The result is never below 0, so an empty table or one with only negative
        /// thresholds gives 0.
        /// </summary>
        public static int GetMaxDifficultyLevel(GlobalGameData globalGameData)
        {
            var difficultyLevelData = globalGameData.RankedDifficultyData.DifficultyLevelData;
            int maxRank = 0;
            foreach (var difficultyTier in difficultyLevelData)
            {
                maxRank = Math.Max(maxRank, difficultyTier.StartingThreshold);
            }

            return maxRank;
        }
        
        /// <summary>
        /// Reads the first entry's threshold, which is the minimum only when the table is ordered
        /// ascending. An empty table gives 0.
        /// </summary>
        public static int GetMinDifficultyLevel(GlobalGameData globalGameData)
        {
            var difficultyLevelData = globalGameData.RankedDifficultyData.DifficultyLevelData;
            if (difficultyLevelData.Count > 0)
            {
                return difficultyLevelData[0].StartingThreshold;
            }

            return 0;
        }

        /// <summary>
        /// Returns a difficulty level, namely a tier's StartingThreshold, not a tier index. With
        /// thresholds [0, 100, 250]: a player at 130 (tier 1) in a run whose level 130 is also tier
        /// 1 gets 250 after a success. After a failure, the same player gets 100. A player at 260
        /// is in the last tier and stays at 250.
        /// </summary>
        private static int GetNextRankLevel(EntityHandle sourceEntityHandle, int numPlayersInRun, UnitCombatDB.IReadonly unitCombatDbRo, GlobalGameData globalData, int teamRank, bool wasSuccessful)
        {
            int difficultyLevel = unitCombatDbRo.GetFunctionalStat(sourceEntityHandle, StatDataGuids.GetRankedDifficultyStat(numPlayersInRun));
            var rank = DifficultyHelper.GetTierLevel(globalData, difficultyLevel);
            var teamTierLevel = DifficultyHelper.GetTierLevel(globalData, teamRank);
            var teamDifference = rank - teamTierLevel;
            // Clamping keeps nextRank a valid index; isRankMaxed catches the case where the clamp
            // would otherwise return the current tier again.
            var nextRank = Mathf.Clamp(rank + 1, 0, globalData.RankedDifficultyData.DifficultyLevelData.Count - 1);
            var isRankMaxed = rank + 1 >= globalData.RankedDifficultyData.DifficultyLevelData.Count;
            // The player stays at the start of the current tier after a failed run, when their own
            // tier is above the tier of teamRank, or when no higher tier exists.
            if ((!wasSuccessful || teamDifference > 0) || isRankMaxed)
            {
                return globalData.RankedDifficultyData.DifficultyLevelData[rank].StartingThreshold;
            }
            else
            {
                return globalData.RankedDifficultyData.DifficultyLevelData[nextRank].StartingThreshold;
            }
        }

        /// <summary>
        /// Fills statusEffects with the additive team effects of every tier the level reaches,
        /// followed by the non-additive team effects of the highest tier reached. Example with
        /// thresholds [0, 100, 250] and level 180: additive effects come from tiers 0 and 100, and
        /// non-additive ones only from tier 100.
        /// </summary>
        private static bool TryGetTeamStatusEffectsForDifficultyLevel(GlobalGameData globalGameData, int difficultyLevel, List<StatusEffectData> statusEffects)
        {
            var difficultyLevelData = globalGameData.RankedDifficultyData.DifficultyLevelData;
            DifficultyTierData difficultyTierData = null;
            int startingThreshold = 0;
            foreach (var difficultyTier in difficultyLevelData)
            {
                bool meetsLevelThreshold = difficultyLevel >= difficultyTier.StartingThreshold;
                // Unlike GetTierLevel, this uses >=, so a later tier with an equal threshold
                // replaces an earlier one, and a tier with threshold 0 can be chosen.
                bool currentThresholdHighest = difficultyLevel >= difficultyTier.StartingThreshold && difficultyTier.StartingThreshold >= startingThreshold;
                if (meetsLevelThreshold)
                {
                    if (currentThresholdHighest)
                    {
                        startingThreshold = difficultyTier.StartingThreshold;
                        difficultyTierData = difficultyTier;
                    }

                    // Collect the additive team status effects of every tier reached
                    foreach (var statusEffect in difficultyTier.TeamStatusEffectData)
                    {
                        if (statusEffect.IsAdditive)
                        {
                            statusEffects.Add(statusEffect.StatusEffectData);
                        }
                    }
                }
            }

            // This should only occur once
            if (difficultyTierData != null)
            {
                // Runs once, after the scan, so that only the single highest tier reached adds its
                // non-additive effects; they land after all the additive ones.
                foreach (var statusEffect in difficultyTierData.TeamStatusEffectData)
                {
                    if (!statusEffect.IsAdditive)
                    {
                        statusEffects.Add(statusEffect.StatusEffectData);
                    }
                }
            }
            // The list is appended to and never cleared, so any items it held beforehand also
            // count toward true. False means no tier was reached or no effects are configured.
            return statusEffects.Count > 0;
        }

        /// <summary>
        /// Follows the same additive and highest-tier rules as the team version, but it keeps each
        /// whole EnemyLevelStatusEffectData entry so that the caller can apply its scaling-model
        /// filter.
        /// </summary>
        private static bool TryGetEnemyStatusEffectDataForDifficultyLevel(GlobalGameData globalGameData, int difficultyLevel, List<EnemyLevelStatusEffectData> statusEffects)
        {
            var difficultyLevelData = globalGameData.RankedDifficultyData.DifficultyLevelData;
            DifficultyTierData difficultyTierData = null;
            int startingThreshold = 0;
            foreach (var difficultyTier in difficultyLevelData)
            {
                bool meetsLevelThreshold = difficultyLevel >= difficultyTier.StartingThreshold;
                bool currentThresholdHighest = difficultyLevel >= difficultyTier.StartingThreshold && difficultyTier.StartingThreshold >= startingThreshold;
                if (meetsLevelThreshold)
                {
                    if (currentThresholdHighest)
                    {
                        difficultyTierData = difficultyTier;
                        startingThreshold = difficultyTier.StartingThreshold;
                    }

                    // Collect the additive enemy status effects of every tier reached
                    foreach (var enemyLevelStatusEffectData in difficultyTier.EnemyStatusEffectData)
                    {
                        if (enemyLevelStatusEffectData.IsAdditive)
                        {
                            statusEffects.Add(enemyLevelStatusEffectData);
                        }
                    }
                }
            }

            // This should only occur once
            if (difficultyTierData != null)
            {
                foreach (var enemyLevelStatusEffectData in difficultyTierData.EnemyStatusEffectData)
                {
                    if (!enemyLevelStatusEffectData.IsAdditive)
                    {
                        statusEffects.Add(enemyLevelStatusEffectData);
                    }
                }
            }

            return statusEffects.Count > 0;
        }

        /// <summary>
        /// Collects every player entity in the run into a pooled list, then updates each of them in
        /// turn.
        /// </summary>
        public static void UpdateEndOfRunRankDeltasForAllPlayersInRun(WorldEngine worldEngine, WorldState worldState, AssetLibrary assetLibrary, WorldStateChanges worldStateChanges)
        {
            using (GenericPools.GetList(out List<EntityHandle> playerEntityHandles))
            {
                PlayerRecordHelper.FindEntityHandlesForPlayersInRun(worldState.GetUnitCombatDBRo(), playerEntityHandles, null);
                foreach (var entityHandle in playerEntityHandles)
                {
                    UpdateEndOfRunRankDeltas(entityHandle, worldEngine, worldState, assetLibrary, worldStateChanges);   
                }
            }
        }
        
        /// <summary>
        /// Acts only on player units, and only when the current world is neither the hub nor the
        /// intro stage.
        /// </summary>
        private static void UpdateEndOfRunRankDeltas(EntityHandle entityHandle, WorldEngine worldEngine, WorldState worldState, AssetLibrary assetLibrary, WorldStateChanges worldStateChanges)
        {
            var unitCombatDbRO = worldState.GetUnitCombatDBRo();
            var worldGenerationDbRO = worldState.GetWorldGenerationDBRo();
            int runDifficultyLevel = worldGenerationDbRO.GetRunDifficultyLevel();
            if (UnitCombatDBHelper.GetUnitIsPlayer(unitCombatDbRO, entityHandle))
            {
                if (!WorldGenerationHelper.IsCurrentWorldHub(worldGenerationDbRO) && !WorldGenerationHelper.IsCurrentWorldIntroStage(worldGenerationDbRO, assetLibrary.GetOrLoadGlobalGameData()))
                {

                    // Only RunEndType.Victory counts as a win; any other end type takes the loss
                    // branch.
                    bool victory = worldState.GetRunTrackingDBRo().GetRunEndType() == RunEndType.Victory;

                    // Update Victory and Loss Stats for Ranked Mode Player
                    WorldCommandModifyStat modifyWinStatCommand = new WorldCommandModifyStat(entityHandle, victory ? "9QpTgVjt" : "sqThf2PJ", 1, false, GameplayChangeContext.NONE);
                    // Adds 1 to one of two stats, chosen by the outcome; it is resolved before the
                    // ranked stat is read below.
                    worldEngine.ResolveWorldCommand(modifyWinStatCommand, worldState, worldStateChanges);

                    var unitCombatDb = worldState.GetUnitCombatDB();
                    var globalGameData = assetLibrary.GetOrLoadGlobalGameData();

                    // Update Player's Rank Level
                    int numPlayers = PlayerRecordHelper.GetNumPlayersInRun(unitCombatDb, null);
                    if (victory)
                    {
                        // The ranked difficulty stat changes only on victory; a loss leaves it
                        // untouched, because GetNextRankLevel is never called here with
                        // wasSuccessful false.
                        var nextRankLevel = GetNextRankLevel(entityHandle, numPlayers, unitCombatDb, globalGameData, runDifficultyLevel, true);
                        WorldCommandModifyStat salvageModifyCommand = new WorldCommandModifyStat(entityHandle, StatDataGuids.GetRankedDifficultyStat(numPlayers), nextRankLevel, true, GameplayChangeContext.LevelUp);
                        worldEngine.ResolveWorldCommand(salvageModifyCommand, worldState, worldStateChanges);
                    }
                }
            }
        }

        /// <summary>
        /// Takes the highest ranked difficulty stat among the party's units, never below 0, then
        /// lowers it to rankOverride when the override is non-negative and smaller. With levels 120
        /// and 300: an override of 200 gives 200, an override of -1 gives 300, and an override of
        /// 400 gives 300.
        /// </summary>
        public static int CalculateTeamRunDifficultyLevel(string partyId, int numPartyMembers, int rankOverride, WorldState.IReadonly worldStateRo)
        {
            UnitCombatDB.IReadonly unitCombatDbRO = worldStateRo.GetUnitCombatDBRo();
            var statType = StatDataGuids.GetRankedDifficultyStat(numPartyMembers);

            var unitsInParty = unitCombatDbRO.GetUnitsInParty(partyId);
            int highestRunDifficultyLevel = 0;
            foreach (var unitEntityHandle in unitsInParty)
            {
                var difficulty = unitCombatDbRO.GetFunctionalStat(unitEntityHandle, statType);
                highestRunDifficultyLevel = Math.Max(highestRunDifficultyLevel, difficulty);
            }

            var newRunDifficultyLevel = rankOverride;
            // A negative override means no override, and an override cannot raise the level above
            // the party's highest.
            if (newRunDifficultyLevel >= 0 && newRunDifficultyLevel < highestRunDifficultyLevel)
            {
                highestRunDifficultyLevel = newRunDifficultyLevel;
            }

            return highestRunDifficultyLevel;
        }

        /// <summary>
        /// Picks the boss affix list from the run's challenge data when present, otherwise from the
        /// tier for the run difficulty, and asks SpawnUnitHelper for a matching buff. challengeBuff
        /// is null whenever false is returned.
        /// </summary>
        public static bool TryGetBossChallengeBuffAffix(UnitData unitData, WorldState.IReadonly worldStateRo, AssetLibrary assetLibrary, out StatusEffectEntryData challengeBuff)
        {
            challengeBuff = null;
            var worldGenerationDb = worldStateRo.GetWorldGenerationDBRo();
            var globalGameData = assetLibrary.GetOrLoadGlobalGameData();
            var difficultyLevel = worldGenerationDb.GetRunDifficultyLevel();
            var difficultyTierData = DifficultyHelper.GetDifficultyTierData(globalGameData, difficultyLevel, out _);
            var challengeRunData = DifficultyHelper.GetChallengeRunData(worldGenerationDb.GetChallengeRunDataGuid(), assetLibrary);
            // The ?? also falls back to the tier list when challenge data exists but its
            // GetBossAffixes call gives null.
            if (SpawnUnitHelper.TryGetBossChallengeBuff(unitData, challengeRunData?.GetBossAffixes() ?? difficultyTierData.GetBossAffixes(), worldStateRo,  out var affixBuff))
            {
                challengeBuff = affixBuff;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Mirrors the affix lookup for suffixes, with the same precedence of challenge data over
        /// tier data.
        /// </summary>
        public static bool TryGetBossChallengeBuffSuffix(UnitData unitData, WorldState.IReadonly worldStateRo, AssetLibrary assetLibrary, out StatusEffectEntryData challengeBuff)
        {
            challengeBuff = null;
            var worldGenerationDb = worldStateRo.GetWorldGenerationDBRo();
            var globalGameData = assetLibrary.GetOrLoadGlobalGameData();
            var difficultyLevel = worldGenerationDb.GetRunDifficultyLevel();
            var difficultyTierData = DifficultyHelper.GetDifficultyTierData(globalGameData, difficultyLevel, out _);
            var challengeRunData = DifficultyHelper.GetChallengeRunData(worldGenerationDb.GetChallengeRunDataGuid(), assetLibrary);
            if (SpawnUnitHelper.TryGetBossChallengeBuff(unitData, challengeRunData?.GetBossSuffixes() ?? difficultyTierData.GetBossSuffixes(), worldStateRo,  out var suffixBuff))
            {
                challengeBuff = suffixBuff;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Each multiplier getter multiplies the player-count base value by the rank value. With a
        /// base of 1.2 and a rank of 1.5, the result is 1.8. The getter returns 1, which leaves the
        /// stat unscaled, whenever the data lookup fails.
        /// </summary>
        public static Fix GetBossMaxHealthScale(AssetLibrary assetLibrary, int runDifficultyLevel, string challengeRunDataGuid, int playerCount)
        {
            if (TryGetDifficultyBalanceMultiplierData(assetLibrary, runDifficultyLevel, challengeRunDataGuid, playerCount, out DifficultyBalanceMultipliers baseBalanceData, out DifficultyBalanceMultipliers rankBalanceMultipliers))
            {
                return baseBalanceData.GetBossMaxHealthScale() * rankBalanceMultipliers.GetBossMaxHealthScale();
            }
            return 1;
        }
        
        public static Fix GetVillainMaxHealthScale(AssetLibrary assetLibrary, int runDifficultyLevel, string challengeRunDataGuid, int playerCount)
        {
            if (TryGetDifficultyBalanceMultiplierData(assetLibrary, runDifficultyLevel, challengeRunDataGuid, playerCount, out DifficultyBalanceMultipliers baseBalanceData, out DifficultyBalanceMultipliers rankBalanceMultipliers))
            {
                return baseBalanceData.GetVillainMaxHealthScale() * rankBalanceMultipliers.GetVillainMaxHealthScale();
            }
            return 1;
        }
        
        public static Fix GetVillainAttackMultiplier(AssetLibrary assetLibrary, int runDifficultyLevel, string challengeRunDataGuid, int playerCount)
        {
            if (TryGetDifficultyBalanceMultiplierData(assetLibrary, runDifficultyLevel, challengeRunDataGuid, playerCount, out DifficultyBalanceMultipliers baseBalanceData, out DifficultyBalanceMultipliers rankBalanceMultipliers))
            {
                return baseBalanceData.GetVillainAttackMultiplier() * rankBalanceMultipliers.GetVillainAttackMultiplier();
            }
            return 1;
        }

        public static Fix GetBossAttackMultiplier(AssetLibrary assetLibrary, int runDifficultyLevel, string challengeRunDataGuid, int playerCount)
        {
            if (TryGetDifficultyBalanceMultiplierData(assetLibrary, runDifficultyLevel, challengeRunDataGuid, playerCount, out DifficultyBalanceMultipliers baseBalanceData, out DifficultyBalanceMultipliers rankBalanceMultipliers))
            {
                return baseBalanceData.GetBossAttackMultiplier() * rankBalanceMultipliers.GetBossAttackMultiplier();
            }
            return 1;
        }

        /// <summary>
        /// Scales the lower bound of run currency loot; the getter below applies the same product
        /// to the upper bound.
        /// </summary>
        public static Fix GetRunCurrencyLootMinMultiplier(AssetLibrary assetLibrary, int runDifficultyLevel, string challengeRunDataGuid, int playerCount)
        {
            if (TryGetDifficultyBalanceMultiplierData(assetLibrary, runDifficultyLevel, challengeRunDataGuid, playerCount, out DifficultyBalanceMultipliers baseBalanceData, out DifficultyBalanceMultipliers rankBalanceMultipliers))
            {
                return baseBalanceData.GetRunCurrencyLootMinMultiplier() * rankBalanceMultipliers.GetRunCurrencyLootMinMultiplier();
            }
            return 1;
        }

        public static Fix GetRunCurrencyLootMaxMultiplier(AssetLibrary assetLibrary, int runDifficultyLevel, string challengeRunDataGuid, int playerCount)
        {
            if (TryGetDifficultyBalanceMultiplierData(assetLibrary, runDifficultyLevel, challengeRunDataGuid, playerCount, out DifficultyBalanceMultipliers baseBalanceData, out DifficultyBalanceMultipliers rankBalanceMultipliers))
            {
                return baseBalanceData.GetRunCurrencyLootMaxMultiplier() * rankBalanceMultipliers.GetRunCurrencyLootMaxMultiplier();
            }
            return 1;
        }

        /// <summary>
        /// Same product rule, applied to the opportunity gained when an ability is used.
        /// </summary>
        public static Fix GetOpportunityOnAbilityUseMultiplier(AssetLibrary assetLibrary, int runDifficultyLevel, string challengeRunDataGuid, int playerCount)
        {
            if (TryGetDifficultyBalanceMultiplierData(assetLibrary, runDifficultyLevel, challengeRunDataGuid, playerCount, out DifficultyBalanceMultipliers baseBalanceData, out DifficultyBalanceMultipliers rankBalanceMultipliers))
            {
                return baseBalanceData.GetOpportunityOnAbilityUseMultiplier() * rankBalanceMultipliers.GetOpportunityOnAbilityUseMultiplier();
            }
            return 1;
        }

        public static Fix GetEnemyMaxHealthScale(AssetLibrary assetLibrary, int runDifficultyLevel, string challengeRunDataGuid, int playerCount)
        {
            if (TryGetDifficultyBalanceMultiplierData(assetLibrary, runDifficultyLevel, challengeRunDataGuid, playerCount, out DifficultyBalanceMultipliers baseBalanceData, out DifficultyBalanceMultipliers rankBalanceMultipliers))
            {
                return baseBalanceData.GetEnemyMaxHealthScale() * rankBalanceMultipliers.GetEnemyMaxHealthScale();
            }
            return 1;
        }
        /// <summary>
        /// Same product rule for ordinary enemies, separate from the villain and boss values above.
        /// </summary>
        public static Fix GetEnemyAttackMultiplier(AssetLibrary assetLibrary, int runDifficultyLevel, string challengeRunDataGuid, int playerCount)
        {
            if (TryGetDifficultyBalanceMultiplierData(assetLibrary, runDifficultyLevel, challengeRunDataGuid, playerCount, out DifficultyBalanceMultipliers baseBalanceData, out DifficultyBalanceMultipliers rankBalanceMultipliers))
            {
                return baseBalanceData.GetEnemyAttackMultiplier() * rankBalanceMultipliers.GetEnemyAttackMultiplier();
            }
            return 1;
        }

        public static Fix GetEnemyDirectAttackMultiplier(AssetLibrary assetLibrary, int runDifficultyLevel, string challengeRunDataGuid, int playerCount)
        {
            if (TryGetDifficultyBalanceMultiplierData(assetLibrary, runDifficultyLevel, challengeRunDataGuid, playerCount, out DifficultyBalanceMultipliers baseBalanceData, out DifficultyBalanceMultipliers rankBalanceMultipliers))
            {
                return baseBalanceData.GetEnemyDirectAttackMultiplier() * rankBalanceMultipliers.GetEnemyDirectAttackMultiplier();
            }
            return 1;
        }

        /// <summary>
        /// Scales enemy experience by the same two-factor product.
        /// </summary>
        public static Fix GetEnemyXPMultiplier(AssetLibrary assetLibrary, int runDifficultyLevel, string challengeRunDataGuid, int playerCount)
        {
            if (TryGetDifficultyBalanceMultiplierData(assetLibrary, runDifficultyLevel, challengeRunDataGuid, playerCount, out DifficultyBalanceMultipliers baseBalanceData, out DifficultyBalanceMultipliers rankBalanceMultipliers))
            {
                return baseBalanceData.GetEnemyXPMultiplier() * rankBalanceMultipliers.GetEnemyXPMultiplier();
            }
            return 1;
        }

        /// <summary>
        /// Resolves both multiplier sets for the run level and player count. Both out values are
        /// non-null exactly when it returns true.
        /// </summary>
        private static bool TryGetDifficultyBalanceMultiplierData(AssetLibrary assetLibrary, int runDifficultyLevel, string challengeRunDataGuid, int playerCount, out DifficultyBalanceMultipliers baseBalanceData, out DifficultyBalanceMultipliers rankBalanceMultipliers)
        {
            // A player count of 0 fails at once, with no lookup and no error log.
            if (playerCount == 0)
            {
                baseBalanceData = null;
                rankBalanceMultipliers = null;
                return false;
            }
            
            rankBalanceMultipliers = null;
            baseBalanceData = null;
            var difficultyTierData = DifficultyHelper.GetDifficultyTierData(assetLibrary.GetOrLoadGlobalGameData(), runDifficultyLevel, out _);
            var challengeRunData = DifficultyHelper.GetChallengeRunData(challengeRunDataGuid, assetLibrary);
            // The per-player-count entry always comes from the tier, even when a challenge run
            // supplies the rank multipliers.
            var playerCountBalanceData = difficultyTierData.PlayerCountBalanceData.BalanceAdjustmentDataForPlayerCount(playerCount);
            if (playerCountBalanceData != null)
            {
                // The challenge run's rank multipliers win when the whole chain is non-null;
                // otherwise the tier's own multipliers are used.
                rankBalanceMultipliers = challengeRunData?.RankBalanceMultipliers?.DifficultyBalanceMultipliers ?? difficultyTierData.RankBalanceMultipliers?.DifficultyBalanceMultipliers;
                if (rankBalanceMultipliers != null)
                {
                    baseBalanceData = playerCountBalanceData.DifficultyBalanceMultipliers;
                    return true;
                }
            }
            // Reached when either the per-count entry or the rank multipliers are missing.
            Log.Error(LogGroups.Gameflow, $"Unable to find Difficulty multipliers for rank {runDifficultyLevel}");
            return false;
        }
    }
}
