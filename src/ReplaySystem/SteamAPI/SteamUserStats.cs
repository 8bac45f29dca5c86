/*
 * Wraps Steam stats and achievements so that calls go through the external-call helper. Only the
 * finished-achievement query passes its result by ref to the replay helper; stores, resets and
 * unlocks do not. Both achievement helpers scan the Steam achievement list for entries whose
 * identifier equals the data's SteamAchievementId, and they swallow any exception.
 */
using System;
using LansaLix.Ares.SharedSOs;
using Steamworks;
using Steamworks.Data;

namespace LansaLix.ReplaySystem.SteamAPI
{
	public static class SteamUserStats
	{
		public static void StoreStats()
		{
			ThreadUtil.CallExternalLib(() => Steamworks.SteamUserStats.StoreStats());
		}

		public static void ResetAll(bool includeAchievements)
		{
			ThreadUtil.CallExternalLib(() => Steamworks.SteamUserStats.ResetAll(includeAchievements));
		}

		public static bool IsAchievementFinished(QuestAchievementData achievementData)
		{
			bool retValue = ThreadUtil.CallExternalLibFunc(() => IsAchievementFinishedOutsideReplay(achievementData), false);
			ReplayHelper.Replay.RecPlaySteamUserStatsIsAchievementFinished(ref retValue);
			return retValue;
		}

		public static void MarkAchievementFinished(QuestAchievementData achievementData)
		{
			ThreadUtil.CallExternalLib(() => MarkAchievementFinishedOutsideReplay(achievementData));
		}

		private static bool IsAchievementFinishedOutsideReplay(QuestAchievementData achievementData)
		{
			try
			{
				foreach (Achievement achievement in Steamworks.SteamUserStats.Achievements)
				{
					if (achievement.Identifier == achievementData.SteamAchievementId)
					{
						// Finished means the achievement has an unlock time. No match or an
						// exception yields false.
						return achievement.UnlockTime.HasValue;
					}
				}
			}
			catch (Exception) {}

			return false;
		}

		private static void MarkAchievementFinishedOutsideReplay(QuestAchievementData achievementData)
		{
			try
			{
				foreach (Achievement achievement in Steamworks.SteamUserStats.Achievements)
				{
					// The loop does not stop at the first match, so every achievement with that
					// identifier is triggered.
					if (achievement.Identifier == achievementData.SteamAchievementId)
					{
						achievement.Trigger(true);
					}
				}
			}
			catch (Exception) {}
		}
	}
}
