using System;
using Newtonsoft.Json;

namespace LansaLix.Ares.Networking
{
	/// <summary>
	/// Saved copy of the progress made on one sub-objective of an active quest.
	/// </summary>
	[Serializable]
	public sealed class QuestSubObjectiveProgress
	{
		[JsonProperty("id")]  public string subObjectiveId = "";
		[JsonProperty("prg")] public int progress;

		public QuestSubObjectiveProgress()
		{
		}

		public QuestSubObjectiveProgress(string setSubObjectiveId, int setProgress)
		{
			subObjectiveId = setSubObjectiveId;
			progress = setProgress;
		}
	}

	/// <summary>
	/// Saved copy of a quest's cosmetic reward not yet granted, with the number of failed grants.
	/// </summary>
	[Serializable]
	public sealed class PendingQuestReward
	{
		[JsonProperty("qst")] public string questDataGuid = "";
		[JsonProperty("cos")] public string cosmeticDataGuid = "";
		[JsonProperty("nfl")] public int numGrantFailures;

		public PendingQuestReward()
		{
		}

		public PendingQuestReward(string setQuestDataGuid, string setCosmeticDataGuid, int setNumGrantFailures)
		{
			questDataGuid = setQuestDataGuid;
			cosmeticDataGuid = setCosmeticDataGuid;
			numGrantFailures = setNumGrantFailures;
		}
	}
}
