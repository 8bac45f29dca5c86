/*
 * Holds the configuration for scoring a daily challenge: points for a run victory, a penalty for a
 * loss, a villain-turn count before a turn penalty applies, per-encounter rows, per-currency
 * leftover rates, three threshold tables (glyph, kwillings, HP) and a quest completion entry. The
 * two lookup methods search the serialized lists in order and return the first matching row. The
 * plain serializable classes after the asset are the row types that the inspector edits inline.
 */
using System.Collections.Generic;
using FixedPointy;
using UnityEngine;

namespace LansaLix.Ares {
    [CreateAssetMenu(fileName = "DailyChallengeScoringData", menuName = "Artemis/DailyChallengeScoringData")]
    public class DailyChallengeScoringData : BaseData {
        [SerializeField] private int pointsForRunVictory;
        public int PointsForRunVictory => this.pointsForRunVictory;

        [SerializeField] private int pointPenaltyForRunLoss;
        public int PointPenaltyForRunLoss => this.pointPenaltyForRunLoss;

        [SerializeField] private int villainTurnsBeforeTurnPenaltyApplies;
        public int VillainTurnsBeforeTurnPenaltyApplies => this.villainTurnsBeforeTurnPenaltyApplies;

        /// <summary>
        /// Kept private and reachable only through TryGetScoringDataForEncounter, which applies
        /// tier and Neutral fallbacks.
        /// </summary>
        [SerializeField] private List<DailyChallengeEncounterScoringData> encounterScoringData = new List<DailyChallengeEncounterScoringData>();
        [SerializeField] private List<DailyChallengeCurrencyScoringData> currencyScoringData = new List<DailyChallengeCurrencyScoringData>();
        [SerializeField] private DailyChallengeGenericThresholdScoringData glyphThresholdScoringData = new DailyChallengeGenericThresholdScoringData();
        [SerializeField] private DailyChallengeGenericThresholdScoringData kwillingsThresholdScoringData = new DailyChallengeGenericThresholdScoringData();
        [SerializeField] private DailyChallengeGenericThresholdScoringData hpThresholdScoringData = new DailyChallengeGenericThresholdScoringData();

        [SerializeField] private BooleanScoringEntry questCompletionScoringData = new BooleanScoringEntry();
        public BooleanScoringEntry QuestCompletionScoringData => this.questCompletionScoringData;

        public DailyChallengeGenericThresholdScoringData GlyphThresholdScoringData => this.glyphThresholdScoringData;
        public DailyChallengeGenericThresholdScoringData KwillingsThresholdScoringData => this.kwillingsThresholdScoringData;
        public DailyChallengeGenericThresholdScoringData HpThresholdScoringData => this.hpThresholdScoringData;
        
        /// <summary>
        /// Three passes in order of precedence: an exact challenge type and tier match, then the
        /// same type with tier -1, then Neutral with tier -1 as a global default. Example rows
        /// (A,-1), (A,2), (Neutral,-1): the query (A,2) returns the second row, (A,5) returns the
        /// first, and any other type returns the third. Within a pass the earlier row wins, so
        /// later duplicates are never returned.
        /// </summary>
        public bool TryGetScoringDataForEncounter(CombatEncounterChallengeType challengeType, int tier, out DailyChallengeEncounterScoringData result)
        {
            foreach (var encounter in this.encounterScoringData)
            {
                if (encounter.ChallengeType == challengeType &&
                    encounter.Tier == tier)
                {
                    result = encounter;
                    return true;
                }
            }
            foreach (var encounter in this.encounterScoringData)
            {
                if (encounter.ChallengeType == challengeType &&
                    encounter.Tier == -1)
                {
                    result = encounter;
                    return true;
                }
            }
            // A Neutral row with a specific tier is not used as a fallback here. It is only found
            // by the first pass, when the query itself is Neutral with that tier.
            foreach (var encounter in this.encounterScoringData)
            {
                if (encounter.ChallengeType == CombatEncounterChallengeType.Neutral &&
                    encounter.Tier == -1)
                {
                    result = encounter;
                    return true;
                }
            }

            // Reached only when no Neutral row with tier -1 exists and nothing matched before it.
            result = null;
            return false;
        }
        
        /// <summary>
        /// A linear scan returning the first row for the currency type. Later duplicates are
        /// ignored, and an unlisted currency gives false with a null result.
        /// </summary>
        public bool TryGetScoringDataForCurrency(CurrencyType currencyType, out DailyChallengeCurrencyScoringData result)
        {
            foreach (var currency in this.currencyScoringData)
            {
                if (currency.CurrencyType == currencyType)
                {
                    result = currency;
                    return true;
                }
            }

            result = null;
            return false;
        }
    }

    [System.Serializable]
    public class DailyChallengeEncounterScoringData
    {
        [SerializeField] private CombatEncounterChallengeType challengeType;
        public CombatEncounterChallengeType ChallengeType => this.challengeType;

        /// <summary>
        /// Defaults to -1, the value the encounter lookup treats as matching any tier.
        /// </summary>
        [SerializeField] private int tier = -1;
        public int Tier => this.tier;

        [SerializeField] private int pointsForVictory;
        public int PointsForVictory => this.pointsForVictory;

        [SerializeField] private int pointsReducedPerTurn;
        public int PointsReducedPerTurn => this.pointsReducedPerTurn;

        /// <summary>
        /// Defaults to one. It is stored through FixWrapper so it can be serialized, and it is
        /// converted back to Fix on every read.
        /// </summary>
        [SerializeField] private FixWrapper penaltyPerHpLostMultiplier = new FixWrapper(Fix.One);
        public FixedPointy.Fix PenaltyPerHpLostMultiplier => penaltyPerHpLostMultiplier.ToFix();

        [SerializeField] private int maxHpLostTracked;
        public int MaxHpLostTracked => this.maxHpLostTracked;

        [SerializeField] private int noDamageTakenBonus;
        public int NoDamageTakenBonus => this.noDamageTakenBonus;
    }

    [System.Serializable]
    public class DailyChallengeCurrencyScoringData
    {
        [SerializeField] private CurrencyType currencyType;
        public CurrencyType CurrencyType => this.currencyType;

        /// <summary>
        /// Stored as Fix directly, unlike the wrapped multiplier above, and returned unchanged.
        /// </summary>
        [SerializeField] private Fix pointsPerLeftoverCurrency;
        public FixedPointy.Fix PointsPerLeftoverCurrency => this.pointsPerLeftoverCurrency;
    }

    [System.Serializable]
    public class DailyChallengeGenericThresholdScoringData
    {
        [SerializeField] private bool isCumulative;
        public bool IsCumulative => this.isCumulative;

        [SerializeField, Localize] private string localizedCumulativeScoreName = string.Empty;
        public string LocalizedCumulativeScoreNameKey => this.localizedCumulativeScoreName;

        /// <summary>
        /// Entries keep their serialized order. This class neither sorts them by threshold nor
        /// evaluates them.
        /// </summary>
        [SerializeField] private List<DailyChallengeGenericScoringEntry> entries = new List<DailyChallengeGenericScoringEntry>();
        public IReadOnlyList<DailyChallengeGenericScoringEntry> Entries => this.entries;

        [SerializeField] private bool victoryRequired;
        public bool VictoryRequired => this.victoryRequired;
    }

    [System.Serializable]
    public class DailyChallengeGenericScoringEntry
    {
        [SerializeField] private int threshold;
        public int Threshold => this.threshold;

        /// <summary>
        /// A per-entry name key, next to the table-level cumulative name key.
        /// </summary>
        [SerializeField, Localize] private string localizedNonCumulativeScoreNameOverride = string.Empty;
        public string LocalizedNonCumulativeScoreNameOverrideKey => this.localizedNonCumulativeScoreNameOverride;

        [SerializeField] private int score;
        public int Score => this.score;
    }

    [System.Serializable]
    public class BooleanScoringEntry
    {
        /// <summary>
        /// One name key and one score. There is no threshold, unlike the generic entries.
        /// </summary>
        [SerializeField, Localize] private string localizedScoreName = string.Empty;
        public string LocalizedScoreNameKey => this.localizedScoreName;

        [SerializeField] private int score;
        public int Score => this.score;
    }
}
