/*
 * Exposes a read-only view of the serialized list of item-unlock rewards per level.
 */
using System.Collections.Generic;
using UnityEngine;

namespace LansaLix.Ares
{
    public sealed class SeasonItemUnlockRewardListData : BaseData
    {
        public IReadOnlyList<SeasonItemUnlockRewardsForLevel> ItemUnlockRewards => seasonItemUnlockRewardsForLevel;
        
        [SerializeField] private List<SeasonItemUnlockRewardsForLevel> seasonItemUnlockRewardsForLevel = new List<SeasonItemUnlockRewardsForLevel>();
    }
}
