/*
 * Treats a localized message as usable only when it exists and has a non-empty textKey.
 */
using LansaLix.Ares.Networking;

namespace LansaLix
{
    public static class MsgLocalizedTextExtensions
    {
        public static bool IsValid(this MsgLocalizedText localizedText)
            => localizedText != null ? !string.IsNullOrEmpty(localizedText.textKey) : false;
    }
}
