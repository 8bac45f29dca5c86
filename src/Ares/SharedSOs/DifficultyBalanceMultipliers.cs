/*
 * Serializable set of fixed-point balance multipliers for enemy, boss and villain health and
 * attack, experience, run currency loot bounds and ability-use opportunity. Every field starts at
 * one, the neutral value for a multiplier. Each getter converts its wrapper to a Fix when called.
 */
using System;
using FixedPointy;
using UnityEngine;

namespace LansaLix.Ares.SharedSOs
{
    [Serializable]
    public sealed class DifficultyBalanceMultipliers
    {
        /// <summary>
        /// The fields are public as well as serialized, so code can replace them directly; the
        /// getters read whatever value is current at call time.
        /// </summary>
        [SerializeField]
        public FixWrapper enemyMaxHealthScale = FixWrapper.One;
        [SerializeField]
        public FixWrapper enemyAttackMultiplier = FixWrapper.One;
        [SerializeField]
        public FixWrapper enemyDirectAttackMultiplier = FixWrapper.One;
        [SerializeField]
        public FixWrapper bossMaxHealthScale = FixWrapper.One;
        [SerializeField]
        public FixWrapper bossAttackMultiplier = FixWrapper.One;
        [SerializeField]
        public FixWrapper villainMaxHealthScale = FixWrapper.One;
        [SerializeField]
        public FixWrapper villainAttackMultiplier = FixWrapper.One;
        [SerializeField]
        public FixWrapper enemyXPMultiplier = FixWrapper.One;
        /// <summary>
        /// The min and max loot multipliers are separate fields, and nothing here orders them
        /// relative to each other.
        /// </summary>
        [SerializeField]
        public FixWrapper runCurrencyLootMinMultiplier = FixWrapper.One;
        [SerializeField]
        public FixWrapper runCurrencyLootMaxMultiplier = FixWrapper.One;
        [SerializeField]
        public FixWrapper opportunityOnAbilityUseMultiplier = FixWrapper.One;

        /// <summary>
        /// The getters return a fresh Fix on each call and none caches, so a change to a public
        /// field shows up on the next read.
        /// </summary>
        public Fix GetEnemyMaxHealthScale()
        {
            return enemyMaxHealthScale.ToFix();
        }

        public Fix GetEnemyAttackMultiplier()
        {
            return enemyAttackMultiplier.ToFix();
        }

        public Fix GetEnemyDirectAttackMultiplier()
        {
            return enemyDirectAttackMultiplier.ToFix();
        }

        public Fix GetEnemyXPMultiplier()
        {
            return enemyXPMultiplier.ToFix();
        }
        
        public Fix GetBossMaxHealthScale()
        {
            return bossMaxHealthScale.ToFix();
        }

        public Fix GetVillainMaxHealthScale()
        {
            return villainMaxHealthScale.ToFix();
        }

        public Fix GetVillainAttackMultiplier()
        {
            return villainAttackMultiplier.ToFix();
        }
        
        public Fix GetBossAttackMultiplier()
        {
            return bossAttackMultiplier.ToFix();
        }

        public Fix GetRunCurrencyLootMinMultiplier() {
            return runCurrencyLootMinMultiplier.ToFix();
        }

        public Fix GetRunCurrencyLootMaxMultiplier() {
            return runCurrencyLootMaxMultiplier.ToFix();
        }

        public Fix GetOpportunityOnAbilityUseMultiplier() {
            return opportunityOnAbilityUseMultiplier.ToFix();
        }
    }
}
