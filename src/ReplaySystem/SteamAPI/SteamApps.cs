/*
 * Reads the Steam game language through the external-call helper, then lets the replay helper
 * overwrite it via ref.
 */
using Steamworks;

namespace LansaLix.ReplaySystem.SteamAPI
{
	public sealed class SteamApps
	{
		public static string GameLanguage
		{
			get
			{
				string retValue = ThreadUtil.CallExternalLibFunc(() => Steamworks.SteamApps.GameLanguage, string.Empty);
				ReplayHelper.Replay.RecPlaySteamAppsGameLanguage(ref retValue);
				return retValue;
			}
		}
	}
}
