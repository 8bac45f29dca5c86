/*
 * Stores season rewards keyed by achievement level and looks up one entry by level.
 */
using System.Collections.Generic;
using UnityEngine;

namespace LansaLix.Ares
{
    public sealed class SeasonAchievementRewardListData : BaseData
    {
        public IReadOnlyList<SeasonRewardsForAchievementLevel> SeasonRewardsForAchievementLevel => seasonRewardsForAchievementLevel;

        [SerializeField] private List<SeasonRewardsForAchievementLevel> seasonRewardsForAchievementLevel = new List<SeasonRewardsForAchievementLevel>();

        /// <summary>
        /// Uses a linear scan where the first entry with a matching Level wins. With no match it
        /// returns false and sets result to null.
        /// </summary>
        public bool TryGetSeasonRewardsForAchievementLevel(int level, out SeasonRewardsForAchievementLevel result)
        {
            foreach (var rewards in seasonRewardsForAchievementLevel)
            {
                if (rewards.Level == level)
                {
                    result = rewards;
                    return true;
                }
            }

            result = default;
            return false;
        }
    }
}
