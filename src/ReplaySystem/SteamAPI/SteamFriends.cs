/*
 * Gets Steam friends through the external-call helper, with an empty array as fallback, and wraps
 * the sequence in the replay helper's friends hook.
 */
using System.Collections.Generic;
using Steamworks;

namespace LansaLix.ReplaySystem.SteamAPI
{
	public static class SteamFriends
	{
		public static IEnumerable<Friend> GetFriends()
		{
			return ThreadUtil.CallExternalLibFunc(Steamworks.SteamFriends.GetFriends, new Friend[]{}).WrapEnumerable(ReplayHelper.Replay.RecPlaySteamFriendsGetFriends, true);
		}
	}
}
