/*
 * Builds a localization key for a fullscreen option by appending the enum member's name to a fixed
 * prefix.
 */
namespace LansaLix
{
    public static class FullscreenOptionsExtensions
    {
        public static string GetLocKey(this FullscreenOptions option)
        {
            return "UI_SettingsScreen_FullscreenOption_" + option.ToString();
        }
    }
}
