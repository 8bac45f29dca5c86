/*
 * A startup locale selector that maps the Steam client's UI language to a language code and
 * returns the matching available locale, or null when any step finds no match.
 */
using System;
using System.Globalization;
using LansaLix.ReplaySystem;
using Steamworks;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.Localization;
using UnityEngine.Localization.Settings;

namespace LansaLix
{
    [Serializable]
    public class SteamLocaleSelector : IStartupLocaleSelector
    {
        public Locale GetStartupLocale(ILocalesProvider availableLocales)
        {
            // While a full client replay is playing, "english" is used instead of the Steam UI
            // language.
            if (SteamPlatformSystem.State.TryGetSteamLanguageToLanguageCode(!ReplayHelper.Replay.IsPlayingClientFull() ? SteamUtils.SteamUILanguage : "english", out string languageCode))
            {
                LocaleIdentifier localeIdentifier = new LocaleIdentifier(languageCode);
                CultureInfo cultureInfo = localeIdentifier.CultureInfo;
                if (cultureInfo != null)
                {
                    Locale locale = availableLocales.GetLocale(cultureInfo);
                    if (locale != null)
                    {
                        return locale;
                    }
                }
            }

            return null;
        }
    }
}
