/*
 * Pooled event that opens the logbook screen with an open reason, an initial tab, an optional
 * quest type and quest data, and leaderboard and daily-challenge settings. Both Create methods go
 * through the seven-argument one, which validates the leaderboard player count and then writes
 * every property.
 */
using LansaLix.Ares.SharedSOs;

namespace LansaLix.EcsEventSystem
{
	public sealed class EventOpenLogbookScreen : Event<EventOpenLogbookScreen>
	{
		public int LeaderboardPlayerCountOption { get; private set; } = 1;
		public LogbookScreen.OpenReason OpenReason { get; private set; }
		public LogbookScreenVisual.Tab InitialTab { get; private set; }
		public QuestType? QuestType { get; private set; }
		public QuestData QuestData { get; private set; }
		public bool LeaderboardFocusPlayerOnOpen { get; private set; }
		public int DailyChallengeOffset { get; set; }

		/// <summary>
		/// Defaults: player input, no initial tab, no quest, a player count of 1, no focus on the
		/// player and a daily-challenge offset of 0.
		/// </summary>
		public static EventOpenLogbookScreen Create()
		{
			return Create(LogbookScreen.OpenReason.PlayerInput, LogbookScreenVisual.Tab.NONE, null, null, 1, false, 0);
		}

		public static EventOpenLogbookScreen Create(
			LogbookScreen.OpenReason openReason,
			LogbookScreenVisual.Tab initialTab,
			QuestType? questType,
			QuestData questData,
			int leaderboardPlayerCountOption,
			bool leaderboardFocusPlayerOnOpen,
			int dailyChallengeOffset)
		{
			// The valid range is 1 to 4 inclusive; for example, 0 or 5 fails the check and is
			// replaced by 1 if execution continues past the assert.
			bool isLeaderboardPlayerCountValid = leaderboardPlayerCountOption > 0 && leaderboardPlayerCountOption <= 4;

			Log.Assert(LogGroups.Gameplay, isLeaderboardPlayerCountValid,
				$"Leaderboard player count option out of range. Value is [DDI]{leaderboardPlayerCountOption}[/DDI] but should be 1-4 inclusive.");

			if (!isLeaderboardPlayerCountValid)
			{
				leaderboardPlayerCountOption = 1;
			}

			EventOpenLogbookScreen newEvent = Event.GetFromPool<EventOpenLogbookScreen>();
			newEvent.QuestType = questType;
			newEvent.QuestData = questData;
			newEvent.InitialTab = initialTab;
			newEvent.OpenReason = openReason;
			newEvent.LeaderboardPlayerCountOption = leaderboardPlayerCountOption;
			newEvent.LeaderboardFocusPlayerOnOpen = leaderboardFocusPlayerOnOpen;
			newEvent.DailyChallengeOffset = dailyChallengeOffset;
			return newEvent;
		}
	}
}
