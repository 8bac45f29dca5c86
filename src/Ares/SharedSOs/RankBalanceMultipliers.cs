using UnityEngine;

namespace LansaLix.Ares.SharedSOs
{
    /// <summary>
    /// Balance multipliers used for ranked difficulty; a challenge run's set takes precedence over
    /// the difficulty tier's.
    /// </summary>
    public sealed class RankBalanceMultipliers : BaseData
    {
        [SerializeField] private DifficultyBalanceMultipliers difficultyBalanceMultipliers = new DifficultyBalanceMultipliers();

        public DifficultyBalanceMultipliers DifficultyBalanceMultipliers => difficultyBalanceMultipliers;
    }
}
