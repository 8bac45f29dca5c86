/*
 * Ordered list of villain kill ranks stored as a data asset. Each entry holds a kill count
 * relative to the previous rank and the season reward for that rank. List order therefore matters.
 */
using System;
using System.Collections.Generic;
using LansaLix.Ares.SharedSOs.WorldGen;
using LansaLix.SharedDataLoader;
using UnityEngine;

namespace LansaLix.Ares.SharedSOs
{
    [CreateAssetMenu(fileName = "VillainKillRankListData", menuName = "Artemis/VillainKillRankListData")]
    [LansaLix.Attributes.JsonClassSerialization]
    public class VillainKillRankListData : BaseData
    {
        [SerializeField] private List<VillainKillRankData> villainKillRankData = new();

        /// <summary>
        /// Exposed as IReadOnlyList so callers cannot add or remove ranks through it. The entry
        /// objects themselves are still shared with the asset.
        /// </summary>
        public IReadOnlyList<VillainKillRankData> VillainKillRankData => villainKillRankData;
    }

    [Serializable]
    [LansaLix.Attributes.JsonClassSerialization]
    public sealed class VillainKillRankData
    {
        [SerializeField]
        private int killsRequiredFromPreviousRank;
        [SerializeField]
        private SeasonRewardData seasonReward;
        public int KillsRequiredFromPreviousRank => killsRequiredFromPreviousRank;
        public SeasonRewardData SeasonReward => seasonReward;
    }
}
