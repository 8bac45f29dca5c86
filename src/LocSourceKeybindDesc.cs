/*
 * A SmartFormat source that turns a placeholder naming a hotkey into the display text of that
 * key's current binding. It needs both a localization state and an input state among the original
 * format arguments, and it finds each one by type. Each recognized selector name maps to one
 * GameInputName and is resolved by GetKeybindingDesc, which uses a localized "no binding" text
 * when the binding string is blank. The WASD selector instead collects four movement binding
 * strings and joins them through the localization state's list formatting.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.Localization.SmartFormat.Core.Extensions;

namespace LansaLix
{
    [Serializable]
    public sealed class LocSourceKeybindDesc : ISource
    {
        public bool TryEvaluateSelector(ISelectorInfo selectorInfo)
        {
            // Only placeholders with exactly one selector are handled, so a chained placeholder
            // such as {a.b} is left to other sources.
            if (selectorInfo.Placeholder == null || selectorInfo.Placeholder.Selectors.Count != 1)
            {
                return false;
            }

            // Both state arguments must be present; if either one is missing, the placeholder is
            // declined rather than formatted with partial data.
            if (!LocalizationSystemHelper.TryGetSmartFormatArgOfType(selectorInfo.FormatDetails.OriginalArgs, out LocalizationSystem.State.IReadonly localizationRo))
            {
                return false;
            }

            if (!LocalizationSystemHelper.TryGetSmartFormatArgOfType(selectorInfo.FormatDetails.OriginalArgs, out InputSystem.State.IGetKeybindingDesc inputRo))
            {
                return false;
            }

            // Selector names are compared with exact, case-sensitive string equality, and each
            // match reads binding index 0 of its mapped action.
            if (selectorInfo.SelectorText == "HOTKEY_STATSCREEN")
            {
                selectorInfo.Result = LocalizationSystemHelper.GetKeybindingDesc(GameInputName.StatDetailsScreen, localizationRo, inputRo);
                return true;
            }

            if (selectorInfo.SelectorText == "HOTKEY_PARTYSCREEN")
            {
                selectorInfo.Result = LocalizationSystemHelper.GetKeybindingDesc(GameInputName.PartyInviteScreen, localizationRo, inputRo);
                return true;
            }

            if (selectorInfo.SelectorText == "HOTKEY_MOVEMENTRESET")
            {
                selectorInfo.Result = LocalizationSystemHelper.GetKeybindingDesc(GameInputName.ResetPosition, localizationRo, inputRo);
                return true;
            }

            if (selectorInfo.SelectorText == "HOTKEY_CAMERADRAGHELD")
            {
                selectorInfo.Result = LocalizationSystemHelper.GetKeybindingDesc(GameInputName.CameraDragHeld, localizationRo, inputRo);
                return true;
            }
            
            if (selectorInfo.SelectorText == "HOTKEY_DISPLAYFULLINFO")
            {
                selectorInfo.Result = LocalizationSystemHelper.GetKeybindingDesc(GameInputName.DisplayFullInfo, localizationRo, inputRo);
                return true;
            }

            if (selectorInfo.SelectorText == "HOTKEY_PING")
            {
                selectorInfo.Result = LocalizationSystemHelper.GetKeybindingDesc(GameInputName.PingClickDown, localizationRo, inputRo);
                return true;
            }

            if (selectorInfo.SelectorText == "HOTKEY_ENDTURN")
            {
                selectorInfo.Result = LocalizationSystemHelper.GetKeybindingDesc(GameInputName.EndTurn, localizationRo, inputRo);
                return true;
            }

            if (selectorInfo.SelectorText == "MOUSE_RCLICK")
            {
                selectorInfo.Result = LocalizationSystemHelper.GetKeybindingDesc(GameInputName.RightClick, localizationRo, inputRo);
                return true;
            }
            
            if (selectorInfo.SelectorText == "MOUSE_LCLICK")
            {
                selectorInfo.Result = LocalizationSystemHelper.GetKeybindingDesc(GameInputName.Click, localizationRo, inputRo);
                return true;
            }

            if (selectorInfo.SelectorText == "WASD")
            {
                // The list is taken from a pool and returned when the using block ends, so it must
                // not be kept after LocalizeList has been called.
                using (GenericPools.GetList(out List<string> wasdIcons))
                {
                    var action = inputRo.GameInputEnumToAction(GameInputName.MoveInDir);
                    // The loop yields exactly four strings, from binding indices 2, 3, 4 and 5, in
                    // the action's binding order.
                    for (var movementIndex = 2; movementIndex < 6; ++movementIndex) // Ignore composite binding and arrow keys
                    {
                        var displayString = action.GetBindingDisplayStringSafe(movementIndex, InputBinding.DisplayStringOptions.DontIncludeInteractions);
                        wasdIcons.Add(displayString);
                    }

                    // Blank binding strings are added as they are here, unlike GetKeybindingDesc,
                    // which replaces them with the no-binding text.
                    selectorInfo.Result = localizationRo.LocalizeList(wasdIcons);
                }

                return true;
            }

            // An unrecognized selector name returns false, so SmartFormat can try its other
            // sources.
            return false;
        }
    }
}
