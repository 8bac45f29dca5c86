/*
 * Provides one stat row, used by both the detail panel and the HUD. Initialize binds the row to a
 * stat, starts loading the stat's icon and sets the optional localized name. SetValue stores the
 * number and passes it to the localized value label. ApplyScreenInput turns pointer or gamepad
 * enter and exit on the row's button into hover and unhover callbacks. Every frame, Update passes
 * the icon and fallback sprite to the sprite helper and shows the gamepad highlight while the
 * button is selected.
 */
using System;
using LansaLix.Ares;
using TMPro;
using UnityEngine;
using UnityEngine.Localization.Components;
using UnityEngine.UI;
using LansaLix.Ares.SharedSOs;

namespace LansaLix {
    public sealed class StatEntryUI : MonoBehaviour {
        [SerializeField] private RectTransform rt;
        [SerializeField] private Image statIcon;
        [SerializeField] private Sprite statFallback;
        [SerializeField] private TextMeshProUGUI optionalStatNameLabel;
        [SerializeField] private LocalizeStringEvent optionalStatNameLabelLocEvent;
        [SerializeField] private TextMeshProUGUI statValueLabel;
        [SerializeField] private LocalizeStringEvent statValueLabelLocEvent;
        [SerializeField] private GameUIButton button;
        /// <summary>
        /// Chooses which icon address Initialize loads: the 24 variant when set, the 32 variant
        /// otherwise.
        /// </summary>
        [SerializeField] private bool useSmallIcon;
        [SerializeField] private Image gamepadHighlight;

        public Action<string> OnHover;
        public Action OnUnhover;
        public GameUIButton Button => button;

        /// <summary>
        /// Kept so owners can compare the shown number with new values and decide visibility
        /// without reading the label.
        /// </summary>
        public long Value { get; private set; }
        public bool HideEntriesIfZero { get; private set; } = false;

        private readonly AddressableSpriteHelper addressableSpriteHelper = new();
        /// <summary>
        /// Stays empty until Initialize, and an empty guid makes ApplyScreenInput ignore all input.
        /// </summary>
        public string StatGuid { get; private set; } = string.Empty;

        private void Update() {
            addressableSpriteHelper.Update(statIcon, statFallback);
            if (gamepadHighlight != null) {
                var isSelected = NavigationHelper.IsCurrentlySelectedInNavigation(Button.GetSelectable());
                gamepadHighlight.gameObject.SetActive(isSelected);
            }
        }

        public void Initialize(
            StatData statData,
            EntityHandle entityHandle,
            ClientAssetDB clientAssetDb,
            EcsEventSystem.EventDB eventDb,
            LocalizationSystem.State.IReadonly localizationRo,
            bool hideEntriesIfZero = false
        ) {
            addressableSpriteHelper.Initialize(clientAssetDb, eventDb, entityHandle);
            addressableSpriteHelper.StartSpriteLoad(useSmallIcon
                ? statData.AssetAddressIcon24
                : statData.AssetAddressIcon32
            );

            this.StatGuid = statData.Guid;
            this.HideEntriesIfZero = hideEntriesIfZero;
            
            // The fallback sprite is assigned at once, so the row has an icon while the
            // addressable load is pending.
            statIcon.sprite = statFallback;

            // The name label is optional: both the text and its localization event must be
            // assigned, or the name is skipped.
            if (optionalStatNameLabel != null && optionalStatNameLabelLocEvent != null) {
                optionalStatNameLabel.color = statData.Color;
                LocalizationHelper.SetLocalization(
                    optionalStatNameLabelLocEvent,
                    statData.NameKey,
                    statData.GetType(),
                    refresh: true
                );
            }
            
            // Placeholder text; the shown number comes through the localized "amount" variable
            // that SetValue sets.
            statValueLabel.SetText("??");
        }

        public void SetValue(long val) {
            this.Value = val;
            LocalizationHelper.SetLongVariable(statValueLabelLocEvent, "amount", val);
        }

        public float GetHeight() {
            // Reads the size delta height, which the detail panel's layout uses to step the next
            // row down.
            return rt.sizeDelta.y;
        }

        public bool ApplyScreenInput(InputSignal inputSignal) {
            if (string.IsNullOrEmpty(StatGuid)) return false;
            // Only signals aimed at this row's own button are handled, and other input names on it
            // return false so other handlers can take them.
            if (button.IsGameUIComponent(inputSignal.GameUI)) {
                switch (inputSignal.InputName) {
                    case GameInputName.PointerEnter:
                    case GameInputName.NavEnter:
                        OnHover?.Invoke(StatGuid);
                        return true;
                    case GameInputName.PointerExit:
                    case GameInputName.NavExit:
                        OnUnhover?.Invoke();
                        return true;
                }
            }

            return false;
        }
    }
}
