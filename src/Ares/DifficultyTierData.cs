/*
 * Holds the serialized settings for one difficulty tier: its name key, number, starting threshold,
 * helpers, team and enemy status effects, boss and group effect sets, season rewards, starting
 * currencies, balance data and mutators. Fields are set on the asset in the Unity inspector and
 * only read through properties and getter methods. List fields are handed out as IReadOnlyList
 * views of the same backing lists. The optional book mutator list is fetched through a Try method
 * that reports whether one is assigned.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;

namespace LansaLix.Ares
{
    public sealed class DifficultyTierData : BaseData, INameable
    {
        /// <summary>
        /// FormerlySerializedAs lets assets saved under the old field name still load their value
        /// into tierName.
        /// </summary>
        [SerializeField, Localize(false), FormerlySerializedAs("difficultyLevelName")]
        private string tierName = string.Empty;
        [SerializeField]
        private List<HelperData> helperDatas = new List<HelperData>();
        [SerializeField]
        private int startingThreshold;
        [SerializeField]
        private int tierNumber;
        [SerializeField]
        private List<PlayerLevelStatusEffectData> teamStatusEffectData = new List<PlayerLevelStatusEffectData>();
        [SerializeField]
        private List<EnemyLevelStatusEffectData> enemyStatusEffectData = new List<EnemyLevelStatusEffectData>();
        [SerializeField]
        private SeasonRewardData soloSeasonReward;
        [SerializeField]
        private SeasonRewardData mpSeasonReward;
        [SerializeField]
        private ChallengeTierStatusEffectData bossAffixes;
        [SerializeField]
        private ChallengeTierStatusEffectData bossSuffixes;
        [SerializeField]
        private ChallengeTierStatusEffectData bossBonuses;
        [SerializeField]
        private ChallengeTierStatusEffectData groupSuffixes;
        /// <summary>
        /// Starts at 1 only for newly created assets; any value saved on the asset replaces it.
        /// </summary>
        [SerializeField]
        private int enemyUnitTypeSuffixCountToApply = 1;
        [SerializeField]
        private StatusEffectEntryData groupBuff;
        [SerializeField]
        private StageMutatorListData availableBookMutators;
        [SerializeField]
        private List<CurrencyAmount> startingPlayerCurrencyAmounts = new List<CurrencyAmount>();
        [SerializeField]
        private PlayerCountBalanceData playerCountBalanceData;
        [SerializeField]
        private RankBalanceMultipliers rankBalanceMultipliers;
        [SerializeField]
        private List<StageMutatorData> difficultyTierMutators = new List<StageMutatorData>();

        public string NameKey => tierName;
        /// <summary>
        /// Each list property returns the backing list itself, typed as read-only, so callers see
        /// later changes to it but cannot add or remove through this view.
        /// </summary>
        public IReadOnlyList<HelperData> HelperDatas => helperDatas;
        public int StartingThreshold => startingThreshold;
        public int TierNumber => tierNumber;
        public IReadOnlyList<PlayerLevelStatusEffectData> TeamStatusEffectData => teamStatusEffectData;
        public IReadOnlyList<EnemyLevelStatusEffectData> EnemyStatusEffectData => enemyStatusEffectData;
        public SeasonRewardData SoloSeasonReward => soloSeasonReward;
        public SeasonRewardData MpSeasonReward => mpSeasonReward;
        public PlayerCountBalanceData PlayerCountBalanceData => playerCountBalanceData;
        public RankBalanceMultipliers RankBalanceMultipliers => rankBalanceMultipliers;
        public IReadOnlyList<CurrencyAmount> StartingPlayerCurrencyAmounts => startingPlayerCurrencyAmounts;
        public IReadOnlyList<StageMutatorData> DifficultyTierMutators => difficultyTierMutators;

        /// <summary>
        /// The four boss and group getters dereference their set directly, with no null check, so
        /// the matching field must be assigned on the asset before they are called.
        /// </summary>
        public IReadOnlyList<StatusEffectEntryData> GetBossAffixes()
        {
            return bossAffixes.StatusEffectData;
        }

        public IReadOnlyList<StatusEffectEntryData> GetBossSuffixes()
        {
            return bossSuffixes.StatusEffectData;
        }

        public IReadOnlyList<StatusEffectEntryData> GetBossBonuses()
        {
            return bossBonuses.StatusEffectData;
        }

        public IReadOnlyList<StatusEffectEntryData> GetGroupSuffixes()
        {
            return groupSuffixes.StatusEffectData;
        }

        /// <summary>
        /// Returns the serialized count as stored, with no range check.
        /// </summary>
        public int GetEnemyUnitTypeSuffixCountToApply()
        {
            return enemyUnitTypeSuffixCountToApply;
        }

        public StatusEffectEntryData GetGroupBuff()
        {
            return groupBuff;
        }

        /// <summary>
        /// When no list is assigned this returns false and sets value to null, so callers should
        /// test the result before using value.
        /// </summary>
        public bool TryGetAvailableBookMutators(out StageMutatorListData value)
        {
            bool returnResult = availableBookMutators != null;
            value = availableBookMutators;

            return returnResult;
        }
    }
}
