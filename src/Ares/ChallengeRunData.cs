/*
 * Holds the authored settings for one challenge run. These cover a localization name key, helper
 * assets, boss and group status effects, book and stage mutators, rank balance multipliers,
 * starting currencies, a tier number, an optional season reward and the player record conditions
 * that unlock the run. All values come from serialized fields and are exposed read-only. The boss
 * and group status effect getters reach through a referenced ChallengeTierStatusEffectData asset
 * to its list, so the effect lists live on that tier asset rather than on this one.
 */
using System.Collections.Generic;
using UnityEngine;

namespace LansaLix.Ares
{
    public sealed class ChallengeRunData : BaseData, INameable
    {
        [Localize(false)]
        [SerializeField]
        private string nameKey = string.Empty;
        [SerializeField]
        private List<HelperData> helperDatas = new List<HelperData>();

        /// <summary>
        /// Each of these four fields points at a separate tier asset. The getters below return that
        /// asset's own list rather than a copy, so an edit to the tier asset is seen by every run
        /// that references it.
        /// </summary>
        [Header("= Replacement Gameplay Changes")]
        [SerializeField]
        private ChallengeTierStatusEffectData bossAffixes;
        [SerializeField]
        private ChallengeTierStatusEffectData bossSuffixes;
        [SerializeField]
        private ChallengeTierStatusEffectData bossBonuses;
        [SerializeField]
        private ChallengeTierStatusEffectData groupSuffixes;
        /// <summary>
        /// New assets start with a value of 1.
        /// </summary>
        [SerializeField]
        private int enemyUnitTypeSuffixCountToApply = 1;
        [SerializeField]
        private StatusEffectEntryData groupBuff;
        [SerializeField]
        private StageMutatorListData availableBookMutators;
        [SerializeField]
        private RankBalanceMultipliers rankBalanceMultipliers;
        [SerializeField]
        private List<CurrencyAmount> startingPlayerCurrencyAmounts = new List<CurrencyAmount>();
        [SerializeField]
        private List<StageMutatorData> stageMutators = new List<StageMutatorData>();
        /// <summary>
        /// The inspector slider keeps this between 0 and 20, and new assets start at tier 1.
        /// </summary>
        [Range(0, 20)]
        [SerializeField]
        private int tierDefinition = 1;

        [SerializeField]
        private SeasonRewardData optionalRewardData;

        [Header("= Challenge Unlock Conditions")]
        [SerializeField]
        private List<PlayerRecordCondition> playerRecordConditions = new List<PlayerRecordCondition>();

        public string NameKey => nameKey;

        public IReadOnlyList<HelperData> HelperDatas => helperDatas;

        #region Status Effect getters

        /// <summary>
        /// Unlike TryGetAvailableBookMutators, these four getters read through the tier asset
        /// without a null check. The matching tier field must be assigned before they are called.
        /// </summary>
        public IReadOnlyList<StatusEffectEntryData> GetBossAffixes()
        {
            return this.bossAffixes.StatusEffectData;
        }

        public IReadOnlyList<StatusEffectEntryData> GetBossSuffixes()
        {
            return this.bossSuffixes.StatusEffectData;
        }

        public IReadOnlyList<StatusEffectEntryData> GetBossBonuses()
        {
            return this.bossBonuses.StatusEffectData;
        }

        public IReadOnlyList<StatusEffectEntryData> GetGroupSuffixes()
        {
            return this.groupSuffixes.StatusEffectData;
        }

        public int GetEnemyUnitTypeSuffixCountToApply()
        {
            return this.enemyUnitTypeSuffixCountToApply;
        }

        public StatusEffectEntryData GetGroupBuff()
        {
            return this.groupBuff;
        }

        /// <summary>
        /// Sets value to the stored reference and returns false when none is assigned. Callers can
        /// then skip book mutators without testing the reference themselves.
        /// </summary>
        public bool TryGetAvailableBookMutators(out StageMutatorListData value)
        {
            value = this.availableBookMutators;
            return value != null;
        }
        #endregion

        public RankBalanceMultipliers RankBalanceMultipliers
        {
            get { return this.rankBalanceMultipliers; }
        }

        public IReadOnlyList<CurrencyAmount> StartingPlayerCurrencyAmounts
        {
            get { return this.startingPlayerCurrencyAmounts; }
        }

        /// <summary>
        /// Exposes the stageMutators field under a different name, as a read-only view of the
        /// serialized list itself.
        /// </summary>
        public IReadOnlyList<StageMutatorData> DifficultyTierMutators
        {
            get { return this.stageMutators; }
        }

        public SeasonRewardData OptionalSeasonRewardData => optionalRewardData;
        public int TierDefinition => tierDefinition;

        public IReadOnlyList<PlayerRecordCondition> PlayerRecordConditions => playerRecordConditions;
    }
}
