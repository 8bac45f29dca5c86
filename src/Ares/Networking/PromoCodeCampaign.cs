using System;

namespace LansaLix.Ares.Networking
{
	/// <summary>
	/// What claiming a promo code granted: cosmetic item ids and IAP item codes (premium currency).
	/// </summary>
	[Serializable]
	public sealed class PromoCodeCampaign
	{
		public string[] rewardCosmeticItemIds = new string[0];
		public int[] rewardIapItemCodes = new int[0];

		public PromoCodeCampaign()
		{
		}
	}
}
