/*
 * Serializable record of how many vaults were seen on a given day of year, written to JSON under
 * the short keys doy and nvs.
 */
using System;
using Newtonsoft.Json;

namespace LansaLix.Ares.Networking
{
	[Serializable]
	public sealed class CosmeticVaultHistoryEntryWrapper
	{
		[JsonProperty("doy")]
		public int dayOfYear;
		[JsonProperty("nvs")]
		public int numVaultsSeen;

		public CosmeticVaultHistoryEntryWrapper() { }

		public CosmeticVaultHistoryEntryWrapper(int setDayOfYear, int setNumVaultsSeen)
		{
			dayOfYear = setDayOfYear;
			numVaultsSeen = setNumVaultsSeen;
		}
	}
}
