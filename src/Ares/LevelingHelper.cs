/*
 * Turns a raw XP reward into the amount granted to an entity. It scales the reward by the run's
 * difficulty multiplier and adds a daily-challenge bonus when the entity is boosted and the engine
 * is online. It then tracks an analytics event and passes both the raw and the scaled amounts to
 * StatHelper, which applies the XP and reports the boosted bonus back.
 */
using LansaLix;
using LansaLix.AnalyticsTracking;
using FixedPointy;
using LansaLix.SharedDataLoader;
using System.Linq;
using LansaLix.Ares.SharedSOs;

namespace LansaLix.Ares {
    public static class LevelingHelper {
        /// <summary>
        /// Grants XP with the boosted given to you when you are boosted, and with the boosted deducted from the original reward value.
        /// </summary>
        public static void GrantXPWithBoostedDeduction(EntityHandle grantToEntHandle,
                                                       int xpReward,
                                                       GrantXpReason grantXpReason,
                                                       GameplayChangeContext context,
                                                       out int multipliedXpReward,
                                                       out int boostedXpBonus,
                                                       WorldEngine worldEngine,
                                                       WorldState worldState,
                                                       AssetLibrary assetLibrary,
                                                       WorldStateChanges worldStateChanges) {
            WorldGenerationDB.IReadonly worldDB = worldState.GetWorldGenerationDBRo();
            // Both out values start at zero, so an early return or a non-positive total reports
            // zero for each.
            multipliedXpReward = 0;
            boostedXpBonus = 0;

            // A zero reward skips the multiplier lookups, the analytics event and the grant.
            if (xpReward == 0) {
                return;
            }

            GlobalGameData globalGameData = assetLibrary.GetOrLoadGlobalGameData();

            int maxPlayerCount = worldState.GetWorldGenerationDBRo().GetMaxPlayerCount();
            int runDifficultyLevel = worldDB.GetRunDifficultyLevel();
            string challengeRunDataGuid = worldDB.GetChallengeRunDataGuid();


            // For example, a reward of 100 with a difficulty multiplier of 1.5 gives 150.
            multipliedXpReward += (int)(xpReward * DifficultyHelper.GetEnemyXPMultiplier(assetLibrary, runDifficultyLevel, challengeRunDataGuid, maxPlayerCount));
            Fix boostedXPAmount = Fix.One;

            // The bonus needs the lookup to succeed, the flag to be true and the engine to be
            // online.
            if (worldState.GetBoostedXpDBRo().TryGetBoostXpForDailyChallenge(grantToEntHandle, out bool isBoosted) && isBoosted && !worldEngine.IsOfflineMode) {
                boostedXPAmount = globalGameData.GetDailyChallengeXpMultiplier();
                // The bonus is based on the raw reward, not the difficulty-scaled one: with a
                // multiplier of 2, the 150 above becomes 150 + 200 = 350.
                multipliedXpReward += (int)(xpReward * boostedXPAmount); //no apply reduction since boosted xp doesnt boost other xp
            }

            // A total that is negative or truncated to zero skips the analytics event and the
            // grant, so boostedXpBonus stays 0.
            if (multipliedXpReward > 0) {
                worldState.GetCharacterClassDBRo().TryGetCharacterClassDataId(grantToEntHandle, out string classGuid);
                Analytics.Track(new AnalyticsEvent.XpGainEvent() {
                    isRanked = worldDB.GetIsRankedRun(),
                    difficultyTier = DifficultyHelper.GetTierLevel(assetLibrary.GetOrLoadGlobalGameData(), worldDB.GetRunDifficultyLevel()),
                    runType = WorldGenerationHelper.GetRunType(worldDB).ToString(),
                    characterClassGuid = classGuid,
                    amount = multipliedXpReward,
                    selectedOption = grantXpReason.ToString()
                }, worldEngine.AnalyticsIdentity, AnalyticsEvent.ProducerType.Server);

                // Both the raw reward and the scaled total are passed here, and this call is the
                // only place that sets boostedXpBonus.
                StatHelper.AddXpWithBoostedDeduction(grantToEntHandle, xpReward, multipliedXpReward, grantXpReason, context, worldEngine, worldState, assetLibrary, worldStateChanges, out boostedXpBonus);
            }
        }

        /// <summary>
        /// The member names are sent to analytics through ToString, so renaming a member changes
        /// the reported value.
        /// </summary>
        public enum GrantXpReason {
            BattleVictory,
            EnemyKilled,
            DailyQuestComplete,
            RunQuestComplete,
            Other
        }
    }
}
