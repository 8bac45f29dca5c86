using System;
using UnityEngine;

namespace LansaLix.Ares
{
    /// <summary>
    /// Helper class for grouping all the season rewards that can be earned
    /// for each completed item unlock level.
    /// </summary>
    [Serializable]
    public sealed class SeasonItemUnlockRewardsForLevel
    {
        /// <summary>
        /// Compared against the number of level-ups the player has made.
        /// </summary>
        [Tooltip("Number of times player must level up to unlock this reward")]
        [SerializeField] private int levelUpCount;
        
        [Tooltip("Reward granted once unlocked")]
        [SerializeField] private SeasonRewardData reward;

        public int LevelUpCount => levelUpCount;
        
        /// <summary>
        /// May be null when no reward is assigned.
        /// </summary>
        public SeasonRewardData GetReward()
        {
            return reward;
        }
    }
}
