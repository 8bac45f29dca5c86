/*
 * Holds the loot generation tuning: per-rarity stat multipliers and attribute counts, per-stat
 * minimum, maximum and level-scaling values, and per-equipment-type slot values. LootGenData keeps
 * one list of each kind. Its lookups scan the matching list in order and return the first entry
 * that matches. When a lookup finds nothing, it raises a Log.Assert in the Gameplay group and
 * returns null, so callers have to handle a null result.
 */
using System.Collections.Generic;
using FixedPointy;
using UnityEngine;

namespace LansaLix.Ares
{
	[System.Serializable]
	public sealed class LootGenRarityData
	{
		[SerializeField]
		private RarityType rarityType = RarityType.Common;

		[SerializeField]
		private FixWrapper statMultiplier = new FixWrapper(Fix.Ratio(1, 1));

		[SerializeField]
		private int numPowerAttributes;

		[SerializeField]
		private int numUtilityAttributes;

		/// <summary>
		/// One-line getters; GetStatMultiplier converts the stored FixWrapper each time it is
		/// called.
		/// </summary>
		public RarityType GetRarityType() { return rarityType; }
		public int GetNumPowerAttributes() { return numPowerAttributes; }
		public int GetNumUtilityAttributes() { return numUtilityAttributes; }
		public Fix GetStatMultiplier() { return statMultiplier.ToFix(); }
	}

	[System.Serializable]
	public sealed class LootGenStatData
	{
		[SerializeField]
		private StatData statData;

		/// <summary>
		/// Fix.Ratio(1, 1) is one and Fix.Ratio(2, 1) is two, so an unedited stat runs from a
		/// minimum of one to a maximum of two with a level scalar of one.
		/// </summary>
		[SerializeField]
		private FixWrapper minStat = new FixWrapper(Fix.Ratio(1, 1));

		[SerializeField]
		private FixWrapper maxStat = new FixWrapper(Fix.Ratio(2, 1));

		[SerializeField]
		private FixWrapper levelScalar = new FixWrapper(Fix.Ratio(1, 1));

		public StatData GetStatData() { return statData; }
		public Fix GetMinStat() { return minStat.ToFix(); }
		public Fix GetMaxStat() { return maxStat.ToFix(); }
		public Fix GetLevelScalar() { return levelScalar.ToFix(); }
	}

	[System.Serializable]
	public sealed class LootGenSlotData
	{
		[SerializeField]
		private EquipmentType equipmentType;

		[SerializeField]
		private FixWrapper slotValue = new FixWrapper(Fix.Ratio(1, 1));

		public EquipmentType GetEquipmentType() { return equipmentType; }
		public Fix GetSlotValue() { return slotValue.ToFix(); }
	}

	[System.Serializable]
	public sealed class LootGenData
	{
		[SerializeField]
		private List<LootGenRarityData> rarityDataList = new List<LootGenRarityData>();

		[SerializeField]
		private List<LootGenStatData> statDataList = new List<LootGenStatData>();

		[SerializeField]
		private List<LootGenSlotData> slotDataList = new List<LootGenSlotData>();

		/// <summary>
		/// Returns the backing list typed as IReadOnlyCollection, which is a view and not a copy.
		/// </summary>
		public IReadOnlyCollection<LootGenRarityData> GetRarityDataList() { return rarityDataList; }

		public LootGenRarityData GetRarityData(RarityType forRarityType)
		{
			foreach (LootGenRarityData rarityData in rarityDataList)
			{
				if (rarityData.GetRarityType() == forRarityType)
				{
					return rarityData;
				}
			}

			// The condition is the constant false, so reaching this line always raises the
			// assertion, with the missing rarity named in the message.
			Log.Assert(LogGroups.Gameplay, false, $"Missing Rarity {forRarityType} in LootGenData!");
			return null;
		}

		public IReadOnlyCollection<LootGenStatData> GetStatDataList() { return statDataList; }

		/// <summary>
		/// Matches on the Guid of each entry's StatData, so an entry whose StatData is null throws
		/// a NullReferenceException when the scan reaches it.
		/// </summary>
		public LootGenStatData GetLootGenStatData(string statDataGuid, bool expectToFind = true)
		{
			foreach (LootGenStatData statData in statDataList)
			{
				if (statData.GetStatData().Guid == statDataGuid)
				{
					return statData;
				}
			}

			// The assertion passes when expectToFind is false, so a caller probing for an optional
			// stat gets null quietly. With the default of true, a miss fails the assertion.
			Log.Assert(LogGroups.Gameplay, !expectToFind, $"Missing StatData {statDataGuid} in LootGenData!");
			return null;
		}

		public IReadOnlyCollection<LootGenSlotData> GetSlotDatas() { return slotDataList; }

		public LootGenSlotData GetSlotGenSlotData(EquipmentType forEquipmentType)
		{
			foreach (LootGenSlotData slotData in slotDataList)
			{
				if (slotData.GetEquipmentType() == forEquipmentType)
				{
					return slotData;
				}
			}

			// As with rarities, a missing equipment type always raises the assertion before null
			// is returned.
			Log.Assert(LogGroups.Gameplay, false, $"Missing EquipmentType {forEquipmentType} in LootGenData!");
			return null;
		}
	}
}
