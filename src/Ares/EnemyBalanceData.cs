/*
 * Stores per-level enemy tuning as a Unity asset. It holds a spawn distance cap and a list of
 * entries, each with scaling factors for enemy health, attack and XP, min and max multipliers for
 * three loot kinds, and two rates. The Fix values are serialized as FixWrapper and converted by
 * ToFix on every getter call, so edits to the asset show up on the next read. BalanceDataForLevel
 * is the only lookup into the list.
 */
using System;
using System.Collections.Generic;
using FixedPointy;
using LansaLix;
using UnityEngine;

namespace LansaLix.Ares
{
    [CreateAssetMenu(fileName = "EnemyBalanceData", menuName = "Artemis/EnemyBalanceData")]
    public sealed class EnemyBalanceData : BaseData
    {
        /// <summary>
        /// Defaults to 6, cast from int to Fix, and is exposed only through the read-only property
        /// below.
        /// </summary>
        [SerializeField] Fix spawnDistanceMaxAllowedFromCenter = (Fix)6;
        public Fix SpawnDistanceMaxAllowedFromCenter { get { return spawnDistanceMaxAllowedFromCenter; } }

        /// <summary>
        /// Kept in inspector order, and BalanceDataForLevel scans it front to back, so with
        /// duplicate levels only the earliest entry is ever returned.
        /// </summary>
        [SerializeField] List<EnemyBalanceDataEntry> balanceData = new List<EnemyBalanceDataEntry>();
        
        [Serializable]
        public class EnemyBalanceDataEntry
        {
            [SerializeField] int level;
            [SerializeField] FixWrapper enemyMaxHealthScale;
            [SerializeField] FixWrapper enemyMaxHealthMultiplierScale;
            [SerializeField] FixWrapper enemyAttackMultiplier;
            [SerializeField] FixWrapper enemyXPMultiplier;
            /// <summary>
            /// The six loot bounds start at One and the two rates at Zero, while the fields above
            /// have no initializer and take the FixWrapper default.
            /// </summary>
            [SerializeField] FixWrapper goldLootMinMultiplier = FixWrapper.One;
            [SerializeField] FixWrapper goldLootMaxMultiplier = FixWrapper.One;
            [SerializeField] FixWrapper runCurrencyLootMinMultiplier = FixWrapper.One;
            [SerializeField] FixWrapper runCurrencyLootMaxMultiplier = FixWrapper.One;
            [SerializeField] FixWrapper trinketCurrencyLootMinMultiplier = FixWrapper.One;
            [SerializeField] FixWrapper trinketCurrencyLootMaxMultiplier = FixWrapper.One;
            [SerializeField] FixWrapper groupSuffixRate = FixWrapper.Zero;
            [SerializeField] FixWrapper bossBonusRate = FixWrapper.Zero;

            public int Level { get { return level; } }
            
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

            public Fix GetGoldLootMinMultiplier() { return goldLootMinMultiplier.ToFix(); }
            public Fix GetGoldLootMaxMultiplier() { return goldLootMaxMultiplier.ToFix(); }

            public Fix GetRunCurrencyLootMinMultiplier() { return runCurrencyLootMinMultiplier.ToFix(); }
            public Fix GetRunCurrencyLootMaxMultiplier() { return runCurrencyLootMaxMultiplier.ToFix(); }
            
            public Fix GetTrinketCurrencyLootMinMultiplier() { return trinketCurrencyLootMinMultiplier.ToFix(); }
            public Fix GetTrinketCurrencyLootMaxMultiplier() { return trinketCurrencyLootMaxMultiplier.ToFix(); }
            
            public Fix GetGroupSuffixRate() { return groupSuffixRate.ToFix();}
            public Fix GetBossBonusRate() { return bossBonusRate.ToFix();}
        }

        /// <summary>
        /// Does a linear scan by Level that returns the first match, or null when no entry has that
        /// level, so callers must handle null; with entries at levels 1, 2, 2, a query for 2 yields
        /// the second entry and a query for 5 yields null.
        /// </summary>
        public EnemyBalanceDataEntry BalanceDataForLevel( int level)
        {
            foreach (var balance in balanceData)
            {
                if (balance.Level == level)
                {
                    return balance;
                }
            }
            return null;
        }
    }   
}
