/*
 * Handles leveling for an entity by reading two raw stats from the unit combat database and
 * comparing the second against an XP threshold from the global player-level balance data.
 * CheckForLevelUp loops through CanLevelUp, and for each level gained it sends a time-to-level-up
 * analytics event, writes both stats back through StatHelper, records a WorldStateChangeLevelUp,
 * advances season progress and claims season rewards. ForceLevelUp skips the XP check and adds a
 * single level. Both end by setting the XP stat to 0 once the level reaches the cap.
 */
using LansaLix.AnalyticsTracking;
using static LansaLix.AnalyticsTracking.AnalyticsEvent;
using LansaLix.Ares.SharedSOs;
using UnityEngine;


namespace LansaLix.Ares
{
    public static class CharacterHelper
    {
        /// <summary>
        /// Returns true when another level can be paid for from currXp. xpRequiredToComplete is set
        /// on every path (0 at the cap), so the caller can always subtract it.
        /// </summary>
        private static bool CanLevelUp(
            EntityHandle entHandle,
            PlayerLevelBalanceData playerLevelBalanceData,
            int currLevel,
            int currXp,
            out int xpRequiredToComplete)
        {
            if (IsMaxLevel(entHandle, playerLevelBalanceData, currLevel))
            {
                xpRequiredToComplete = 0;
                return false;
            }


            // The threshold call takes no level argument, so every pass of the CheckForLevelUp
            // loop compares against the value returned here.
            xpRequiredToComplete = playerLevelBalanceData.GetXpRequiredForLevelUp();

            // With a threshold of 0, currXp >= 0 would hold for any non-negative XP, and the
            // caller's while loop would never end; this guard stops that.
            if (xpRequiredToComplete == 0)
                return false;

            // Example: currXp 250 and threshold 100 give true; the caller then leaves 150, then
            // 50, and the third check returns false.
            return currXp >= xpRequiredToComplete;
        }

        /// <summary>
        /// Exact complement of IsMaxLevel: with a max level of 10, level 9 can still gain XP and
        /// level 10 cannot.
        /// </summary>
        public static bool CanGainXP(
            EntityHandle entHandle,
            PlayerLevelBalanceData playerLevelBalanceData,
            int currLevel)
        {
            var maxLevel = playerLevelBalanceData.GetMaxLevel();
            return currLevel < maxLevel;
        }

        public static bool IsMaxLevel(
            EntityHandle entHandle,
            PlayerLevelBalanceData playerLevelBalanceData,
            int currLevel)
        {
            var maxLevel = playerLevelBalanceData.GetMaxLevel();
            return currLevel >= maxLevel;
        }

        public static void CheckForLevelUp(
            EntityHandle entHandle,
            WorldEngine worldEngine,
            WorldState worldState,
            SharedDataLoader.AssetLibrary assetLibrary,
            WorldStateChanges worldStateChanges)
        {
            var unitCombatDB = worldState.GetUnitCombatDB();
            var seasonDB = worldState.GetSeasonDB();

            UnitCombatDB.IReadonly unitCombatDBRo = unitCombatDB;

            // Both stats are read once into locals. The loop changes the locals and writes them
            // back on each pass without rereading the database.
            var currLevel = unitCombatDBRo.GetRawStat(entHandle, "ggntvzpF");
            var currXp = unitCombatDBRo.GetRawStat(entHandle, "RPXu6D7I");

            var gameData = assetLibrary.GetOrLoadGlobalGameData();
            var playerLevelBalanceData = gameData.GetPlayerLevelBalanceData();

            int xpRequiredToComplete;
            // Example with max level 10, level 3, XP 250 and threshold 100: two passes end at
            // level 5 with 50 XP. Reaching level 10 stops the loop through IsMaxLevel even if XP
            // remains.
            while (CanLevelUp(entHandle, playerLevelBalanceData, currLevel, currXp, out xpRequiredToComplete) == true)
            {
                // Tracked before the increment, so the event's amount is the level being
                // completed.
                AnalyticsTrackTimeToLevelUp(entHandle, currLevel, worldEngine, unitCombatDB,
                    worldState.GetWorldGenerationDBRo(), worldState.GetCharacterClassDBRo(), assetLibrary);

                currLevel += 1;
                currXp = currXp - xpRequiredToComplete;

                //State Modifications
                {
                    StatHelper.ModifyStatAbsolute(entHandle, "ggntvzpF", currLevel, GameplayChangeContext.LevelUp,
                        worldEngine, worldState, assetLibrary, worldStateChanges, false);

                    StatHelper.ModifyStatAbsolute(entHandle, "RPXu6D7I", currXp, GameplayChangeContext.LevelUp,
                        worldEngine, worldState, assetLibrary, worldStateChanges, false);
                }

                // One change record is added per level gained, so a multi-level jump adds several
                // records in order.
                var worldStateChange = new WorldStateChangeLevelUp(entHandle, currLevel);
                worldStateChanges.Add(worldStateChange, false);

                // Season progress advances by exactly one for each level passed.
                SeasonHelper.TryIncrementSelectedSeasonRewardsProgressLevel(entHandle, 1, worldState, assetLibrary);
                SeasonHelper.TryIncrementSeasonLevelItemUnlockProgress(entHandle, 1, worldEngine, worldState,
                    assetLibrary);

                SeasonHelper.ClaimUnclaimedSeasonRewards(entHandle, worldEngine, worldState, assetLibrary,
                    worldStateChanges);
            }

            //Reset Xp gainable if max level has been reached
            CheckIfGainXpStillAllowed(entHandle, worldEngine, worldState, assetLibrary, worldStateChanges,
                playerLevelBalanceData, currLevel);
        }


        //Forces level up regardless of XP state
        public static void ForceLevelUp(
            EntityHandle entHandle,
            WorldEngine worldEngine,
            WorldState worldState,
            SharedDataLoader.AssetLibrary assetLibrary,
            WorldStateChanges worldStateChanges)
        {
            var unitCombatDB = worldState.GetUnitCombatDB();
            var seasonDB = worldState.GetSeasonDB();
            var currLevel = unitCombatDB.GetRawStat(entHandle, "ggntvzpF");

            var gameData = assetLibrary.GetOrLoadGlobalGameData();
            var playerLevelBalanceData = gameData.GetPlayerLevelBalanceData();

            // At the cap nothing is changed, including the XP reset at the end.
            if (IsMaxLevel(entHandle, playerLevelBalanceData, currLevel))
                return;


            // Only the level stat is written here. XP keeps its value unless the new level reaches
            // the cap.
            var newLevel = currLevel + 1;

            // No time-to-level-up event is sent on this path; the running start time is only
            // cleared.
            unitCombatDB.ClearAnalyticsLevelRunningStartTime(entHandle);

            //State Modifications
            {
                StatHelper.ModifyStatAbsolute(entHandle, "ggntvzpF", newLevel, GameplayChangeContext.LevelUp,
                    worldEngine, worldState, assetLibrary, worldStateChanges, false);
            }

            var worldStateChange = new WorldStateChangeLevelUp(entHandle, newLevel);
            worldStateChanges.Add(worldStateChange, false);

            // Rewards progress is raised through seasonDB directly, and the level item unlock
            // progress that CheckForLevelUp advances is not touched here.
            seasonDB.IncrementSelectedSeasonRewardsProgressLevel(entHandle, 1);
            SeasonHelper.ClaimUnclaimedSeasonRewards(entHandle, worldEngine, worldState, assetLibrary,
                worldStateChanges);

            //Reset Xp gainable if max level has been reached
            CheckIfGainXpStillAllowed(entHandle, worldEngine, worldState, assetLibrary, worldStateChanges,
                playerLevelBalanceData, newLevel);
        }

        /// <summary>
        /// Builds one server-side TimeToLevelUpEvent for the level being left, tagged with run
        /// settings and character class.
        /// </summary>
        private static void AnalyticsTrackTimeToLevelUp(
            EntityHandle entHandle,
            int currentLevel,
            WorldEngine worldEngine,
            UnitCombatDB unitCombatDB,
            WorldGenerationDB.IReadonly worldGenerationDbRo,
            CharacterClassDB.IReadonly characterClassDbRo,
            SharedDataLoader.AssetLibrary assetLibrary)
        {
            // Duration is the saved seconds plus the seconds of the current running interval; for
            // example, 120 saved and 30 running gives 150.
            var timeToLevelUpDur = unitCombatDB.GetAnalyticsLevelSavedDurationSeconds(entHandle);

            //Current duration of time this last level has been running
            var currentTimeToLevelUpDur = unitCombatDB.GetAnalyticsSecondsSinceLevelRunningStartTime(entHandle);

            characterClassDbRo.TryGetCharacterClassDataId(entHandle, out var characterClassGuid, true);

            var ev = new TimeToLevelUpEvent
            {
                isRanked = worldGenerationDbRo.GetIsRankedRun(),
                difficultyTier =
                    DifficultyHelper.GetTierLevel(assetLibrary.GetOrLoadGlobalGameData(), worldGenerationDbRo.GetRunDifficultyLevel()),
                runType = WorldGenerationHelper.GetRunType(worldGenerationDbRo).ToString(),
                characterClassGuid = characterClassGuid,
                amount = currentLevel,
                duration = timeToLevelUpDur + currentTimeToLevelUpDur
            };

            Analytics.Track(ev, worldEngine.AnalyticsIdentity, AnalyticsEvent.ProducerType.Server);
            // Cleared after tracking, once for each level CheckForLevelUp grants.
            unitCombatDB.ClearAnalyticsLevelRunningStartTime(entHandle);
        }


        /// <summary>
        /// Sets the XP stat to 0 when currLevel is at or above the maximum, so leftover XP is not
        /// kept at the cap; below the cap it changes nothing.
        /// </summary>
        private static void CheckIfGainXpStillAllowed(EntityHandle entHandle,
            WorldEngine worldEngine,
            WorldState worldState,
            SharedDataLoader.AssetLibrary assetLibrary,
            WorldStateChanges worldStateChanges,
            PlayerLevelBalanceData playerLevelBalanceData,
            int currLevel)
        {
            if (CanGainXP(entHandle, playerLevelBalanceData, currLevel) == false)
            {
                StatHelper.ModifyStatAbsolute(entHandle, "RPXu6D7I", 0, GameplayChangeContext.LevelUp, worldEngine,
                    worldState, assetLibrary, worldStateChanges, false);
            }
        }
    }
}
