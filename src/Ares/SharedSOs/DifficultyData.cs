/*
 * Defines difficulty settings as a list of tiers. Each tier bundles what one difficulty level
 * applies: status effect lists for the team, enemies, bosses and groups, helpers, and rewards for
 * solo and multiplayer seasons. It also carries balance data, starting currencies and stage
 * mutators. Callers read the tier list and then a tier's members, and no member here writes data.
 * Boss and group effect lists are reached through container objects rather than stored directly.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;

namespace LansaLix.Ares.SharedSOs
{
    public sealed class DifficultyData: BaseData
    {
        /// <summary>
        /// Exposes the serialized list read-only, in the order set in data.
        /// </summary>
        public IReadOnlyList<DifficultyTierData> DifficultyLevelData => difficultyLevelData;
        
        [SerializeField] private List<DifficultyTierData> difficultyLevelData = new List<DifficultyTierData>();
    }

    public sealed class DifficultyTierData: BaseData, INameable
    {
        /// <summary>
        /// Returns the list held inside the bossAffixes container, and the next three getters
        /// follow the same pattern with their own containers.
        /// </summary>
        public IReadOnlyList<StatusEffectEntryData> GetBossAffixes() => bossAffixes.StatusEffectData;
        public IReadOnlyList<StatusEffectEntryData> GetBossSuffixes() => bossSuffixes.StatusEffectData;
        public IReadOnlyList<StatusEffectEntryData> GetBossBonuses() => bossBonuses.StatusEffectData;
        public IReadOnlyList<StatusEffectEntryData> GetGroupSuffixes() => groupSuffixes.StatusEffectData;
        public int GetEnemyUnitTypeSuffixCountToApply() => enemyUnitTypeSuffixCountToApply;
        public StatusEffectEntryData GetGroupBuff() => groupBuff;
        /// <summary>
        /// Follows the Try pattern: value is always set to the field, and the result is true only
        /// when a list is assigned, so callers should check the bool before use.
        /// </summary>
        public bool TryGetAvailableBookMutators(out StageMutatorListData value)
        {
            var hasValue = availableBookMutators != null;
            
            value = availableBookMutators;
            return hasValue;
        }
        
        /// <summary>
        /// Returns the localization key, not translated text.
        /// </summary>
        public string NameKey => tierName;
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
        /// FormerlySerializedAs lets data saved under the old field name load into tierName.
        /// </summary>
        [FormerlySerializedAs("difficultyLevelName"), Localize] 
        [SerializeField] private string tierName = string.Empty;
        [SerializeField] private List<HelperData> helperDatas = new List<HelperData>();
        /// <summary>
        /// startingThreshold and tierNumber both default to 0 when not set in data.
        /// </summary>
        [SerializeField] private int startingThreshold = 0;
        [SerializeField] private int tierNumber = 0;

        [SerializeField] private List<PlayerLevelStatusEffectData> teamStatusEffectData = new List<PlayerLevelStatusEffectData>();
        [SerializeField] private List<EnemyLevelStatusEffectData> enemyStatusEffectData = new List<EnemyLevelStatusEffectData>();
        [SerializeField] private SeasonRewardData soloSeasonReward;
        [SerializeField] private SeasonRewardData mpSeasonReward;
        
        [SerializeField] private ChallengeTierStatusEffectData bossAffixes;
        [SerializeField] private ChallengeTierStatusEffectData bossSuffixes;
        [SerializeField] private ChallengeTierStatusEffectData bossBonuses;
        [SerializeField] private ChallengeTierStatusEffectData groupSuffixes;
        /// <summary>
        /// Defaults to 1 when not set in data.
        /// </summary>
        [SerializeField] private int enemyUnitTypeSuffixCountToApply = 1;
        [SerializeField] private StatusEffectEntryData groupBuff;
        [SerializeField] private StageMutatorListData availableBookMutators;
        [SerializeField] private List<CurrencyAmount> startingPlayerCurrencyAmounts = new List<CurrencyAmount>();
        [SerializeField] private List<StageMutatorData> difficultyTierMutators = new List<StageMutatorData>();
        [SerializeField] private PlayerCountBalanceData playerCountBalanceData;
        [SerializeField] private RankBalanceMultipliers rankBalanceMultipliers;
    }
}
