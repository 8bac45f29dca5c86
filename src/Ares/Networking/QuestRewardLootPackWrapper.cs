/*
 * Quest rewards as loot packs, each with a data id and a level, stored under short JSON keys. The
 * wrapper reports the first pack's id and level. When the array is empty, it reports an empty
 * string and level 1.
 */
using System;
using Newtonsoft.Json;

namespace LansaLix.Ares.Networking
{
	[Serializable]
	public sealed class QuestRewardLootPack
	{
		[JsonProperty("id")]  public string dataId = "";
		/// <summary>
		/// The default of 1 matches the level GetFirstItemLevel reports for an empty wrapper.
		/// </summary>
		[JsonProperty("lvl")] public int lootLevel = 1;

		public QuestRewardLootPack() { }

		public QuestRewardLootPack(string setDataId, int setLootLevel)
		{
			dataId = setDataId;
			lootLevel = setLootLevel;
		}
	}

	[Serializable]
	public sealed class QuestRewardLootPackWrapper : IInventoryItemWrapper
	{
		/// <summary>
		/// Starts empty so IsEmpty and GetFirstDataId do not hit a null array.
		/// </summary>
		[JsonProperty("ltp")] public QuestRewardLootPack[] lootPacks = new QuestRewardLootPack[0];

		public EntityType GetEntityType() => EntityType.QuestRewardLootPack;
		public bool IsEmpty() => lootPacks.Length == 0;

		/// <summary>
		/// Only the first pack is read, and any others are ignored here.
		/// </summary>
		public string GetFirstDataId() => IsEmpty() ? string.Empty : lootPacks[0].dataId;
		public int GetFirstItemLevel() => IsEmpty() ? 1 : lootPacks[0].lootLevel;
	}
}
