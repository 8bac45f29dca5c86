/*
 * A SmartFormat source that looks up a replacement string entry by the single selector's name and
 * returns the translated text of that entry. The localization system is taken from the format
 * arguments. When the entry enables gamepad variants and an input state argument reports a gamepad
 * in use, the key for that gamepad type replaces the default key.
 */
using System;
using UnityEngine;
using UnityEngine.Localization.SmartFormat.Core.Extensions;

namespace LansaLix
{
    [Serializable]
    public sealed class LocSourceReplacementString : ISource
    {
        public bool TryEvaluateSelector(ISelectorInfo selectorInfo)
        {
            if (selectorInfo.Placeholder == null || selectorInfo.Placeholder.Selectors.Count != 1)
            {
                return false;
            }

            if (!LocalizationSystemHelper.TryGetSmartFormatArgOfType(selectorInfo.FormatDetails.OriginalArgs, out ILocalizationSystem localizationSystem))
            {
                return false;
            }
            
            string replacementStringName = selectorInfo.SelectorText;

            if (!localizationSystem.ReplacementStringLookupRo.TryGetReplacementString(replacementStringName, out ReplacementStringData replacementData))
            {
                return false;
            }

            string translationKey = replacementData.ReplacementTextKey;

            // The default ReplacementTextKey stays in place when no input state is passed, when no
            // gamepad is in use, or when the gamepad type is not one of the four listed.
            if (replacementData.UseGamepadVariants && LocalizationSystemHelper.TryGetSmartFormatArgOfType(selectorInfo.FormatDetails.OriginalArgs, out InputSystem.State.IGetKeybindingDesc inputRo) && inputRo.IsUsingGamepad)
            {
                translationKey = inputRo.CurrentGamepadType switch
                {
                    InputSystem.GamepadType.SteamDeck => replacementData.SteamDeckReplacementTextKey,
                    InputSystem.GamepadType.Xbox => replacementData.XboxReplacementTextKey,
                    InputSystem.GamepadType.Dualshock => replacementData.DualShockReplacementTextKey,
                    InputSystem.GamepadType.SwitchPro => replacementData.SwitchProReplacementTextKey,
                    _ => translationKey
                };
            }

            // If the chosen key is the shared null key, the source returns false instead of
            // localizing it.
            if (translationKey == LocalizationUtil.NullKey)
            {
                return false;
            }
            
            // The warning logs the default key and the keyword, even when a gamepad variant key
            // was the one that failed.
            if (!localizationSystem.TryLocalize(translationKey, null, null, true, null, out string translation))
            {
                Log.Warning(LogGroups.Localization, "Replacement string key not found for " + replacementData.ReplacementTextKey + ", " + replacementData.Keyword);
                return false;
            }

            selectorInfo.Result = translation;
            return true;
        }
    }
}
