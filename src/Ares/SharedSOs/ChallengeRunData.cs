/*
 * Describes one challenge run as serialized asset data: replacement boss and group status effects,
 * a group buff, starting currencies, stage mutators, rank multipliers, a tier and unlock
 * conditions. Callers read it only through getters and properties, and nothing here changes the
 * values at run time. The four boss and group effect getters reach into separate
 * ChallengeTierStatusEffectData assets, so those references must be assigned before the getters
 * are called.
 */
using System.Collections.Generic;
using UnityEngine;

namespace LansaLix.Ares.SharedSOs;

public sealed class ChallengeRunData : BaseData, INameable
{
    [Localize(false)]
    [SerializeField]
    private string nameKey = string.Empty;
    [SerializeField]
    private List<HelperData> helperDatas = new();

    // -- Replacement Gameplay Changes --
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
    /// Starts at 1. GetEnemyUnitTypeSuffixCountToApply returns it unchanged, and nothing here
    /// checks its bounds.
    /// </summary>
    [SerializeField]
    private int enemyUnitTypeSuffixCountToApply = 1;
    [SerializeField]
    private StatusEffectEntryData groupBuff;

    [SerializeField]
    private List<CurrencyAmount> startingPlayerCurrencyAmounts = new();
    [SerializeField]
    private List<StageMutatorData> stageMutators = new();
    [SerializeField]
    private StageMutatorListData availableBookMutators;
    [SerializeField]
    private RankBalanceMultipliers rankBalanceMultipliers;
    /// <summary>
    /// Range limits the Inspector slider to 0 through 20, and TierDefinition returns whatever value
    /// is stored.
    /// </summary>
    [SerializeField]
    [Range(0, 20)]
    private int tierDefinition = 1;
    [SerializeField]
    private SeasonRewardData optionalRewardData;

    // -- Challenge Unlock Conditions --
    [Header("= Challenge Unlock Conditions")]
    [SerializeField]
    private List<PlayerRecordCondition> playerRecordConditions = new();

    public string NameKey => nameKey;
    public IReadOnlyList<HelperData> HelperDatas => helperDatas;
    public IReadOnlyList<StatusEffectEntryData> GetBossAffixes() => bossAffixes.StatusEffectData;
    public IReadOnlyList<StatusEffectEntryData> GetBossSuffixes() => bossSuffixes.StatusEffectData;
    public IReadOnlyList<StatusEffectEntryData> GetBossBonuses() => bossBonuses.StatusEffectData;
    public IReadOnlyList<StatusEffectEntryData> GetGroupSuffixes() => groupSuffixes.StatusEffectData;
    public int GetEnemyUnitTypeSuffixCountToApply() => enemyUnitTypeSuffixCountToApply;
    public StatusEffectEntryData GetGroupBuff() => groupBuff;
    /// <summary>
    /// Returns false when no book mutator list is assigned, so callers can branch without a
    /// separate null check.
    /// </summary>
    public bool TryGetAvailableBookMutators(out StageMutatorListData value) { value = availableBookMutators; return value != null; }
    public RankBalanceMultipliers RankBalanceMultipliers => rankBalanceMultipliers;
    public IReadOnlyList<CurrencyAmount> StartingPlayerCurrencyAmounts => startingPlayerCurrencyAmounts;
    /// <summary>
    /// Exposes the stageMutators list under this name and hands out the list itself rather than a
    /// copy.
    /// </summary>
    public IReadOnlyList<StageMutatorData> DifficultyTierMutators => stageMutators;
    public SeasonRewardData OptionalSeasonRewardData => optionalRewardData;
    public int TierDefinition => tierDefinition;
    public IReadOnlyList<PlayerRecordCondition> PlayerRecordConditions => playerRecordConditions;
}
