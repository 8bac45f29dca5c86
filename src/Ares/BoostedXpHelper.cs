/*
 * Keeps a per-player pool of boosted XP that grows by day and is spent as a bonus on XP grants.
 * When the player enters the hub online, GrantBoostedXp adds AccrualPerDay for each day since the
 * last award, less any partial-day deduction, up to AccrualMax. It also flags the player save as
 * modified. TryRedeemBoostedXpBonus computes MatchPercent of the base XP for qualifying online
 * sources. Unless always-boosted mode is on, it caps that bonus at the unit's earned pool in
 * BoostedXpDB and subtracts it from the pool.
 */
using System;
using System.Linq;
using FixedPointy;
using LansaLix;
using LansaLix.Ares;
using LansaLix.Ares.Networking;
using LansaLix.Ares.SharedSOs;
using LansaLix.ReplaySystem;
using LansaLix.SharedDataLoader;

namespace LansaLix.Ares
{
    public static class BoostedXpHelper
    {
        /// <summary>
        /// Returns true with boostedXpBonus set whenever the source qualifies, even when the bonus
        /// clamps to 0. Example: MatchPercent 0.5 and baseXp 15 give ceiling(7.5) = 8; with 5
        /// earned, the bonus clamps to 5 and the stored pool drops to 0. In always-boosted mode the
        /// bonus stays 8 and the pool is left alone.
        /// </summary>
        public static bool TryRedeemBoostedXpBonus(EntityHandle playerUnitHandle,
            int baseXp,
            LevelingHelper.GrantXpReason experienceSource,
            BoostedXpDB boostedXpDb,
            BoostedXpBalanceData boostedXpBalanceData,
            bool isOffline,
            out int boostedXpBonus)
        {
            bool didBonus = false;
            if (TryGetBoostedXpBonusAmount(playerUnitHandle, baseXp, experienceSource, boostedXpDb, boostedXpBalanceData, isOffline, out boostedXpBonus))
            {
                if (!boostedXpBalanceData.EnableAlwaysBoostedXpMode)
                {
                    // deduct
                    boostedXpDb.TryGetBoostedXpEarned(playerUnitHandle, out int boostedXpEarned);
                    // The bonus was clamped to the same earned value read in
                    // TryGetBoostedXpBonusAmount, so this subtraction cannot take the pool below
                    // zero.
                    boostedXpDb.SetBoostedXpEarned(playerUnitHandle, boostedXpEarned - boostedXpBonus);
                }

                didBonus = true;
            }

            return didBonus;
        }

        private static bool TryGetBoostedXpBonusAmount(EntityHandle playerUnitHandle,
            int baseXp,
            LevelingHelper.GrantXpReason experienceSource,
            BoostedXpDB.IReadonly boostedXpDbRo,
            BoostedXpBalanceData boostedXpBalanceData,
            bool isOffline,
            out int boostedXpBonus)
        {
            // True only online and only for combat (EnemyKilled, BattleVictory) or RunQuestComplete
            // XP; every other source gets no bonus.
            bool alreadyRedeemed = !isOffline
                                   && (experienceSource == LevelingHelper.GrantXpReason.EnemyKilled
                                       || experienceSource == LevelingHelper.GrantXpReason.BattleVictory
                                       || experienceSource == LevelingHelper.GrantXpReason.RunQuestComplete);

            boostedXpBonus = 0;
            if (alreadyRedeemed)
            {
                // Ceiling rounds any fractional fixed-point product up before the int cast.
                boostedXpBonus = (int)FixMath.Ceiling(boostedXpBalanceData.MatchPercent * baseXp);
                if (!boostedXpBalanceData.EnableAlwaysBoostedXpMode)
                {
                    boostedXpDbRo.TryGetBoostedXpEarned(playerUnitHandle, out int boostedXpEarned);
                    boostedXpBonus = Math.Clamp(boostedXpBonus, 0, boostedXpEarned);
                }
            }

            return alreadyRedeemed;
        }

        /// <summary>
        /// Does nothing when offline. Outside the hub it only initializes the last award day on
        /// first use; in the hub it accrues XP and moves the last award day to the current offset
        /// day.
        /// </summary>
        public static void GrantBoostedXp(PlayerDataWrapper playerDataWrapper, ref SaveComponent saveComponentModified, bool isOffline, WorldState.IReadonly worldStateRo, AssetLibrary assetLibrary)
        {
            using ProfilingUtils.Sample _ = new ProfilingUtils.Sample("GrantBoostedXp");

            WorldGenerationDB.IReadonly worldGenerationDb = worldStateRo.GetWorldGenerationDBRo();

            GlobalGameData gameData = assetLibrary.GetOrLoadGlobalGameData();
            BoostedXpBalanceData boostedXpBalanceData = gameData.GetBoostedXpBalanceData();

            // offline grants nothing
            if (isOffline)
            {
                return;
            }

            BoostedXpWrapper boostedXpWrapper = playerDataWrapper.BoostedXp;

            // If this is the first time granting boosted xp, initialize and exit. Don't want to sweep xp over a long time the 
            // first time they play since they haven't had a chance to collect boosted xp yet
            if (boostedXpWrapper.boostedXpLastAwardDayOfYear == BoostedXpWrapper.DayOfYearUnset)
            {
                // Setting the last award day to today means the hub branch below computes a
                // difference of 0 on this same call, so nothing is awarded on first use.
                boostedXpWrapper.boostedXpLastAwardDayOfYear = QuestHelper.CurrentOffsetDayOfYearForDailyQuestRefresh(gameData);
            }

            // only grant accrued boosted xp when you enter the hub level
            if (WorldGenerationHelper.IsCurrentWorldHub(worldGenerationDb))
            {
                int previousDayOfYear = boostedXpWrapper.boostedXpLastAwardDayOfYear;
                int dailyOffsetDayOfYear =  QuestHelper.CurrentOffsetDayOfYearForDailyQuestRefresh(gameData);
                // The last award day is overwritten even when the difference is 0 or less, so
                // nothing accrues again until the offset day changes.
                boostedXpWrapper.boostedXpLastAwardDayOfYear = dailyOffsetDayOfYear;

                int difference;
                if (previousDayOfYear > dailyOffsetDayOfYear) // this means you crossed the new year
                {
                    // dayOfYear doesn't help us here because it's 1 indexed and day of dec 31 is actually 365
                    DateTime sampleInThisYear = new DateTime(SystemTime.DateTime.UtcNow.Date.Year, 1, 1);
                    // Jan 1 of the current UTC year minus one day is Dec 31 of the previous year,
                    // whose DayOfYear is 365 or 366. Example: previous day 364, current day 2,
                    // 365-day year gives 2 + 365 - 364 = 3.
                    int dayOfYearInNewYear = sampleInThisYear.AddDays(-1).DayOfYear;
                    difference = dailyOffsetDayOfYear + dayOfYearInNewYear - previousDayOfYear;
                }
                else
                {
                    difference = dailyOffsetDayOfYear - previousDayOfYear;
                }

                if (difference > 0)
                {
                    // new day means new boosted xp accrual, minus whatever partial day deduction there was
                    int fullDaysSinceLastAward = Math.Max(0, difference - 1);
                    int boostedXpToAccrue = boostedXpBalanceData.AccrualPerDay * fullDaysSinceLastAward;
                    boostedXpToAccrue += Math.Max(0, boostedXpBalanceData.AccrualPerDay - boostedXpWrapper.boostedXpAccrualPartialDayDeduction);
                    int originalBoostedXpEarned = boostedXpWrapper.boostedXpEarned;
                    boostedXpWrapper.boostedXpEarned = Math.Min(boostedXpBalanceData.AccrualMax, originalBoostedXpEarned + boostedXpToAccrue);
                    boostedXpWrapper.boostedXpAccrualPartialDayDeduction = 0;

                    Log.Info(LogGroups.Gameplay, $"Awarded accrued boosted XP-PreviousBoostedXp:{originalBoostedXpEarned}-NewBoostedXp:{boostedXpWrapper.boostedXpEarned}-AwardedBoostedXp:{boostedXpWrapper.boostedXpEarned - originalBoostedXpEarned}");

                    // Only this branch marks the boosted XP component for saving.
                    saveComponentModified |= SaveComponent.BoostedXp_Player;
                    Log.Info(LogGroups.Gameplay, $"Saving boosted XP player data-Version:{boostedXpWrapper.version}-BoostedXpEarned:{boostedXpWrapper.boostedXpEarned}-BoostedXpLastAwardDayOfYear:{boostedXpWrapper.boostedXpLastAwardDayOfYear}-BoostedXpAccrualPartialDayDeduction:{boostedXpWrapper.boostedXpAccrualPartialDayDeduction}");
                }
            }
        }
    }
}
