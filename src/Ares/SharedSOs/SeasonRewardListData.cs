using UnityEngine;
using System.Collections.Generic;

namespace LansaLix.Ares.SharedSOs
{
    /// <summary>
    /// Holds all the rewards that can be earned in the season. A separate list is used to contain player record level to reward mappings since not every level up to the max will have a reward.
    /// </summary>
    public sealed class SeasonRewardListData : BaseData
    {
        [SerializeField]
        private List<SeasonRewardsForLevel> seasonRewardsForLevel = new List<SeasonRewardsForLevel>();

        public IReadOnlyList<SeasonRewardsForLevel> SeasonRewardsForLevel => seasonRewardsForLevel;

        /// <summary>
        /// Returns the Level of the last entry, not the largest Level, so the list is expected to
        /// be in ascending order. For example, levels 1, 5, 3 give 3. An empty list gives 1.
        /// </summary>
        public int GetMaxLevel()
        {
            int count = seasonRewardsForLevel.Count;
            if (count > 0)
            {
                return seasonRewardsForLevel[count - 1].Level;
            }
            return 1;
        }

        /// <summary>
        /// Returns false for an index out of range and also for a null entry at a valid index.
        /// </summary>
        public bool TryGetSeasonRewardAtIndex(int index, out SeasonRewardsForLevel result)
        {
            result = null;
            if (index >= 0 && index < seasonRewardsForLevel.Count)
            {
                result = seasonRewardsForLevel[index];
            }
            return result != null;
        }

        /// <summary>
        /// Returns the first entry with a matching Level, or false with a null result when there is
        /// none.
        /// </summary>
        public bool TryGetSeasonRewardsForLevel(int level, out SeasonRewardsForLevel result)
        {
            foreach (SeasonRewardsForLevel rewards in seasonRewardsForLevel)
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
    }
}
