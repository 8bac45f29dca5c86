/*
 * Shows one tier rank. It restyles the reward button and frame from the tier's visual entry and
 * shows the tier number. It also holds the next unclaimed reward and forwards select and hover
 * events from its item slot together with that slot. PrepareForAnimation and Animate only change
 * the level label text and play the rank-up timeline.
 */
namespace LansaLix
{
    using System;
    using LansaLix.Ares;
    using LansaLix.Ares.SharedSOs;
    using LansaLix.EcsEventSystem;
    using TMPro;
    using UnityEngine;
    using UnityEngine.Localization.Components;
    using UnityEngine.Playables;
    using UnityEngine.UI;

    public sealed class SeasonRankUI : MonoBehaviour
    {
        public Action<SeasonRewardData> OnRewardSelected;
        public Action<InventoryItemUI, SeasonRewardData> OnRewardHovered;
        public Action OnRewardUnhovered;

        [SerializeField] private DifficultyTierVisualData difficultyTierVisualData;
        [SerializeField] private Image frameIcon;
        [SerializeField] private TextMeshProUGUI headerLabel;
        [SerializeField] private TextMeshProUGUI levelLabel;
        [SerializeField] private LocalizeStringEvent levelLocEvent;
        [SerializeField] private InventoryItemUI inventoryItemUi;
        [SerializeField] private PlayableDirector rankUpPlayableDirector;

        /// <summary>
        /// Null means there is no reward. The select and hover handlers then raise nothing.
        /// </summary>
        private SeasonRewardData seasonRewardData = null;
        
        public InventoryItemUI GetInventoryItemUI()
        {
            return inventoryItemUi;
        }
        
        /// <summary>
        /// Wires the callbacks before initializing the slot, then clears it, so the slot starts
        /// empty and disabled until Set.
        /// </summary>
        public void Initialize(ClientAssetDB setClientAssetDb, EventDB setEventDb)
        {
            inventoryItemUi.OnSelfSelected = InnerOnRewardSelected;
            inventoryItemUi.OnSelfHovered = InnerOnRewardHovered;
            inventoryItemUi.OnSelfUnhovered = OnRewardUnhovered;
            inventoryItemUi.OnSelfNavEnter = InnerOnRewardHovered;
            inventoryItemUi.OnSelfNavExit = OnRewardUnhovered;
            inventoryItemUi.Initialize(InventoryLocation.None, setClientAssetDb, setEventDb);

            Clear();
        }
        
        private void Clear()
        {
            seasonRewardData = null;
            
            inventoryItemUi.ResetItem();
            // The button stays disabled until Set finds a reward.
            inventoryItemUi.SetButtonState(false);
        }
        
        /// <summary>
        /// Clears the slot first, so a wrapper without a reward leaves it empty and disabled. It
        /// then applies the tier visuals, the tier number and any reward.
        /// </summary>
        public void Set(PlayerSeasonWrapper.PlayerRankProgressWrapper playerRankProgressWrapper, EntityHandle playerHandle)
        {
            Clear();
            
            // A null tier looks up an empty guid. When no entry is found, the sprites and colors
            // from the last match stay on screen.
            if (difficultyTierVisualData.TryGetEntryForDifficultyTier(playerRankProgressWrapper.difficultyTierData?.Guid ?? string.Empty, out var entry))
            {
                var button = inventoryItemUi.GetGameUIButton();
                button.Button.image.sprite = entry.seasonRewardButtonSprite;
                button.Button.spriteState = entry.seasonRewardButtonSpriteState;
                frameIcon.sprite = entry.seasonRewardFrameSprite;
                headerLabel.color = levelLabel.color = entry.rankLabelColor;
            }

            // With no tier the count is set to -1, but the label is hidden on the next line.
            LocalizationHelper.SetIntVariable(levelLocEvent, "count", playerRankProgressWrapper.difficultyTierData?.TierNumber ?? -1);
            levelLocEvent.gameObject.SetActive(playerRankProgressWrapper.difficultyTierData != null);
            
            var rewardData = playerRankProgressWrapper.nextUnclaimedReward;
            if (rewardData != null)
            {
                seasonRewardData = rewardData;
                
                inventoryItemUi.SetSeasonReward(seasonRewardData, playerHandle);
                inventoryItemUi.SetButtonState(true);
                // The gleam is on only while the reward can be claimed.
                inventoryItemUi.SetGleamActive(playerRankProgressWrapper.canClaimReward);
            }
        }
        
        private void InnerOnRewardSelected(InventoryItemUI ui)
        {
            if (seasonRewardData != null)
            {
                OnRewardSelected?.Invoke(seasonRewardData);
            }
        }
        
        private void InnerOnRewardHovered(InventoryItemUI ui)
        {
            if (seasonRewardData != null)
            {
                OnRewardHovered?.Invoke(ui, seasonRewardData);
            }
        }

        public void PrepareForAnimation(DifficultyTierData prevDifficultyTierData)
        {
            // A null tier shows an empty label.
            levelLabel.SetText(prevDifficultyTierData?.TierNumber.ToString() ?? string.Empty);
        }

        public void Animate(DifficultyTierData currentDifficultyTierData)
        {
            levelLabel.SetText(currentDifficultyTierData?.TierNumber.ToString() ?? string.Empty);
            // The director's object is switched on before Play.
            rankUpPlayableDirector.gameObject.SetActive(true);
            rankUpPlayableDirector.Play();
        }
        
        public bool ApplyScreenInput(InputSignal inputSignal)
        {
            return inventoryItemUi.ApplyScreenInput(inputSignal);
        }
    }
}
