/*
 * Pairs a level-up count with the SeasonRewardData granted once the player has levelled up that
 * many times, as the field tooltips state.
 */
using UnityEngine;
using System;

namespace LansaLix.Ares.SharedSOs
{
    [Serializable]
    public sealed class SeasonItemUnlockRewardsForLevel
    {
        public int LevelUpCount => levelUpCount;

        [Tooltip("Number of times player must level up to unlock this reward")]
        [SerializeField]
        private int levelUpCount = 0;

        [SerializeField]
        [Tooltip("Reward granted once unlocked")]
        private SeasonRewardData reward = null;

        public SeasonRewardData GetReward()
        {
            return reward;
        }
    }
}
