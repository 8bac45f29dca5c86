/*
 * Lists the difficulty tiers, exposed read-only in the order set in the asset.
 */
using System.Collections.Generic;
using UnityEngine;

namespace LansaLix.Ares {
    public sealed class DifficultyData : BaseData {
        [SerializeField] private List<DifficultyTierData> difficultyLevelData = new List<DifficultyTierData>();
        public IReadOnlyList<DifficultyTierData> DifficultyLevelData => this.difficultyLevelData;
    }
}
