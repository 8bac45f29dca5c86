/*
 * An asset holding vestige set visuals: a frame sprite per rarity and a table of rarity lists
 * indexed by the set's tier count. A set's rarity comes from counting the tiers whose threshold
 * its stat meets. That count indexes into the rarity list of the row chosen by total tiers, with
 * both indices clamped. SortVestigeSetStates orders sets by that rarity, then by tier count, then
 * by localized name.
 */
using System;
using System.Collections.Generic;
using LansaLix.Ares.SharedSOs;
using UnityEngine;

namespace LansaLix
{
    [CreateAssetMenu(fileName = "VestigeSetVisualData", menuName = "Artemis/AllGameData/VestigeSetVisualData")]
    public sealed class VestigeSetVisualData : ScriptableObject
    {
        [Serializable]
        public sealed class VestigeRarityTierEntry
        {
            [SerializeField]
            public List<LansaLix.Ares.RarityType> rarities = new List<LansaLix.Ares.RarityType>();
        }

        [Serializable]
        public sealed class VestigeSetVisualEntry
        {
            [SerializeField]
            public LansaLix.Ares.RarityType rarityType;

            [SerializeField]
            public Sprite frame;
        }

        [SerializeField]
        private List<VestigeRarityTierEntry> rarityTierEntries = new List<VestigeRarityTierEntry>();

        [SerializeField]
        private List<VestigeSetVisualEntry> vestigeSetEntries = new List<VestigeSetVisualEntry>();

        /// <summary>
        /// Uses a linear search. An unmatched rarity falls back to the first entry's frame, so
        /// vestigeSetEntries needs at least one entry.
        /// </summary>
        public Sprite GetFrameForRarity(LansaLix.Ares.RarityType rarityType)
        {
            foreach (var entry in vestigeSetEntries)
            {
                if (entry.rarityType == rarityType)
                {
                    return entry.frame;
                }
            }
            return vestigeSetEntries[0].frame;
        }

        public void SortVestigeSetStates(List<VestigeSetState> vestigeSetStates, LocalizationSystem.State.IReadonly localizationRo)
        {
            vestigeSetStates.Sort((a, b) =>
            {

                var setBonusTiersA = a.vestigeSetData.SetTiers;
                var setBonusTiersB = b.vestigeSetData.SetTiers;

                var numTiersA = setBonusTiersA.Count;
                var numTiersB = setBonusTiersB.Count;

                var statValueA = a.statEntryState.StatValue;
                var statValueB = b.statEntryState.StatValue;

                var rarityA = GetRarityForVestigeSet(setBonusTiersA, statValueA);
                var rarityB = GetRarityForVestigeSet(setBonusTiersB, statValueB);

                // Sorts by ascending rarity, then puts sets with more tiers first, then orders
                // names descending and case-insensitively, because textB is compared to textA.
                // Names are only localized when the first two keys tie.
                if (rarityA != rarityB)
                {
                    return rarityA.CompareTo(rarityB);
                }
                if (numTiersA != numTiersB)
                {
                    return numTiersB.CompareTo(numTiersA);
                }

                var textA = localizationRo.Localize(a.vestigeSetData.HelperData.NameKey);
                var textB = localizationRo.Localize(b.vestigeSetData.HelperData.NameKey);

                return String.Compare(textB, textA, StringComparison.InvariantCultureIgnoreCase);
            });
        }

        public LansaLix.Ares.RarityType GetRarityForVestigeSet(IReadOnlyList<VestigeSetTier> setBonusTiers, int statValue)
        {
            (int numTiersComplete, int totalTiers) = GetNumCompletedTiers(setBonusTiers, statValue);

            // Worked example: 4 tiers with thresholds 2, 4, 6 and 8 and a stat of 5. Two tiers are
            // complete, giving index 1, and totalTiers becomes row 3 after clamping, so the result
            // is rarities[1] of that row. If no tier is met, the index is -1 and the result is
            // None.
            numTiersComplete -= 1; // subtract 1 to make it 0 indexed
            if (numTiersComplete < 0)
            {
                return LansaLix.Ares.RarityType.None;
            }

            // Sets with more tiers than there are rows use the last row. A completed count past a
            // row's length uses that row's last rarity.
            totalTiers = Mathf.Clamp(totalTiers - 1, 0, rarityTierEntries.Count - 1); // subtract 1 to make it 0 indexed

            var rarityArray = rarityTierEntries[totalTiers];
            numTiersComplete = Mathf.Clamp(numTiersComplete, 0, rarityArray.rarities.Count - 1);

            return rarityArray.rarities[numTiersComplete];
        }

        public (int, int) GetNumCompletedTiers(IReadOnlyList<VestigeSetTier> setBonusTiers, int statValue)
        {
            int totalTiers = setBonusTiers.Count;
            int numTiersComplete = 0;
            foreach (var tier in setBonusTiers)
            {
                // Each tier is counted on its own, so the thresholds do not need to be in sorted
                // order.
                if (tier.StatThreshold <= statValue)
                {
                    numTiersComplete += 1;
                }
            }
            return (numTiersComplete, totalTiers);
        }
    }
}
