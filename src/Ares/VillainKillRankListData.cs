/*
 * Holds an ordered list of villain kill ranks, each pairing a kill count with a season reward. The
 * list property hands out the same List instance typed as read-only, and each rank entry is a
 * serializable record edited inline within the list asset.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace LansaLix.Ares
{
    [CreateAssetMenu(fileName = "VillainKillRankListData", menuName = "Artemis/VillainKillRankListData")]
    public class VillainKillRankListData : BaseData
    {
        public IReadOnlyList<VillainKillRankData> VillainKillRankData => villainKillRankData;
        [SerializeField] List<VillainKillRankData> villainKillRankData = new List<VillainKillRankData>();
    }
    
    [Serializable]
    public sealed class VillainKillRankData
    {
        public int KillsRequiredFromPreviousRank => killsRequiredFromPreviousRank;
        public SeasonRewardData SeasonReward => seasonReward;

        [SerializeField] int killsRequiredFromPreviousRank;
        [SerializeField] SeasonRewardData seasonReward;
    }
}
