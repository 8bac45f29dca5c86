/*
 * Handles one tab button in the chat tab bar. It holds the tab's preference item, switches between
 * an active look and a default look, and returns localized tooltip text. Which tab is active is
 * decided by the caller, through SetActive and GetButton.
 */
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.UI;
using static LansaLix.PreferencesSystem.State;
using TMPro;

#nullable enable

namespace LansaLix
{
    public sealed class ChatTabUI : MonoBehaviour
    {
        [SerializeField] private GameUIButton button;
        [SerializeField] private TextMeshProUGUI label;
        [SerializeField] private Sprite defaultSprite;
        [SerializeField] private SpriteState defaultSpriteState;
        [SerializeField] private Sprite activeSprite;
        [SerializeField] private SpriteState activeSpriteState;
        [SerializeField] private Color defaultColor = Color.black;
        [SerializeField] private Color activeColor = Color.white;
        [SerializeField] private LocalizedString tooltipTitleLocString = default!;
        [SerializeField] private LocalizedString tooltipDescriptionLocString = default!;
        
        /// <summary>
        /// Marked non-null with default!, but it holds nothing until SetChatTabPreferenceItem is
        /// called.
        /// </summary>
        public ChatTabPreferenceItem ChatTabPreferenceItem { get; private set; } = default!;
        
        public GameUIButton GetButton()
        {
            return button;
        }
        
        public void SetChatTabPreferenceItem(ChatTabPreferenceItem setChatTabPreferenceItem)
        {
            ChatTabPreferenceItem = setChatTabPreferenceItem;
        }
        
        public void SetActive(bool setIsActive)
        {
            button.Button.image.sprite = setIsActive ? activeSprite : defaultSprite;
            // The sprite state is swapped along with the base sprite, so the highlight and pressed
            // sprites match the current look.
            button.Button.spriteState = setIsActive ? activeSpriteState : defaultSpriteState;
            label.color = setIsActive ? activeColor : defaultColor;
        }
        
        public void SetLabel(string text)
        {
            label.SetText(text);
        }

        public void GetTooltipStrings(out string title, out string description)
        {
            // Both strings are resolved on each call, so they follow whatever locale is current at
            // that moment.
            title = tooltipTitleLocString.GetLocalizedString();
            description = tooltipDescriptionLocString.GetLocalizedString();
        }
    }
}
