/*
 * Asset that maps input names to one sprite per supported gamepad, plus a fallback sprite and a
 * left mouse sprite for non-gamepad prompts.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace LansaLix
{
    [CreateAssetMenu(fileName = "InputIconVisualData", menuName = "Artemis/AllGameData/InputIconVisualData")]
    public sealed class InputIconVisualData : ScriptableObject
    {
        [SerializeField]
        private Sprite leftMouseSprite;

        [SerializeField]
        private Sprite fallbackSprite;

        [SerializeField]
        private List<InputIconVisualEntry> visualEntries = new List<InputIconVisualEntry>();

        /// <summary>
        /// Scans entries in list order and returns the first non-null sprite for this input and
        /// gamepad type. An entry with the right name but no sprite for that pad is skipped, so a
        /// later entry with the same name can still supply one. fallbackSprite is returned when
        /// none does.
        /// </summary>
        public Sprite GetInputIcon(GameInputName inputName, InputSystem.GamepadType gamepadType)
        {
            foreach (InputIconVisualEntry visualEntry in visualEntries)
            {
                if (visualEntry.GetInputName() == inputName)
                {
                    Sprite inputIcon = visualEntry.GetInputIcon(gamepadType);
                    if (inputIcon != null)
                    {
                        return inputIcon;
                    }
                }
            }
            return fallbackSprite;
        }

        public Sprite GetLeftMouseSprite()
        {
            return leftMouseSprite;
        }
    }

    [Serializable]
    public sealed class InputIconVisualEntry
    {
        [SerializeField]
        [CoreSymbolEnum(typeof(GameInputName), typeof(GameInputNameExtensions))]
        private int inputName = GameInputName.None.GetSymbolHashInt();

        [SerializeField]
        private Sprite steamDeckSprite;

        [SerializeField]
        private Sprite xboxSprite;

        [SerializeField]
        private Sprite dualshockSprite;

        [SerializeField]
        private Sprite switchProSprite;

        public GameInputName GetInputName()
        {
            return GameInputNameExtensions.SymbolHashToInputName(inputName, GameInputName.None);
        }

        /// <summary>
        /// Gamepad types other than the four listed get the Xbox sprite. That sprite may itself be
        /// null, which sends the lookup on to later entries or the fallback.
        /// </summary>
        public Sprite GetInputIcon(InputSystem.GamepadType gamepadType)
        {
            return gamepadType switch
            {
                InputSystem.GamepadType.SteamDeck => steamDeckSprite, 
                InputSystem.GamepadType.Xbox => xboxSprite, 
                InputSystem.GamepadType.Dualshock => dualshockSprite, 
                InputSystem.GamepadType.SwitchPro => switchProSprite, 
                _ => xboxSprite, 
            };
        }
    }
}
