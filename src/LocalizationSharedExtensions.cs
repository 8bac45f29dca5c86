/*
 * Treats null, an empty string and the shared null key all as an absent localization key.
 */
namespace LansaLix
{
    public static class LocalizationSharedExtensions
    {
        public static bool IsLocKeyNullOrEmpty(this string locKey) =>
            string.IsNullOrEmpty(locKey) || locKey == LocalizationUtil.NullKey;
    }
}
