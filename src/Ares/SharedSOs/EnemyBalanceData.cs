/*
 * Holds per-level enemy balance values and a spawn-distance limit. Each entry stores its values as
 * FixWrapper fields. The getters turn these into FixedPointy Fix numbers on every call, so callers
 * always get fixed-point values. BalanceDataForLevel finds the entry for a level by scanning the
 * list.
 */
using FixedPointy;
using System.Collections.Generic;
using UnityEngine;

namespace LansaLix.Ares.SharedSOs
{
    /// <summary>
    /// CreateAssetMenu adds an Artemis/EnemyBalanceData item to the editor's Create menu, with a
    /// default file name.
    /// </summary>
    [CreateAssetMenu(fileName = "EnemyBalanceData", menuName = "Artemis/EnemyBalanceData")]
    public sealed class EnemyBalanceData : BaseData
    {
        /// <summary>
        /// One entry holds the scaling and loot values for one level. The getters only convert
        /// values and do not check ranges.
        /// </summary>
        [System.Serializable]
        public class EnemyBalanceDataEntry
        {
            public int Level => level;

            public Fix GetEnemyMaxHealthScale()
            {
                return enemyMaxHealthScale.ToFix();
            }
            
            public Fix GetEnemyMaxHealthMultiplierScale()
            {
                return enemyMaxHealthMultiplierScale.ToFix();
            }
            
            public Fix GetEnemyAttackMultiplier()
            {
                return enemyAttackMultiplier.ToFix();
            }

            public Fix GetEnemyXPMultiplier()
            {
                return enemyXPMultiplier.ToFix();
            }
            
            public Fix GetGoldLootMinMultiplier()
            {
                return goldLootMinMultiplier.ToFix();
            }

            public Fix GetGoldLootMaxMultiplier()
            {
                return goldLootMaxMultiplier.ToFix();
            }

            public Fix GetRunCurrencyLootMinMultiplier()
            {
                return runCurrencyLootMinMultiplier.ToFix();
            }

            public Fix GetRunCurrencyLootMaxMultiplier()
            {
                return runCurrencyLootMaxMultiplier.ToFix();
            }

            public Fix GetTrinketCurrencyLootMinMultiplier()
            {
                return trinketCurrencyLootMinMultiplier.ToFix();
            }

            public Fix GetTrinketCurrencyLootMaxMultiplier()
            {
                return trinketCurrencyLootMaxMultiplier.ToFix();
            }

            public Fix GetGroupSuffixRate()
            {
                return groupSuffixRate.ToFix();
            }

            public Fix GetBossBonusRate()
            {
                return bossBonusRate.ToFix();
            }

            [SerializeField] private int level;
            [SerializeField] private FixWrapper enemyMaxHealthScale;
            [SerializeField] private FixWrapper enemyMaxHealthMultiplierScale;
            [SerializeField] private FixWrapper enemyAttackMultiplier;
            [SerializeField] private FixWrapper enemyXPMultiplier;
            /// <summary>
            /// Loot multipliers start at one and the two rates at zero, while the health, attack
            /// and XP fields take FixWrapper's default value.
            /// </summary>
            [SerializeField] private FixWrapper goldLootMinMultiplier = FixWrapper.One;
            [SerializeField] private FixWrapper goldLootMaxMultiplier = FixWrapper.One;
            [SerializeField] private FixWrapper runCurrencyLootMinMultiplier = FixWrapper.One;
            [SerializeField] private FixWrapper runCurrencyLootMaxMultiplier = FixWrapper.One;
            [SerializeField] private FixWrapper trinketCurrencyLootMinMultiplier = FixWrapper.One;
            [SerializeField] private FixWrapper trinketCurrencyLootMaxMultiplier = FixWrapper.One;
            [SerializeField] private FixWrapper groupSuffixRate = FixWrapper.Zero;
            [SerializeField] private FixWrapper bossBonusRate = FixWrapper.Zero;
        }

        public Fix SpawnDistanceMaxAllowedFromCenter => spawnDistanceMaxAllowedFromCenter;
        
        /// <summary>
        /// Scans the list in order and returns the first entry whose Level equals the argument;
        /// with levels 1, 2, 2, a query for 2 gets the entry at index 1. Returns null when no entry
        /// matches or the list is empty, so callers must check.
        /// </summary>
        public EnemyBalanceDataEntry BalanceDataForLevel(int level)
        {
            foreach (EnemyBalanceDataEntry entry in balanceData)
            {
                if (entry.Level == level)
                {
                    return entry;
                }
            }

            return null;
        }

        /// <summary>
        /// The int 6 is converted to Fix at initialization, and the value is read-only through the
        /// property.
        /// </summary>
        [SerializeField] private Fix spawnDistanceMaxAllowedFromCenter = 6;
        [SerializeField] private List<EnemyBalanceDataEntry> balanceData = new List<EnemyBalanceDataEntry>();
    }
}
