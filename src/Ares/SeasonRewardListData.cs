/*
 * Holds free and premium rewards per season level and offers lookup by list index or by level
 * value, plus the highest level.
 */
using System.Collections.Generic;
using UnityEngine;

namespace LansaLix.Ares
{
    public sealed class SeasonRewardListData : BaseData
    {
        public IReadOnlyList<SeasonRewardsForLevel> SeasonRewardsForLevel => seasonRewardsForLevel;

        [SerializeField] private List<SeasonRewardsForLevel> seasonRewardsForLevel = new List<SeasonRewardsForLevel>();

        /// <summary>
        /// Takes the Level of the last entry rather than searching, so it relies on the list being
        /// ordered by level. For levels 1, 2 and 5 it returns 5, but for 5, 2 it returns 2. An
        /// empty list returns 1.
        /// </summary>
        public int GetMaxLevel()
        {
            int count = seasonRewardsForLevel.Count;
            if (count > 0)
            {
                var lastReward = seasonRewardsForLevel[count - 1];
                return lastReward.Level;
            }

            return 1;
        }
        
        /// <summary>
        /// Bounds-checks index against the list. Index 3 on a three-entry list returns false, and
        /// so does a slot holding null.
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
        /// Uses a linear scan where the first entry with a matching Level wins. With no match it
        /// returns false and a null result.
        /// </summary>
        public bool TryGetSeasonRewardsForLevel(int level, out SeasonRewardsForLevel result)
        {
            foreach (var rewards in seasonRewardsForLevel)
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
