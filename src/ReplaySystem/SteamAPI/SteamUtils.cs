/*
 * Exposes Steam utility queries so each read goes through the external-call helper and then lets
 * the replay helper overwrite the result via ref. The overlay position is write-only and never
 * reaches the replay helper. The Big Picture and Steam Deck checks also share a static prev field
 * with the helper, which persists between calls.
 */
using Steamworks;

namespace LansaLix.ReplaySystem.SteamAPI
{
	public static class SteamUtils
	{
		public static NotificationPosition OverlayNotificationPosition
		{
			set { ThreadUtil.CallExternalLib(() => Steamworks.SteamUtils.OverlayNotificationPosition = value); }

		}

		public static bool IsOverlayEnabled
		{
			get
			{
				bool retValue = ThreadUtil.CallExternalLibFunc(() => Steamworks.SteamUtils.IsOverlayEnabled, false);
				ReplayHelper.Replay.RecPlaySteamUtilsIsOverlayEnabled(ref retValue);
				return retValue;
			}
		}

		public static string IpCountry
		{
			get
			{
				// The second argument, "US", is the fallback country code.
				string retValue = ThreadUtil.CallExternalLibFunc(() => Steamworks.SteamUtils.IpCountry, "US");
				ReplayHelper.Replay.RecPlaySteamUtilsIpCountry(ref retValue);
				return retValue;
			}
		}

		/// <summary>
		/// Static, so this value is shared by every read of IsSteamInBigPictureMode.
		/// </summary>
		private static bool isInBigPictureModePrev = false;
		public static bool IsSteamInBigPictureMode
		{
			get
			{
				bool retValue = ThreadUtil.CallExternalLibFunc(() => Steamworks.SteamUtils.IsSteamInBigPictureMode, false);
				ReplayHelper.Replay.RecPlaySteamUtilsIsSteamInBigPictureMode(ref retValue, ref isInBigPictureModePrev);
				return retValue;
			}
		}

		private static bool isRunningOnSteamDeckPrev = false;
		public static bool IsRunningOnSteamDeck
		{
			get
			{
				bool retValue = ThreadUtil.CallExternalLibFunc(() => Steamworks.SteamUtils.IsRunningOnSteamDeck, false);
				ReplayHelper.Replay.RecPlaySteamUtilsIsRunningOnSteamDeck(ref retValue, ref isRunningOnSteamDeckPrev);
				return retValue;
			}
		}

		/// <summary>
		/// Returns a bool from Steam; the text the user typed is read separately through
		/// GetEnteredGamepadText.
		/// </summary>
		public static bool ShowGamepadTextInput( GamepadTextInputMode inputMode, GamepadTextInputLineMode lineInputMode, string description, int maxChars, string existingText = "" )
		{
			bool retValue = ThreadUtil.CallExternalLibFunc(() => Steamworks.SteamUtils.ShowGamepadTextInput(inputMode, lineInputMode, description, maxChars, existingText), false);
			ReplayHelper.Replay.RecPlaySteamUtilsShowGamepadTextInput(ref retValue );
			return retValue;
		}
		public static string GetEnteredGamepadText()
		{
			string retValue = ThreadUtil.CallExternalLibFunc(() => Steamworks.SteamUtils.GetEnteredGamepadText(), "");
			ReplayHelper.Replay.RecPlaySteamUtilsGetEnteredGamepadText(ref retValue );
			return retValue;
		}
	}
}
