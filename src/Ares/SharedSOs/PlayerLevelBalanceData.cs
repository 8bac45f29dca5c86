/*
 * Derives from BaseData and holds the level cap and the XP needed per level-up, both defaulting to
 * 0.
 */
using LansaLix.SharedDataLoader;
using UnityEngine;

namespace LansaLix.Ares.SharedSOs
{
    public sealed class PlayerLevelBalanceData : BaseData
    {
        [SerializeField] private int maxLevel = default;
        [SerializeField] private int xpRequiredForLevelUp = default;

        public int GetMaxLevel() { return maxLevel; }
        public int GetXpRequiredForLevelUp() { return xpRequiredForLevelUp; }
    }
}
