using System;
using UnityEngine;

namespace LansaLix.Ares
{
    /// <summary>
    /// Helper class for grouping all the season rewards that can be earned
    /// for each completed achievement level.
    /// </summary>
    [Serializable]
    public sealed class SeasonRewardsForAchievementLevel
    {
        public int Level => level;

        /// <summary>
        /// Lookup is by this level value, not by list position.
        /// </summary>
        [SerializeField] private int level;
        /// <summary>
        /// May be null when nothing is configured for this level.
        /// </summary>
        [SerializeField] private SeasonRewardData reward;

        public SeasonRewardData GetReward()
        {
            return reward;
        }
    }
}
