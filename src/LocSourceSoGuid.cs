/*
 * A SmartFormat source that treats a single selector as a data id. It gets that asset's name key
 * through the localization system's lookup and returns the localized name. Any failed step,
 * including a missing localization system argument, returns false and leaves the placeholder to
 * other sources.
 */
using System;
using UnityEngine;
using UnityEngine.Localization.SmartFormat.Core.Extensions;

namespace LansaLix
{
    [Serializable]
    public sealed class LocSourceSoGuid : ISource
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

            if (!localizationSystem.LocSoGuidLookupRo.TryGetBaseDataNameKey(selectorInfo.SelectorText, out string nameLocKey)) 
            {
                return false;
            }

            if (!localizationSystem.TryLocalize(nameLocKey, null, null, true, null, out string translation))
            {
                return false;
            }

            selectorInfo.Result = translation;
            return true;
        }
    }
}
