/*
 * Entry for one season level holding a free and a premium reward; either may be null, since both
 * default to null and carry no assertion.
 */
using UnityEngine;
using System;

namespace LansaLix.Ares.SharedSOs
{
    [Serializable]
    public sealed class SeasonRewardsForLevel
    {
        public int Level => level;

        [SerializeField]
        private int level = 0;

        [SerializeField]
        private SeasonRewardData freeReward = null;

        [SerializeField]
        private SeasonRewardData premiumReward = null;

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
