using UnityEngine;
using System.Collections.Generic;

namespace LansaLix.Ares.SharedSOs
{
    /// <summary>
    /// Holds all the rewards that can be earned in the season. A separate list is used to contain player record level to reward mappings since not every level up to the max will have a reward.
    /// </summary>
    public sealed class SeasonItemUnlockRewardListData : BaseData
    {
        /// <summary>
        /// Entries are neither sorted nor searched here. They keep their authored order.
        /// </summary>
        public IReadOnlyList<SeasonItemUnlockRewardsForLevel> ItemUnlockRewards => seasonItemUnlockRewardsForLevel;

        [SerializeField]
        private List<SeasonItemUnlockRewardsForLevel> seasonItemUnlockRewardsForLevel = new List<SeasonItemUnlockRewardsForLevel>();
    }
}
