/*
 * Scoring configuration for daily challenge runs. It holds points for a run victory, a penalty for
 * a run loss, a villain turn threshold, threshold tables for glyphs, kwillings and HP, a quest
 * completion entry, and per-encounter and per-currency scoring entries. Encounter entries are
 * found by challenge type and tier with two fallbacks, and currency entries by currency type. Both
 * lookups are Try-style and return false with a null result when nothing matches. The two
 * serializable classes at the end are the entry records those lookups return.
 */
using System.Collections.Generic;
using LansaLix.SharedDataLoader;
using UnityEngine;

namespace LansaLix.Ares.SharedSOs
{
    [CreateAssetMenu(fileName = "DailyChallengeScoringData", menuName = "Artemis/DailyChallengeScoringData")]
    public class DailyChallengeScoringData : BaseData
    {
        public int PointPenaltyForRunLoss {get => pointPenaltyForRunLoss;}
		
        public int PointsForRunVictory {get => pointsForRunVictory;}
        
        public int VillainTurnsBeforeTurnPenaltyApplies {get => villainTurnsBeforeTurnPenaltyApplies;}
		
        public BooleanScoringEntry QuestCompletionScoringData {get => questCompletionScoringData;}
		
        public DailyChallengeGenericThresholdScoringData GlyphThresholdScoringData {get => glyphThresholdScoringData;}
        
        public DailyChallengeGenericThresholdScoringData KwillingsThresholdScoringData {get => kwillingsThresholdScoringData;}
        
        public DailyChallengeGenericThresholdScoringData HpThresholdScoringData {get => hpThresholdScoringData;}
		
        /// <summary>
        /// These two lists are reachable only through the Try lookups below; no getter exposes
        /// them.
        /// </summary>
        [SerializeField] private List<DailyChallengeEncounterScoringData> encounterScoringData = new List<DailyChallengeEncounterScoringData>();
        [SerializeField] private List<DailyChallengeCurrencyScoringData> currencyScoringData = new List<DailyChallengeCurrencyScoringData>();
        /// <summary>
        /// The threshold and quest entries start as new instances rather than null.
        /// </summary>
        [SerializeField] private DailyChallengeGenericThresholdScoringData glyphThresholdScoringData = new DailyChallengeGenericThresholdScoringData();
        [SerializeField] private DailyChallengeGenericThresholdScoringData kwillingsThresholdScoringData = new DailyChallengeGenericThresholdScoringData();
        [SerializeField] private DailyChallengeGenericThresholdScoringData hpThresholdScoringData = new DailyChallengeGenericThresholdScoringData();
        [SerializeField] private BooleanScoringEntry questCompletionScoringData = new BooleanScoringEntry();
        [SerializeField] private int pointsForRunVictory = 0;
        [SerializeField] private int pointPenaltyForRunLoss = 0;
        [SerializeField] private int villainTurnsBeforeTurnPenaltyApplies = 0;

	
        /// <summary>
        /// Makes three ordered passes over the same list, each returning its first match: exact
        /// type and tier, then the same type at tier -1, then a Normal entry at tier -1. Example:
        /// with entries (X, 2), (X, -1) and (Normal, -1), asking for X at tier 2 gets the first
        /// entry, X at tier 3 gets the second, and a type Y with no entries gets the third. It
        /// returns false with a null result only when no Normal tier -1 entry exists.
        /// </summary>
        public bool TryGetScoringDataForEncounter(CombatEncounterChallengeType challengeType, int tier, out DailyChallengeEncounterScoringData result) {
            //first try to get by challenge type and tier
            foreach(var encounterScoringData in encounterScoringData) {
                // Inside each loop body the name refers to the current entry and shadows the list
                // field, while the foreach collection expression still reads the field.
                if (encounterScoringData.ChallengeType == challengeType && encounterScoringData.Tier == tier) {
                    result = encounterScoringData;
                    return true;
                }
            }
            
            //fall back: Only match challenge type, but pick the -1 tier for data
            foreach(var encounterScoringData in encounterScoringData) {
                // Tier -1 serves as the any-tier entry for a challenge type and matches the
                // default of the tier field in DailyChallengeEncounterScoringData.
                if (encounterScoringData.ChallengeType == challengeType && encounterScoringData.Tier == -1) {
                    result = encounterScoringData;
                    return true;
                }
            }
            
            //fall back: just return 'normal' encounter
            foreach(var encounterScoringData in encounterScoringData) {
                // Reached only when the first two passes fail. It gives every challenge type the
                // Normal tier -1 scoring as a last resort.
                if(encounterScoringData.ChallengeType == CombatEncounterChallengeType.Normal && encounterScoringData.Tier == -1) { //Normal combat no tier
                    result = encounterScoringData;
                    return true;
                }
            }
			
            result = null;
            return false;
        }

        /// <summary>
        /// The first entry with the given currency type wins and later duplicates are ignored. No
        /// match gives false with a null result.
        /// </summary>
        public bool TryGetScoringDataForCurrency(CurrencyType currencyType, out DailyChallengeCurrencyScoringData result){
            foreach(var currencyScoringData in currencyScoringData)
            {
                if(currencyScoringData.CurrencyType == currencyType)
                {
                    result = currencyScoringData;
                    return true;
                }
            }
            result = null;
            return false;
        }

    }

    /// <summary>
    /// One encounter scoring entry, chosen by challenge type and tier in
    /// TryGetScoringDataForEncounter.
    /// </summary>
    [System.Serializable]
    public class DailyChallengeEncounterScoringData {
        public CombatEncounterChallengeType ChallengeType
        {
            get { return challengeType; }
        }

        public int Tier
        {
            get { return tier; }
        }
        
        public int PointsForVictory
        {
            get { return pointsForVictory; }
        }
        
        public int PointsReducedPerTurn
        {
            get { return pointsReducedPerTurn; }
        }
        
        public FixedPointy.Fix PenaltyPerHpLostMultiplier
        {
            // Converted from the serialized wrapper through ToFix on every read; it defaults to
            // Fix.One.
            get { return penaltyPerHpLostMultiplier.ToFix(); }
        }
        
        public int MaxHpLostTracked
        {
            get { return maxHpLostTracked; }
        }
        
        public int NoDamageTakenBonus
        {
            get { return noDamageTakenBonus; }
        }

        [SerializeField] private CombatEncounterChallengeType challengeType;
        /// <summary>
        /// Defaults to -1, the tier-independent value that TryGetScoringDataForEncounter falls back
        /// to. An entry left at -1 matches the exact-tier pass only when tier -1 is requested.
        /// </summary>
        [SerializeField] private int tier = -1;
        [SerializeField] private int pointsForVictory;
        [SerializeField] private int pointsReducedPerTurn = 0;
        
        [SerializeField] private FixWrapper penaltyPerHpLostMultiplier = new FixWrapper(FixedPointy.Fix.One);

        [SerializeField] private int maxHpLostTracked = 0;
        [SerializeField] private int noDamageTakenBonus = 0;
    }
    
    [System.Serializable]
    public class DailyChallengeCurrencyScoringData {
        public CurrencyType CurrencyType
        {
            get { return currencyType; }
        }
        
        public FixedPointy.Fix PointsPerLeftoverCurrency
        {
            get { return pointsPerLeftoverCurrency; }
        }

        [SerializeField] private CurrencyType currencyType;
        /// <summary>
        /// Stored directly as a Fix, unlike the wrapped multiplier in the encounter entry.
        /// </summary>
        [SerializeField] private FixedPointy.Fix pointsPerLeftoverCurrency;
    }
}
