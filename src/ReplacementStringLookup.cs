/*
 * Builds a dictionary from keyword to entry out of every replacement string asset in a collection,
 * and answers lookups by keyword. Init must run before any lookup succeeds, and its body runs only
 * once.
 */
using System.Collections.Generic;

namespace LansaLix
{
    public sealed class ReplacementStringLookup : IReplacementStringLookup
    {
        public void Init(AllReplacementStringsData replacementStringsData)
        {
            // Later Init calls return at once, even if the first call received null data, so the
            // dictionary is never rebuilt.
            if (initialized)
            {
                return;
            }

            initialized = true;

            Log.Assert(LogGroups.Localization, replacementStringsData != null);

            if (replacementStringsData == null)
            {
                return;
            }

            IReadOnlyList<ReplacementStringsData> setIds = replacementStringsData.AllReplacementStrings;
            Log.Assert(LogGroups.Localization, setIds != null);

            if (setIds == null)
            {
                return;
            }

            foreach (ReplacementStringsData replacementStrings in setIds)
            {
                foreach (ReplacementStringData replacementData in replacementStrings.ReplacementStrings)
                {
                    // The first entry for a keyword wins; later duplicates are skipped, with a
                    // warning that names the collection asset.
                    if (!replacementsDict.ContainsKey(replacementData.Keyword))
                    {
                        replacementsDict.Add(replacementData.Keyword, replacementData);
                    }
                    else
                    {
                        Log.Warning(LogGroups.Localization,
                            $"Duplicate keyword in {replacementStringsData.name}: {replacementData.Keyword}");
                    }
                }
            }
        }

        public bool TryGetReplacementString(string replacementStringParamName, out ReplacementStringData replacementStringData)
        {
            // Before Init, or for an unknown keyword, returns false and a null entry.
            return replacementsDict.TryGetValue(replacementStringParamName, out replacementStringData);
        }

        private bool initialized;
        private readonly Dictionary<string, ReplacementStringData> replacementsDict = new Dictionary<string, ReplacementStringData>();
    }
}
