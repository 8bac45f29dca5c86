/*
 * Maps one achievement level to a single SeasonRewardData, which SeasonAchievementRewardListData
 * finds by matching Level.
 */
using UnityEngine;
using System;

namespace LansaLix.Ares.SharedSOs
{
    [Serializable]
    public sealed class SeasonRewardsForAchievementLevel
    {
        public int Level => level;

        [SerializeField]
        private int level = 0;

        [SerializeField]
        private SeasonRewardData reward = null;

        public SeasonRewardData GetReward()
        {
            return reward;
        }
    }
}
