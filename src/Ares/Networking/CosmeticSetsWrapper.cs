/*
 * Data shapes for daily store sets and daily challenges; the store service parses its daily route
 * into CosmeticSetsWrapper. A DailyChallenge bundles the seed, party size, time window, mutators,
 * villain, class picks and stage books for one challenge. Leaderboard wrappers carry a page of
 * ranked entries together with the total count. Arrays start empty and dates start at
 * DateTime.MinValue.
 */
using System;

namespace LansaLix.Ares.Networking
{
	[Serializable]
	public sealed class CosmeticSet
	{
		public string   guid = "";
		public StoreCosmeticItem[] cosmeticItems = new StoreCosmeticItem[0];
	}

	public class CosmeticSetsWrapper
	{
		public int          id;
		public DateTime                endDateTimeUtc = DateTime.MinValue;
		public CosmeticSet[] cosmeticSets   = new CosmeticSet[0];
	}

	public class ScheduledDailySets
	{
		public CosmeticSetsWrapper[] scheduledDailySets = new CosmeticSetsWrapper[0];
	}

	public class DailyChallengesWrapper
	{
		public DailyChallenge[] dailyChallenges = new DailyChallenge[0];
	}

	public class AllDailyChallengesWrapper
	{
		public DailyChallenge[] currentDailyChallenges = new DailyChallenge[0];
	}

	public class DailyChallengeLeaderboardWrapper
	{
		public DateTime                     startDateUtc;
		/// <summary>
		/// Total entry count as a long, separate from the page of entries actually held in
		/// leaderboardEntries.
		/// </summary>
		public long                         leaderboardEntryCount;
		public int                          currentPage;
		public DailyChallengeLeaderboardEntry[] leaderboardEntries = new DailyChallengeLeaderboardEntry[0];
	}
	
	[Serializable]
	public class DailyChallenge
	{
		public int                 seed;
		public int                 partySize;
		public DateTime            startDateUtc  = DateTime.MinValue;
		public DateTime            endDateUtc    = DateTime.MinValue;
		public StageMutatorDaily[] stageMutators = new StageMutatorDaily[0];
		public VillainDaily        villain       = new VillainDaily();
		public CharacterClassDaily[] characterClasses = new CharacterClassDaily[0];
		public StageBookDaily[]    stageBooks    = new StageBookDaily[0];
	}

	[Serializable]
	public sealed class StageMutatorDaily
	{
		public int difficultyAdjustment;
		/// <summary>
		/// Defaults to 1f rather than the float default of 0.
		/// </summary>
		public float weight = 1f;
		public string   guid    = "";
		public string[] tags    = new string[0];
	}

	[Serializable]
	public sealed class VillainDaily
	{
		public string guid = "";
	}

	[Serializable]
	public sealed class CharacterClassDaily
	{
		public int          order;
		public string guid      = "";
		public string trinketGuid = "";
	}

	[Serializable]
	public sealed class TrinketDaily
	{
		public string guid = "";
	}

	[Serializable]
	public sealed class StageBookDaily
	{
		public int          order;
		public string guid = "";
	}

	[Serializable]
	public sealed class DailyChallengeLeaderboardEntry
	{
		public int      rank;
		public int   score;
		/// <summary>
		/// Duration in whole seconds, stored as a long.
		/// </summary>
		public long      durationSeconds;
		public string       partyName                         = "";
		public string[]     partyMemberPlayerIds              = new string[0];
		public string[]     partyMemberCharacterDisplayNames  = new string[0];
		/// <summary>
		/// Holds a run record as JSON text rather than a parsed object.
		/// </summary>
		public string       runPayloadJson                    = "";
		public string       runId                             = "";
	}
}
