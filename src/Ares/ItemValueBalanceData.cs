using System.Collections.Generic;
using FixedPointy;
using UnityEngine;

namespace LansaLix.Ares
{
	/// <summary>
	/// Base amount of one currency; serialized defaults are zero, while Default is one Gold.
	/// </summary>
	[System.Serializable]
	public sealed class CurrencyBaseAmount : IPurchasable
	{
		[SerializeField]
		private CurrencyType currencyType;

		[SerializeField]
		private FixWrapper baseAmount = FixWrapper.Zero;

		/// <summary>
		/// The static Default instances are shared and mutable, so changing one affects every user
		/// of it.
		/// </summary>
		public static CurrencyBaseAmount Default = new CurrencyBaseAmount { currencyType = CurrencyType.Gold, baseAmount = FixWrapper.One };

		public CurrencyType CurrencyType => currencyType;
		public Fix BaseAmount => baseAmount.ToFix();
		/// <summary>
		/// Cast from Fix to int first, then widened to long, so the cost stays within int range.
		/// </summary>
		public long CurrencyCost => (int)BaseAmount;
	}

	[System.Serializable]
	public sealed class CurrencyMultiplier
	{
		[SerializeField]
		private CurrencyType currencyType;

		[SerializeField]
		private FixWrapper multiplier = FixWrapper.One;

		/// <summary>
		/// One Gold at a multiplier of one, so applying it leaves the value unchanged.
		/// </summary>
		public static CurrencyMultiplier Default = new CurrencyMultiplier { currencyType = CurrencyType.Gold, multiplier = FixWrapper.One };

		public CurrencyType CurrencyType => currencyType;
		public Fix Multiplier => multiplier.ToFix();
	}

	/// <summary>
	/// This is just used for balance testing, as it allows a real-time iteration of item sell prices.
	/// If this is to become an open-world currency, perhaps this should be removed.
	/// </summary>
	[System.Serializable]
	public sealed class ItemValueBalanceData
	{
		/// <summary>
		/// Sell value is assembled from three lists: per-type base amounts, then rarity and level
		/// multipliers, each keyed by currency.
		/// </summary>
		[SerializeField]
		private List<ItemValueEquipmentTypeBalanceData> sellValueEquipmentTypeBaseAmounts = new List<ItemValueEquipmentTypeBalanceData>();

		[SerializeField]
		private List<ItemValueItemRarityBalanceData> sellValueItemRarityMultipliers = new List<ItemValueItemRarityBalanceData>();

		[SerializeField]
		private List<CurrencyMultiplier> sellValueItemLevelMultipliers = new List<CurrencyMultiplier>();


		public IReadOnlyList<ItemValueEquipmentTypeBalanceData> SellValueEquipmentTypeBaseAmounts => sellValueEquipmentTypeBaseAmounts;
		public IReadOnlyList<ItemValueItemRarityBalanceData> SellValueItemRarityMultipliers => sellValueItemRarityMultipliers;
		public IReadOnlyList<CurrencyMultiplier> SellValueItemLevelMultipliers => sellValueItemLevelMultipliers;
	}

	[System.Serializable]
	public sealed class ItemValueEquipmentTypeBalanceData
	{
		/// <summary>
		/// Defaults to NONE, so an entry whose type is never set matches no real equipment type.
		/// </summary>
		[SerializeField]
		private EquipmentType equipmentType = EquipmentType.NONE;
		//This is like gold value and spell focus value. The most basic amount of each for this item type, before rolling on anything else.

		[SerializeField]
		private List<CurrencyBaseAmount> baseAmounts = new List<CurrencyBaseAmount>();

		public EquipmentType EquipmentType => equipmentType;
		public IReadOnlyList<CurrencyBaseAmount> BaseAmounts => baseAmounts;
	}

	[System.Serializable]
	public sealed class ItemValueItemRarityBalanceData
	{
		/// <summary>
		/// Rarity key for this set of per-currency multipliers.
		/// </summary>
		[SerializeField]
		private RarityType itemRarityType;

		[SerializeField]
		private List<CurrencyMultiplier> multipliers = new List<CurrencyMultiplier>();


		public RarityType ItemRarityType => itemRarityType;
		public IReadOnlyList<CurrencyMultiplier> Multipliers => multipliers;
	}
}
