/*
 * Player save blob for cosmetic vault state: the day a vault was last seen, the guardians fought
 * since then and a history of per-day entries, each stored under a short JSON key. Its version is
 * read and written through the Version property required by the blob interface.
 */
using System;
using Newtonsoft.Json;

namespace LansaLix.Ares.Networking
{
	[Serializable]
	public sealed class CosmeticVaultWrapper : IPlayerSaveJsonBlob
	{
		/// <summary>
		/// Sentinel for dayLastVaultSeen meaning no day has been recorded; new blobs start with it.
		/// </summary>
		public const int DayOfYearUnset = -1;
	
		[JsonProperty("ver")]
		public int version = 0;
		[JsonProperty("dlvs")]
		public int dayLastVaultSeen = DayOfYearUnset;
		[JsonProperty("gfs")]
		public int guardiansFoughtSinceLastVaultSeen = 0;
		[JsonProperty("cvh")]
		public CosmeticVaultHistoryEntryWrapper[] vaultHistory = new CosmeticVaultHistoryEntryWrapper[0];

		public CosmeticVaultWrapper() { }
		
		public CosmeticVaultWrapper(int setVersion, int setDayLastVaultSeen, int setGuardiansFoughtSinceLastVaultSeen, CosmeticVaultHistoryEntryWrapper[] setVaultHistory)
		{
			version = setVersion;
			dayLastVaultSeen = setDayLastVaultSeen;
			guardiansFoughtSinceLastVaultSeen = setGuardiansFoughtSinceLastVaultSeen;
			vaultHistory = setVaultHistory;
		}

		#region IJsonBlob

		public int Version
		{
			get { return this.version; }
			set { this.version = value; }
		}

		public int? OriginalVersion { get; set; }

		#endregion
	}
}
