/*
 * Describes one loot entry through several optional serialized references. TryGetLoot returns the
 * first non-null reference in a fixed priority order, together with its type. TryGetLootList reads
 * the loot list on its own, so one entry can carry both an item and a list. Each of the two typed
 * constructors sets just one reference and leaves the rest null.
 */
using System;
using UnityEngine;

namespace LansaLix.Ares
{
	[System.Serializable]
	public sealed class LootData
	{
		[SerializeField]
		private EquipmentData equipmentData;
		[SerializeField]
		private PlainItemData plainItemData;
		[SerializeField]
		private CurrencyData currencyData;
		[SerializeField]
		private HealthPodData healthPodData;
		[SerializeField]
		private LootListData lootListData;
		[SerializeField]
		private QuestRewardLootPackData questRewardLootPackData;
		[SerializeField]
		private PlayerRecordLootPackData playerRecordLootPackData;

		public LootData()
		{
		}

		public LootData(EquipmentData setEquipmentData)
		{
			equipmentData = setEquipmentData;
		}

		public LootData(PlainItemData setPlainItemData)
		{
			plainItemData = setPlainItemData;
		}

		/// <summary>
		/// Tests equipment, currency, health pod, plain item, quest reward pack and then player
		/// record pack, so plainItemData is declared second but checked fourth. If both
		/// equipmentData and currencyData are set, only the equipment comes back. With none set,
		/// both out values stay null and the method returns false.
		/// </summary>
		public bool TryGetLoot(out IItemable item, out System.Type type)
		{
			item = null;
			type = null;

			if (equipmentData != null)
			{
				item = equipmentData;
				type = typeof(EquipmentData);
			}
			else if (currencyData != null)
			{
				item = currencyData;
				type = typeof(CurrencyData);
			}
			else if (healthPodData != null)
			{
				item = healthPodData;
				type = typeof(HealthPodData);
			}
			else if (plainItemData != null)
			{
				item = plainItemData;
				type = typeof(PlainItemData);
			}
			else if (questRewardLootPackData != null)
			{
				item = questRewardLootPackData;
				type = typeof(QuestRewardLootPackData);
			}
			else if (playerRecordLootPackData != null)
			{
				item = playerRecordLootPackData;
				type = typeof(PlayerRecordLootPackData);
			}

			return item != null;
		}

		/// <summary>
		/// Works apart from TryGetLoot. It returns true with the list whenever lootListData is set,
		/// and false with null otherwise.
		/// </summary>
		public bool TryGetLootList(out LootListData lootList)
		{
			bool outFoundLootList = false;
			lootList = null;
			if (lootListData != null)
			{
				lootList = lootListData;
				outFoundLootList = true;
			}
			return outFoundLootList;
		}

	}
}
