/*
 * Equipment items for inventory: each Equipment has a data id, item level, rolls and dynamic
 * stats. EquipmentWrapper holds an array of them behind IInventoryItemWrapper and answers queries
 * about the first entry.
 */
using System;
using Newtonsoft.Json;

namespace LansaLix.Ares.Networking
{
	[Serializable]
	public sealed class Equipment
	{
		[JsonProperty("lev")] public int                  itemLevel        ;
		[JsonProperty("id")]  public string               dataId    = "";
		[JsonProperty("rol")] public EquipmentRolls       rolls     = new EquipmentRolls();
		[JsonProperty("dst")] public EquipmentDynamicStats dynamicStats = new EquipmentDynamicStats();

		public Equipment()
		{
		}

		/// <summary>
		/// Stores the given rolls and stats references as-is, so null arguments replace the default
		/// instances.
		/// </summary>
		public Equipment(string setDataId, int setItemLevel, EquipmentRolls setRolls, EquipmentDynamicStats setDynamicStats)
		{
			dataId       = setDataId;
			itemLevel    = setItemLevel;
			rolls        = setRolls;
			dynamicStats = setDynamicStats;
		}
	}

	[Serializable]
	public sealed class EquipmentWrapper : IInventoryItemWrapper
	{
		[JsonProperty("eqp")] public Equipment[] equipments = new Equipment[0];

		// IInventoryItemWrapper interface
		public EntityType GetEntityType() { return EntityType.Equipment; }
		public bool       IsEmpty()       { return this.equipments.Length == 0; }

		public string GetFirstDataId()
		{
			if (!IsEmpty()) return this.equipments[0].dataId;
			return string.Empty;
		}

		/// <summary>
		/// Falls back to level 1, not 0, when there are no equipments.
		/// </summary>
		public int GetFirstItemLevel()
		{
			if (!IsEmpty()) return this.equipments[0].itemLevel;
			return 1;
		}

		/// <summary>
		/// Returns false for an empty array and also when the first slot holds null.
		/// </summary>
		public bool TryGetFirstEquipment(out Equipment outEquipment)
		{
			outEquipment = null;
			if (this.equipments.Length > 0)
			{
				outEquipment = this.equipments[0];
			}

			return outEquipment != null;
		}
	}
}
