/*
 * Holds the difficulty tuning values as serialized FixWrapper fields, one each for enemy, boss and
 * villain health and attack, enemy XP, the run-currency loot bounds and ability-use opportunity.
 * Each getter converts its field to a FixedPointy Fix. The fields are public and also marked
 * SerializeField, so code and the Unity inspector can both set them. Each getter reads its field
 * on every call, so a change made at any time shows in later calls. No getter combines, clamps or
 * checks values; callers get the stored number as it is.
 */
using FixedPointy;
using UnityEngine;

namespace LansaLix.Ares
{
    [System.Serializable]
    public sealed class DifficultyBalanceMultipliers
    {
        /// <summary>
        /// Every field starts at FixWrapper.One, so an instance that has never been edited returns
        /// one from every getter.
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
        /// The min and max loot multipliers are stored and returned separately, and nothing in this
        /// class compares them, so a reader cannot rely on min being the smaller one.
        /// </summary>
        [SerializeField]
        public FixWrapper runCurrencyLootMinMultiplier = FixWrapper.One;
        [SerializeField]
        public FixWrapper runCurrencyLootMaxMultiplier = FixWrapper.One;
        [SerializeField]
        public FixWrapper opportunityOnAbilityUseMultiplier = FixWrapper.One;

		/// <summary>
		/// Each getter runs ToFix on the wrapped value at call time and caches nothing.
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

        public Fix GetRunCurrencyLootMinMultiplier()
        {
            return runCurrencyLootMinMultiplier.ToFix();
        }

        public Fix GetRunCurrencyLootMaxMultiplier()
        {
            return runCurrencyLootMaxMultiplier.ToFix();
        }

        public Fix GetOpportunityOnAbilityUseMultiplier()
        {
            return opportunityOnAbilityUseMultiplier.ToFix();
        }
    }
}
