using UnityEngine;
using System.Collections.Generic;

namespace LansaLix.Ares.SharedSOs
{
    /// <summary>
    /// Holds all the rewards for an achievement per level that can be earned in the season. A separate list is used to contain player record level to reward mappings since not every level up to the max will have a valid achievement currently.
    /// </summary>
    public sealed class SeasonAchievementRewardListData : BaseData
    {
        public IReadOnlyList<SeasonRewardsForAchievementLevel> SeasonRewardsForAchievementLevel => seasonRewardsForAchievementLevel;

        /// <summary>
        /// Linear search by Level that returns the first match, so a duplicate level hides later
        /// entries. Returns false with a null result when the level is missing or the list is
        /// empty.
        /// </summary>
        public bool TryGetSeasonRewardsForAchievementLevel(int level, out SeasonRewardsForAchievementLevel result)
        {
            foreach (SeasonRewardsForAchievementLevel rewards in seasonRewardsForAchievementLevel)
            {
                if (rewards.Level == level)
                {
                    result = rewards;
                    return true;
                }
            }
            result = null;
            return false;
        }

        [SerializeField]
        private List<SeasonRewardsForAchievementLevel> seasonRewardsForAchievementLevel = new List<SeasonRewardsForAchievementLevel>();
    }
}
