/*
 * Asset holding title and description text for each run type, plus one separate entry for
 * challenge runs. The lookup takes the first entry whose run type matches. For a Ranked run
 * flagged as a challenge it returns the challenge entry instead, but only if the list also has a
 * Ranked entry.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Localization;

namespace LansaLix.UI
{
    [CreateAssetMenu(fileName = "RunTypeVisualData", menuName = "Artemis/AllGameData/RunTypeVisualData")]
    public sealed class RunTypeVisualData : ScriptableObject
    {
        public bool TryGetEntryForRunType(RunType runType, bool isChallengeRun, out RunTypeVisualEntry result)
        {
            foreach (var entry in entries)
            {
                if (entry.RunType == runType)
                {
                    result = entry;
                    // The challenge flag is ignored for every run type except Ranked. If Ranked
                    // has no list entry, the method returns false even for a challenge run.
                    if(runType == RunType.Ranked && isChallengeRun)
                    {
                        result = challengeRunTypeVisualEntry;
                    }
                    return true;
                }
            }

            // On failure the result is null.
            result = null;
            return false;
        }
        
        
        [SerializeField] List<RunTypeVisualEntry> entries = new List<RunTypeVisualEntry>();
        [SerializeField] RunTypeVisualEntry challengeRunTypeVisualEntry = new RunTypeVisualEntry();
    }

    [System.Serializable]
    public sealed class RunTypeVisualEntry
    {
        public RunType RunType => runType;
        public LocalizedString TitleLocString => titleLocString;
        public LocalizedString DescriptionLocString => descriptionLocString;
        
        
        [SerializeField] RunType runType;
        [SerializeField] LocalizedString titleLocString;
        [SerializeField] LocalizedString descriptionLocString;
    }
}
