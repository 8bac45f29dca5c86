/*
 * Holds serialized settings for scoring a daily challenge by thresholds. The first type stores a
 * set of flags and a list of entries. Each entry pairs a threshold with a score and an optional
 * name-override key. A separate entry type holds a single score with its own name key. All members
 * are read-only from code, and every value comes from serialized data.
 */
using System.Collections.Generic;
using UnityEngine;

namespace LansaLix.Ares.SharedSOs
{
    [System.Serializable]
    public class DailyChallengeGenericThresholdScoringData
    {
        public bool IsCumulative => isCumulative;
        public bool VictoryRequired => victoryRequired;
        public IReadOnlyList<DailyChallengeGenericScoringEntry> Entries => entries;
        /// <summary>
        /// Returns the stored localization key, not resolved text, and it stays empty unless it is
        /// set in data.
        /// </summary>
        public string LocalizedCumulativeScoreNameKey => localizedCumulativeScoreName;
        
        [SerializeField] private bool isCumulative;
        [SerializeField, Localize] private string localizedCumulativeScoreName = string.Empty;
        [SerializeField] private bool victoryRequired;
        [SerializeField] private List<DailyChallengeGenericScoringEntry> entries = new List<DailyChallengeGenericScoringEntry>();
    }  
    
    [System.Serializable]
    public class DailyChallengeGenericScoringEntry
    {
        public int Threshold => threshold;
        public int Score => score;
        /// <summary>
        /// Empty by default, in which case the entry gives no override key.
        /// </summary>
        public string LocalizedNonCumulativeScoreNameOverrideKey => localizedNonCumulativeScoreNameOverride;

        [SerializeField] private int threshold;
        [SerializeField] private int score;
        [SerializeField, Localize] private string localizedNonCumulativeScoreNameOverride = string.Empty;
    }

    /// <summary>
    /// Holds one score with its own name key, with no threshold.
    /// </summary>
    [System.Serializable]
    public class BooleanScoringEntry
    {
        public int Score => score;
        public string LocalizedScoreNameKey => localizedScoreName;
        
        [SerializeField] private int score;
        [SerializeField, Localize] private string localizedScoreName = string.Empty;
    }
}
