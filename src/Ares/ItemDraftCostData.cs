/*
 * Table of base draft costs per item rarity, where the cost for a rarity is raised by a percentage
 * stat.
 */
using System;
using System.Collections.Generic;
using FixedPointy;
using LansaLix;
using UnityEngine;

namespace LansaLix.Ares
{
	public sealed class ItemDraftCostData : BaseData
	{
	    [SerializeField]
	    List<ItemDraftCostDataEntry> draftCostEntries = new List<ItemDraftCostDataEntry>();

	    public int CostForRarity(RarityType rarity, int multiplierStat)
	    {
	        foreach (var entry in draftCostEntries)
	        {
	            if (entry.Rarity == rarity)
	            {
	                var cost = entry.Cost;
	                // Adds ceil(cost * multiplierStat / 100) in fixed point; e.g. cost 50 with
	                // stat 15 gives 50 + ceil(7.5) = 58. The first entry for the rarity wins.
	                return cost + (int)FixMath.Ceiling((Fix)(cost * multiplierStat) / (Fix)100);
	            }
	        }
	        Log.Error(LogGroups.Gameplay, $"No global cost for drafting items of rarity {rarity} specified. Using 0.");
	        return 0;
	    }
	    
	}

	[Serializable]
	public class ItemDraftCostDataEntry
	{
	    [SerializeField]
	    RarityType rarity;
	    [SerializeField]
	    int cost;

	    public RarityType Rarity => rarity;
	    public int Cost => cost;

	}
}
