using UnityEngine;

namespace LansaLix
{
    /// <summary>
    /// Put beside a label whose text is not localized by a LocalizeStringEvent, so SettableLabel
    /// can still tell it which language's font to use.
    /// </summary>
    public class LocalizeFontEvent : MonoBehaviour, ILocalizeFontHelper
    {
        public string LanguageCodeOverride { get; private set; }

        public void SetLanguageCodeOverride(string languageCode)
        {
            LanguageCodeOverride = languageCode;
        }
    }
}
