using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace LansaLix.Ares.Networking
{
	/// <summary>
	/// One active quest and the progress of its sub-objectives.
	/// </summary>
	[Serializable]
	public sealed class Quest
	{
		[JsonProperty("id")]  public string dataId = "";
		[JsonProperty("sop")] public QuestSubObjectiveProgress[] subObjectiveProgress = new QuestSubObjectiveProgress[0];

		public Quest()
		{
		}

		public Quest(string setDataId, IEnumerable<QuestSubObjectiveProgress> setSubObjectiveProgress)
		{
			dataId = setDataId;
			subObjectiveProgress = setSubObjectiveProgress.ToArray();
		}
	}

	/// <summary>
	/// Saved blob holding a character's quests: the active ones, the tracked and dirty quest guids,
	/// the rewards still to be granted and the daily refresh day.
	/// </summary>
	[Serializable]
	public sealed class QuestsWrapper : IPlayerSaveJsonBlob
	{
		// IPlayerSaveJsonBlob interface
		[JsonProperty("ver")] public int version;
		public int Version
		{
			get => version;
			set => version = value;
		}

		public int? OriginalVersion { get; set; }

		[JsonProperty("dqd")] public int dailyQuestDayLastRefreshed;
		[JsonProperty("qst")] public Quest[] quests = new Quest[0];
		[JsonProperty("trk")] public string[] trackedQuests = new string[0];
		[JsonProperty("drt")] public string[] dirtyQuests = new string[0];
		[JsonProperty("pqr")] public PendingQuestReward[] pendingQuestRewards = new PendingQuestReward[0];
		[JsonProperty("asc")] public int questActiveStateChangeCounter;

		public QuestsWrapper()
		{
		}

		public QuestsWrapper(int setVersion, int setDailyQuestDayLastRefreshed, Quest[] setQuests, string[] setTrackedQuests, string[] setDirtyQuests,
		                     PendingQuestReward[] setPendingQuestRewards, int setQuestActiveStateChangeCounter)
		{
			version = setVersion;
			dailyQuestDayLastRefreshed = setDailyQuestDayLastRefreshed;
			quests = setQuests;
			trackedQuests = setTrackedQuests;
			dirtyQuests = setDirtyQuests;
			pendingQuestRewards = setPendingQuestRewards;
			questActiveStateChangeCounter = setQuestActiveStateChangeCounter;
		}
	}
}
