/*
 * Renders one superlative set as a button. Its sprite, sprite state and text colour switch between
 * default and active variants according to the set's selection flag, and it reports clicks and
 * nav-enter through two callbacks. Set also places the button at the running offset passed by
 * reference and advances that offset by the button's height, so callers can stack buttons in
 * sequence.
 */
using System;
using LansaLix.Ares.SharedSOs;
using TMPro;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Localization.Components;
using UnityEngine.UI;

namespace LansaLix
{
    public sealed class SuperlativeSetButtonUI : MonoBehaviour
    {
        [SerializeField] private RectTransform rt;
        [SerializeField] private GameUIButton button;
        [SerializeField] private TextMeshProUGUI titleLabel;
        [SerializeField] private LocalizeStringEvent titleLocEvent;
        [Header("Stateful Graphics")]
        [SerializeField] private Sprite defaultSprite;
        [SerializeField] private SpriteState defaultSpriteState;
        [SerializeField] private Sprite activeSprite;
        [SerializeField] private SpriteState activeSpriteState;
        [SerializeField] private Color defaultTextColor = Color.white;
        [SerializeField] private Color activeTextColor = Color.white;
        public Action<SuperlativeSetButtonUI> OnSuperlativeSetButtonSelected;
        public Action<SuperlativeSetButtonUI> OnSuperlativesSetButtonNavEnter;
        
        /// <summary>
        /// Null until Set runs; ApplyScreenInput ignores all input while it is null, so a pooled
        /// button that was never set consumes nothing.
        /// </summary>
        public SuperlativeSetData SuperlativeSetData { get; private set; }
        
        public GameUIButton GetGameUIButton()
        {
            return button;
        }

        public void Set(PlayerSuperlativeSetWrapper playerSuperlativeSetWrapper, ref float yPos)
        {
            SuperlativeSetData = playerSuperlativeSetWrapper.superlativeSetData;
            var isSelected = playerSuperlativeSetWrapper.isSelected;

            button.Button.image.sprite = isSelected ? activeSprite : defaultSprite;
            button.Button.spriteState = isSelected ? activeSpriteState : defaultSpriteState;
            titleLabel.color = isSelected ? activeTextColor : defaultTextColor;
            titleLocEvent.StringReference = new LocalizedString(SuperlativeSetData.GetLocTableName(),
                SuperlativeSetData.NameKey);
            
            // yPos is a positive distance downward, hence the negation; the caller adds its own
            // spacing between buttons.
            rt.anchoredPosition = new Vector2(0f, -yPos);
            yPos += rt.sizeDelta.y;
        }

        public bool ApplyScreenInput(InputSignal inputSignal)
        {
            if (SuperlativeSetData == null)
            {
                return false;
            }

            // A trigger takes priority; nav-enter on this button is checked only when the button
            // was not triggered.
            if (button.TryTrigger(inputSignal))
            {
                OnSuperlativeSetButtonSelected?.Invoke(this);
                return true;
            }


            if (button.IsGameUIComponent(inputSignal.GameUI) && inputSignal.InputName == GameInputName.NavEnter)
            {
                OnSuperlativesSetButtonNavEnter?.Invoke(this);
                return true;
            }

            return false;
        }
    }
}
