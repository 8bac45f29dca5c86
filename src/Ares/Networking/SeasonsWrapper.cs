using System;
using Newtonsoft.Json;

namespace LansaLix.Ares.Networking
{
	/// <summary>
	/// A player's season state: the current season and slice, the rewards claimed and pending, the
	/// progress per reward season and the level reached in earlier seasons.
	/// </summary>
	[Serializable]
	public sealed class Season
	{
		[JsonProperty("cur")] public string currentSeasonGuid = "";
		[JsonProperty("sli")] public string currentSeasonSliceGuid = "";
		[JsonProperty("sel")] public string selectedRewardSeasonGuid = "";
		[JsonProperty("clm")] public ClaimedSeasonReward[] claimedSeasonRewards = new ClaimedSeasonReward[0];
		[JsonProperty("pnd")] public PendingSeasonReward[] pendingSeasonRewards = new PendingSeasonReward[0];
		[JsonProperty("prg")] public SeasonProgress[] allRewardSeasonsProgress = new SeasonProgress[0];
		[JsonProperty("iup")] public int seasonItemUnlockProgress;
		[JsonProperty("cac")] public string[] completedAuthoredChallengeGuids = new string[0];
		[JsonProperty("lvh")] public SeasonLevelHistoryEntry[] seasonLevelHistory = new SeasonLevelHistoryEntry[0];

		public Season()
		{
		}
	}

	/// <summary>
	/// Saved blob holding the player's season state.
	/// </summary>
	[Serializable]
	public sealed class SeasonsWrapper : IPlayerSaveJsonBlob, SeasonsWrapper.IReadonly
	{
		public interface IReadonly
		{
			string GetCurrentSeasonGuid();
		}

		// IPlayerSaveJsonBlob interface
		[JsonProperty("ver")] public int version;
		public int Version
		{
			get => version;
			set => version = value;
		}

		public int? OriginalVersion { get; set; }

		[JsonProperty("sea")] public Season season = new Season();

		public SeasonsWrapper()
		{
		}

		public SeasonsWrapper(int setVersion, Season setSeason)
		{
			version = setVersion;
			season = setSeason;
		}

		// IReadonly interface
		public string GetCurrentSeasonGuid()
		{
			return season?.currentSeasonGuid ?? string.Empty;
		}
	}
}
