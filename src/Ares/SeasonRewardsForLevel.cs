using System;
using UnityEngine;

namespace LansaLix.Ares
{
    /// <summary>
    /// Helper class for grouping all the season rewards that can be earned
    /// for each completed level.
    /// </summary>
    [Serializable]
    public sealed class SeasonRewardsForLevel
    {
        public int Level => level;

        [SerializeField] private int level;
        /// <summary>
        /// Either reward may be null when that track gives nothing at this level.
        /// </summary>
        [SerializeField] private SeasonRewardData freeReward;
        [SerializeField] private SeasonRewardData premiumReward;

        public SeasonRewardData GetFreeReward()
        {
            return freeReward;
        }

        public SeasonRewardData GetPremiumReward()
        {
            return premiumReward;
        }
    }
}
