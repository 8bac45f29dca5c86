/*
 * Maps each item rarity to a base draft cost and raises it by a percentage stat.
 */
using System.Collections.Generic;
using FixedPointy;
using LansaLix.SharedDataLoader;
using UnityEngine;
using UnityEngine.Serialization;

namespace LansaLix.Ares.SharedSOs
{
    public sealed class ItemDraftCostData : BaseData
    {
        [SerializeField]
        private List<ItemDraftCostDataEntry> draftCostEntries = new List<ItemDraftCostDataEntry>();

        public int CostForRarity(RarityType rarity, int multiplierStat)
        {
            // The first entry with a matching rarity is used. A missing rarity logs an error and
            // costs 0.
            foreach (var entry in draftCostEntries)
            {
                if (entry.Rarity == rarity)
                {
                    int cost = entry.Cost;
                    // The product is divided as integers before the Fix conversion, so the added
                    // part is truncated: cost 50 with stat 25 gives 50 + 1250 / 100 = 50 + 12 =
                    // 62.
                    return cost + (int)FixMath.Ceiling((Fix)(cost * multiplierStat / 100));
                }
            }
            Log.Error(LogGroups.Gameplay, $"No global cost for drafting items of rarity {rarity} specified. Using 0.");
            return 0;
        }
    }
    
    [System.Serializable]
    public class ItemDraftCostDataEntry
    {
        [SerializeField] private RarityType rarity;
        [SerializeField] private int cost;

        public RarityType Rarity => rarity;

        public int Cost => cost;
    }
}
