/*
 * Store cosmetic item shapes: a single item with prices and optional bundle contents, plus
 * single-item and list wrappers.
 */
using System;

namespace LansaLix.Ares.Networking
{
	[Serializable]
	public class StoreCosmeticItem
	{
		public string id   = "";
		public string type = "";
		public bool   isPurchasable;
		public int    premiumCurrencyCost;
		public int    originalPremiumCurrencyCost;

		public StoreCosmeticItem[] bundleCosmeticItems = new StoreCosmeticItem[0];

		/// <summary>
		/// True when nested items exist; an item with an empty array is a single item.
		/// </summary>
		public bool IsBundle()
		{
			return bundleCosmeticItems.Length > 0;
		}
		
		/// <summary>
		/// Compares the two prices: original 500 against current 400 is a discount, and equal
		/// prices are not.
		/// </summary>
		public bool IsDiscount()
		{
			return originalPremiumCurrencyCost > premiumCurrencyCost;
		}
	}

	public class CosmeticItemWrapper
	{
		public StoreCosmeticItem storeCosmeticItem = new StoreCosmeticItem();
	}

	public class CosmeticItemsWrapper
	{
		public const string CosmeticType  = "Cosmetic";
		public const string BattlePassType  = "BattlePass";

		public StoreCosmeticItem[] storeCosmeticItems = new StoreCosmeticItem[0];
	}
}
