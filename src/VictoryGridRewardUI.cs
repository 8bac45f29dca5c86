/*
 * Shows one reward slot on the victory board. Set places it horizontally, colours and fills a
 * progress label from the current and max level, and chooses sprites, label visibility and a gleam
 * from the completion state. Selection is forwarded only in the CompletedPending state, while
 * hover or gamepad focus forwards the cosmetic and a tooltip position. The reward data and state
 * from the last Set call are stored for the selection check.
 */
using LansaLix.Ares;
using LansaLix.Ares.SharedSOs;
using System;
using TMPro;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Localization.Components;
using UnityEngine.UI;

namespace LansaLix
{
    public sealed class VictoryGridRewardUI : MonoBehaviour
    {
        [SerializeField]
        private RectTransform rt = default;

        [SerializeField]
        private InventoryItemUI item = default;

        [SerializeField]
        private TextMeshProUGUI progressLabel;
        [SerializeField]
        private LocalizeStringEvent progressLocEvent;
        [SerializeField]
        private Sprite spriteDefault = default;
        [SerializeField]
        private SpriteState spriteStateDefault = default;
        [SerializeField]
        private Sprite spriteActive = default;
        [SerializeField]
        private SpriteState spriteStateActive = default;

        [SerializeField]
        private Color defaultColor = Color.white;
        [SerializeField]
        private Color nextColor = Color.white;
        [SerializeField]
        private Color completedColor = Color.white;

        public Action<SeasonRewardData, CosmeticData> OnVictoryRewardSelected;
        public Action<CosmeticData, Vector3> OnVictoryRewardHovered;
        public Action OnVictoryRewardUnhovered;

        private SeasonRewardData seasonRewardData = null;
        /// <summary>
        /// Stays UNSET until the first Set call, which blocks selection because only
        /// CompletedPending passes.
        /// </summary>
        private CompletionState completionState = CompletionState.UNSET;

        public InventoryItemUI Item => item;


        public void Initialize(ClientAssetDB setClientAssetDb, LansaLix.EcsEventSystem.EventDB setEventDb)
        {
            item.OnSelfSelected = InnerOnVictoryGridRewardSelected;
            item.OnSelfHovered = InnerOnVictoryRewardHovered;
            // Copied into the item at this point, so OnVictoryRewardUnhovered must be assigned
            // before Initialize. The selected and hovered delegates are instead read at call time.
            item.OnSelfUnhovered = OnVictoryRewardUnhovered;
            item.OnSelfNavEnter = InnerOnVictoryRewardHovered;
            item.OnSelfNavExit = OnVictoryRewardUnhovered;

            item.Initialize(InventoryLocation.None, setClientAssetDb, setEventDb, 1f, 0.2f);

            item.ResetItem();
        }

        public void Set(EntityHandle entityHandle, SeasonRewardData setSeasonRewardData, CosmeticData cosmeticData, int currentLevel, int maxLevel, CompletionState setCompletionState, float xPos)
        {
            seasonRewardData = setSeasonRewardData;
            completionState = setCompletionState;

            // UNSET and Default share defaultColor; both completed states share completedColor.
            progressLabel.color = setCompletionState switch
            {
                CompletionState.NextToComplete => nextColor,
                CompletionState.CompletedPending or CompletionState.CompletedClaimed => completedColor,

                _ => defaultColor
            };

            LocalizationHelper.SetIntVariable(progressLocEvent, "currentLevel", currentLevel);
            LocalizationHelper.SetIntVariable(progressLocEvent, "maxLevel", maxLevel);

            // The level text is hidden in either completed state. Example: currentLevel 3,
            // maxLevel 5 and NextToComplete show both numbers in nextColor, with the default
            // sprite and no gleam.
            progressLocEvent.gameObject.SetActive(setCompletionState != CompletionState.CompletedPending && setCompletionState != CompletionState.CompletedClaimed);

            // Only x comes from the caller; y is always 0.
            rt.anchoredPosition = new Vector3(xPos, 0);

            GameUIButton itemButton = item.GetGameUIButton();
            itemButton.Button.image.sprite = (setCompletionState == CompletionState.CompletedPending || setCompletionState == CompletionState.CompletedClaimed) ? spriteActive : spriteDefault;
            itemButton.Button.spriteState = (setCompletionState == CompletionState.CompletedPending || setCompletionState == CompletionState.CompletedClaimed) ? spriteStateActive : spriteStateDefault;

            item.SetCosmeticData(entityHandle, cosmeticData, false);

            // The gleam shows only in the CompletedPending state.
            item.SetGleamActive(setCompletionState == CompletionState.CompletedPending);
        }

        private void InnerOnVictoryGridRewardSelected(InventoryItemUI ui)
        {
            // Selection is ignored in every state but CompletedPending, and also when the slot has
            // no cosmetic or no reward data.
            if (ui.CosmeticData != null && seasonRewardData != null && completionState == CompletionState.CompletedPending)
            {
                OnVictoryRewardSelected?.Invoke(seasonRewardData, ui.CosmeticData);
            }
        }

        private void InnerOnVictoryRewardHovered(InventoryItemUI ui)
        {
            if (ui.CosmeticData != null)
            {
                OnVictoryRewardHovered?.Invoke(ui.CosmeticData, ui.BottomTooltipPos);
            }
        }

        public bool ApplyScreenInput(InputSignal inputSignal)
        {
            return item.ApplyScreenInput(inputSignal);
        }

        public enum CompletionState
        {
            UNSET,
            Default,
            NextToComplete,
            CompletedPending,
            CompletedClaimed,
        }
    }
}
