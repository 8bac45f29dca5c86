/*
 * Sizes and shows one keybind-and-prompt pair on a nameplate. Set stores the keybind text, picks a
 * localized prompt from the interaction type, and sizes the keybind box and the prompt box from
 * the measured text widths. Update runs every frame: it hides the keybind box and text in gamepad
 * mode or when the label is empty, and switches the keybind width between minKeybindWidth and the
 * width Set last cached. That cached width in nonGamepadKeybindWidth is the state the two methods
 * share, so Update shows 35 until Set has run.
 */
using TMPro;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.UI;
using UnityEngine.Localization.Components;

namespace LansaLix
{
    public sealed class NameplateInteractionUI : MonoBehaviour
    {
        /// <summary>
        /// None has no string of its own; Set's fallback branch gives it the interact string.
        /// </summary>
        public enum InteractionType
        {
            None,
            Interact,
            Collect,
            Destroy,
            Inspect,
            Ping,
            ChangeInteraction
        }

        [SerializeField] [Header("Interaction Box")] Image kbmBox;
        [SerializeField] [Range(0.0f, 100.0f)] float minKeybindWidth = 35;
        [SerializeField] TextMeshProUGUI keybindLabel;
        [SerializeField] RectTransform keybindRt;
        [SerializeField] float defaultMaxKeybindFontSize = 30;
        [SerializeField] float adjustedMaxKeybindFontSize = 18;
        [SerializeField] [Range(0.0f, 600.0f)] [Header("Prompt Box")] float minDescriptionWidth = 120.0f;
        [SerializeField] TextMeshProUGUI interactionLabel;
        [SerializeField] RectTransform interactionLabelRt;
        [SerializeField] [Range(0.0f, 100.0f)] float widthBuffer = 15.0f;
        [SerializeField] LocalizeStringEvent interactionLocEvent;
        [SerializeField] [Header("Localized Strings for Interaction Types")] LocalizedString interactLocString;
        [SerializeField] LocalizedString collectLocString;
        [SerializeField] LocalizedString breakLocString;
        [SerializeField] LocalizedString inspectLocString;
        [SerializeField] LocalizedString pingLocString;
        [SerializeField] LocalizedString changeInteractionLocString;

        /// <summary>
        /// Keyboard-and-mouse width computed by Set; Update reapplies it on every frame that is not
        /// in gamepad mode.
        /// </summary>
        float nonGamepadKeybindWidth = 35;

        public void Update()
        {
            // Hiding is done through alpha, so the box and label objects stay active and keep
            // their layout.
            var targetAlpha = NavigationHelper.IsUsingGamepad || string.IsNullOrEmpty(keybindLabel.text) ? 0.0f : 1.0f;
            kbmBox.color = kbmBox.color.SetAlpha(targetAlpha);
            keybindLabel.color = keybindLabel.color.SetAlpha(targetAlpha);
            // Gamepad mode collapses the box to the minimum width even though it is invisible.
            keybindRt.sizeDelta = new Vector2(NavigationHelper.IsUsingGamepad ? minKeybindWidth : nonGamepadKeybindWidth, keybindRt.sizeDelta.y);
        }

        public void Set(string keybindText, InteractionType interactionType)
        {
            keybindLabel.SetText(keybindText);
            // Swapping the StringReference makes the localize event supply the prompt text;
            // Destroy maps to breakLocString.
            interactionLocEvent.StringReference = interactionType switch
            {
                InteractionType.Interact => interactLocString,
                InteractionType.Collect => collectLocString,
                InteractionType.Destroy => breakLocString,
                InteractionType.Inspect => inspectLocString,
                InteractionType.Ping => pingLocString,
                InteractionType.ChangeInteraction => changeInteractionLocString,
                _ => interactLocString
            };

            // A keybind longer than one character, such as "Tab" rather than "E", gets the smaller
            // max font size and a measured width.
            var adjustKeybindFontSize = keybindText.Length > 1;
            keybindLabel.fontSizeMax = adjustKeybindFontSize ? adjustedMaxKeybindFontSize : defaultMaxKeybindFontSize;
            // Example with minKeybindWidth 35 and widthBuffer 15: "Tab" measuring 50 gives max(50,
            // 35) + 30 = 80, while "E" gives 35.
            nonGamepadKeybindWidth = Mathf.CeilToInt(adjustKeybindFontSize ? Mathf.Max(keybindLabel.preferredWidth, minKeybindWidth) + 2.0f * widthBuffer : minKeybindWidth);
            keybindRt.sizeDelta = new Vector2(nonGamepadKeybindWidth, keybindRt.sizeDelta.y);
            // The prompt gets its measured width plus a buffer on each side, but no less than the
            // minimum; a preferred width of 60 gives 90, which is raised to 120.
            var descriptionWidth = Mathf.Max(interactionLabel.preferredWidth + 2.0f * widthBuffer, minDescriptionWidth);
            interactionLabelRt.sizeDelta = new Vector2(Mathf.CeilToInt(descriptionWidth), interactionLabelRt.sizeDelta.y);
        }
    }
}
