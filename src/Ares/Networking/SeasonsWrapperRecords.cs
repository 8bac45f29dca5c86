using System;
using Newtonsoft.Json;

namespace LansaLix.Ares.Networking
{
	/// <summary>
	/// Saved copy of a player's progress level in one reward season.
	/// </summary>
	[Serializable]
	public sealed class SeasonProgress
	{
		[JsonProperty("sea")] public string progressForSeasonDataGuid = "";
		[JsonProperty("lvl")] public int progressLevelForSeason;

		public SeasonProgress()
		{
		}

		public SeasonProgress(string setProgressForSeasonDataGuid, int setProgressLevelForSeason = 0)
		{
			progressForSeasonDataGuid = setProgressForSeasonDataGuid;
			progressLevelForSeason = setProgressLevelForSeason;
		}
	}

	/// <summary>
	/// Saved copy of a season reward earned but not yet granted.
	/// </summary>
	[Serializable]
	public sealed class PendingSeasonReward
	{
		[JsonProperty("sea")] public string seasonDataGuid = "";
		[JsonProperty("rwd")] public string seasonRewardDataGuid = "";

		public PendingSeasonReward()
		{
		}

		public PendingSeasonReward(string setSeasonDataGuid, string setSeasonRewardDataGuid)
		{
			seasonDataGuid = setSeasonDataGuid;
			seasonRewardDataGuid = setSeasonRewardDataGuid;
		}
	}

	/// <summary>
	/// Saved copy of a season reward already claimed.
	/// </summary>
	[Serializable]
	public sealed class ClaimedSeasonReward
	{
		[JsonProperty("rwd")] public string seasonRewardDataGuid = "";

		public ClaimedSeasonReward()
		{
		}

		public ClaimedSeasonReward(string setSeasonRewardDataGuid)
		{
			seasonRewardDataGuid = setSeasonRewardDataGuid;
		}
	}

	/// <summary>
	/// Saved copy of the level a player reached in an earlier season.
	/// </summary>
	[Serializable]
	public sealed class SeasonLevelHistoryEntry
	{
		[JsonProperty("sea")] public string seasonDataGuid = "";
		[JsonProperty("lvl")] public int seasonLevel;

		public SeasonLevelHistoryEntry()
		{
		}

		public SeasonLevelHistoryEntry(string setSeasonDataGuid, int setSeasonLevel)
		{
			seasonDataGuid = setSeasonDataGuid;
			seasonLevel = setSeasonLevel;
		}
	}
}
