// Stand-in for Facepunch.Steamworks' Steamworks.SteamUtils: no overlay, no Big Picture, no Steam Deck,
// no gamepad text entry; the notification position set is kept.
namespace Steamworks
{
    public static class SteamUtils
    {
        public static NotificationPosition OverlayNotificationPosition { get; set; } = NotificationPosition.BottomRight;

        public static bool IsOverlayEnabled => false;

        public static string IpCountry => string.Empty;

        public static bool IsSteamInBigPictureMode => false;

        public static bool IsRunningOnSteamDeck => false;

        public static string SteamUILanguage => "english";

        public static bool ShowGamepadTextInput(GamepadTextInputMode inputMode, GamepadTextInputLineMode lineInputMode, string description, int maxChars, string existingText = "")
        {
            return false;
        }

        public static string GetEnteredGamepadText()
        {
            return string.Empty;
        }
    }
}
