/*
 * Shows the season screen: a season level bar with XP text, two level-based reward slots
 * (progression and cosmetic), and a solo and a group tier rank display. Initialize wires the
 * slots' select and hover callbacks and then calls Set, which stores each slot's reward data and
 * level or rank counters. The hover handler later reads those counters to build tooltip text,
 * which it raises outward together with the reward and an anchor position. After a run,
 * PrepareForAnimation puts the previous values on screen and Animate shows the return-home button
 * and the XP gained, then starts the animation controller. ApplyScreenInput keeps the reward slots
 * from taking input until that animation ends.
 */
namespace LansaLix
{
    using System;
    using LansaLix.Ares.SharedSOs;
    using LansaLix.EcsEventSystem;
    using UnityEngine;
    using UnityEngine.Localization;
    using UnityEngine.Localization.Components;
    using UnityEngine.UI;
    using Ares;

    public sealed class SeasonInnerAreaUI : MonoBehaviour
    {
        /// <summary>
        /// Raised only with non-null reward data. Initialize copies this delegate into both rank
        /// UIs, so handlers added to this field after Initialize never reach the solo and group
        /// slots. The progression and cosmetic slots read the field at call time and do see later
        /// handlers.
        /// </summary>
        public Action<SeasonRewardData> OnRewardSelected;
        /// <summary>
        /// Arguments are the reward, the localized tooltip title, the tooltip description and the
        /// slot's BottomTooltipPos as the tooltip anchor.
        /// </summary>
        public Action<SeasonRewardData, string, string, Vector3> OnRewardHovered;
        /// <summary>
        /// Copied by value into all four slots during Initialize, so its handlers must be in place
        /// before Initialize is called.
        /// </summary>
        public Action OnRewardUnhovered;
        public Action OnHomeButtonPressed;

        [SerializeField] private FMODUnity.EventReference onCosmeticUnlockAudio;
        [SerializeField] private Image seasonLevelFill;
        [SerializeField] private LocalizeStringEvent seasonLevelLocEvent;
        [SerializeField] private LocalizeStringEvent seasonXpLocEvent;
        [SerializeField] private SeasonRankUI soloTierRankUi;
        [SerializeField] private SeasonRankUI groupTierRankUi;
        [SerializeField] private InventoryItemUI progressionReward;
        [SerializeField] private InventoryItemUI cosmeticReward;
        [SerializeField] private GameObject returnHomeContainer;
        [SerializeField] private GameUIButton returnHomeButton;
        [SerializeField] private SeasonInnerAreaUIAnimationController animationController;
        [SerializeField] private GameObject xpGainAfterRunContainer;
        [SerializeField] private LocalizeStringEvent xpGainAfterRunLocEvent;
        
        [SerializeField, Header("Tooltip Keys")]
        private LocalizedString soloTierTitleRewardLocString;
        [SerializeField] private LocalizedString soloTierRewardLocString;
        [SerializeField] private LocalizedString soloTierRewardPendingLocString;
        
        [SerializeField] private LocalizedString groupTierTitleRewardLocString;
        [SerializeField] private LocalizedString groupTierRewardLocString;
        [SerializeField] private LocalizedString groupTierRewardPendingLocString;
        
        [SerializeField] private LocalizedString progressionTitleRewardLocString;
        [SerializeField] private LocalizedString progressionRewardPluralLocString;
        [SerializeField] private LocalizedString progressionRewardSingularLocString;
        [SerializeField] private LocalizedString progressionRewardPendingLocString;
        
        /// <summary>
        /// Stays invalid until Initialize stores a handle. Set passes it on to every reward slot,
        /// so Set called before Initialize hands the children an invalid handle.
        /// </summary>
        private EntityHandle playerEntityHandle = EntityHandle.InvalidEntity;
        /// <summary>
        /// Written by the hover handler for any slot, including empty ones, and cleared by
        /// ResetCurrentSelectable. Used to give gamepad focus back to the last slot the player
        /// touched.
        /// </summary>
        private Selectable lastSelectable = null;
        
        /// <summary>
        /// Null whenever the matching slot is hidden. The select and hover lambdas read these
        /// fields when they fire, so they always see the data from the latest Set.
        /// </summary>
        private SeasonRewardData progressionRewardData;
        private SeasonRewardData cosmeticRewardData;
        
        /// <summary>
        /// Zero when the next reward is pending or there is no reward. Either way the tooltip then
        /// shows the pending text.
        /// </summary>
        private int levelsUntilNextProgressReward;
        private int levelsUntilNextCosmeticReward;
        /// <summary>
        /// Taken from rankWhenRewardIsClaimable. A value above zero selects the "reach rank N"
        /// tooltip, and zero or below selects the pending one.
        /// </summary>
        private int rankForNextSoloReward;
        private int rankForNextGroupReward;

        public FMODUnity.EventReference OnCosmeticUnlockAudio => onCosmeticUnlockAudio;

        /// <summary>
        /// Picks the focus in priority order: the remembered slot if it is still active, then the
        /// return-home button while its container is shown, then the solo tier button as the last
        /// fallback.
        /// </summary>
        public Selectable GetFirstGamepadSelectable()
        {
            // if the last interacted selectable is valid, then return that
            if (lastSelectable != null && GameUIDriverButton.SelectableIsActive(lastSelectable))
            {
                return lastSelectable;
            }

            // if we haven't hit continue, then return continue
            if (returnHomeContainer.activeSelf)
            {
                return returnHomeButton.GetSelectable();
            }
            
            return soloTierRankUi.GetInventoryItemUI().GetGameUIButton().GetSelectable();
        }
        
        /// <summary>
        /// Wires callbacks, initializes the four children, fills them with Set and then links
        /// navigation. Set runs after the handle is stored because it passes that handle to every
        /// slot. Both containers start hidden, and only Animate shows them again.
        /// </summary>
        public void Initialize(EntityHandle setPlayerEntityHandle, PlayerSeasonWrapper playerSeasonWrapper, ClientAssetDB setClientAssetDb, EventDB setEventDb)
        {
            returnHomeContainer.SetActive(false);
            xpGainAfterRunContainer.SetActive(false);
            
            playerEntityHandle = setPlayerEntityHandle;
            
            // setup shared tooltip callbacks
            progressionReward.OnSelfSelected = _ => InnerOnRewardSelected(progressionRewardData);
            progressionReward.OnSelfHovered = ui => InnerOnRewardHovered(ui, progressionRewardData);
            progressionReward.OnSelfUnhovered = OnRewardUnhovered;
            progressionReward.OnSelfNavEnter = ui => InnerOnRewardHovered(ui, progressionRewardData);
            progressionReward.OnSelfNavExit = OnRewardUnhovered;
            progressionReward.Initialize(InventoryLocation.None, setClientAssetDb, setEventDb);
            progressionReward.ResetItem();
            
            cosmeticReward.OnSelfSelected = _ => InnerOnRewardSelected(cosmeticRewardData);
            cosmeticReward.OnSelfHovered = ui => InnerOnRewardHovered(ui, cosmeticRewardData);
            cosmeticReward.OnSelfUnhovered = OnRewardUnhovered;
            cosmeticReward.OnSelfNavEnter = ui => InnerOnRewardHovered(ui, cosmeticRewardData);
            cosmeticReward.OnSelfNavExit = OnRewardUnhovered;
            cosmeticReward.Initialize(InventoryLocation.None, setClientAssetDb, setEventDb);
            cosmeticReward.ResetItem();
            
            soloTierRankUi.OnRewardSelected = OnRewardSelected;
            // The rank UIs pass their own InventoryItemUI to the hover handler. The handler uses
            // that reference to tell which slot was hovered.
            soloTierRankUi.OnRewardHovered = InnerOnRewardHovered;
            soloTierRankUi.OnRewardUnhovered = OnRewardUnhovered;
            soloTierRankUi.Initialize(setClientAssetDb, setEventDb);
            
            groupTierRankUi.OnRewardSelected = OnRewardSelected;
            groupTierRankUi.OnRewardHovered = InnerOnRewardHovered;
            groupTierRankUi.OnRewardUnhovered = OnRewardUnhovered;
            groupTierRankUi.Initialize(setClientAssetDb, setEventDb);
            
            Set(playerSeasonWrapper);

            // The buttons are passed left to right in this order: solo, progression, cosmetic,
            // group.
            NavigationHelper.SetButtonNavigation(NavigationHelper.Axis.Horizontal, soloTierRankUi.GetInventoryItemUI().GetGameUIButton(), progressionReward.GetGameUIButton(), cosmeticReward.GetGameUIButton(), groupTierRankUi.GetInventoryItemUI().GetGameUIButton());

            // Each of the four reward buttons gets the return-home button as the same override
            // target. Animate sets the opposite link from the return-home button back to a reward
            // button.
            soloTierRankUi.GetInventoryItemUI().GetGameUIButton().SetOverrideNavigation(null, returnHomeButton.GetSelectable(), null, null);
            progressionReward.GetGameUIButton().SetOverrideNavigation(null, returnHomeButton.GetSelectable(), null, null);
            cosmeticReward.GetGameUIButton().SetOverrideNavigation(null, returnHomeButton.GetSelectable(), null, null);
            groupTierRankUi.GetInventoryItemUI().GetGameUIButton().SetOverrideNavigation(null, returnHomeButton.GetSelectable(), null, null);
        }
        
        public void ResetCurrentSelectable()
        {
            // Clearing first makes the lookup skip the remembered slot and fall through to the
            // return-home button or the solo button.
            lastSelectable = null;
            lastSelectable = GetFirstGamepadSelectable();
        }
        
        public void Set(PlayerSeasonWrapper playerSeasonWrapper)
        {
            var seasonProgressWrapper = playerSeasonWrapper.seasonRankProgressWrapper.currentProgress;
            
            var seasonRank = seasonProgressWrapper.rank;
            var normalizedProgressToNextRank = seasonProgressWrapper.normalizedProgressToNextRank;
            var progress = seasonProgressWrapper.progress;
            // The wrapper's progressNeededForNextRank is what remains to the next rank, so adding
            // progress gives the full bar size. For example, progress 30 plus 70 remaining shows
            // as "30/100".
            var progressNeededForNextRank = seasonProgressWrapper.progressNeededForNextRank + progress;
            // A full bar size of zero is treated as the capped rank. In that case the XP text is
            // hidden and only the level is shown.
            var rankIsCapped = progressNeededForNextRank == 0;
            
            seasonLevelFill.fillAmount = normalizedProgressToNextRank;
            LocalizationHelper.SetIntVariable(seasonLevelLocEvent, "count", seasonRank);
            
            if (!rankIsCapped)
            {
                seasonXpLocEvent.gameObject.SetActive(true);
                LocalizationHelper.SetIntVariable(seasonXpLocEvent, "currentProgress", progress);
                LocalizationHelper.SetIntVariable(seasonXpLocEvent, "requiredProgress", progressNeededForNextRank);
            }
            else
            {
                seasonXpLocEvent.gameObject.SetActive(false);
            }

            // The refs let one helper write either slot's UI, its stored data and its level
            // counter.
            InnerSetRewardData(
                setSeasonRewardData: playerSeasonWrapper.nextProgressionRewardData,
                setLevelsUntilNextReward: playerSeasonWrapper.levelsUntilNextProgressReward,
                setIsNextRewardPending:playerSeasonWrapper.isNextProgressionRewardPending,
                rewardUiRef: ref progressionReward,
                rewardDataRef: ref progressionRewardData,
                levelsUntilNextRewardRef: ref levelsUntilNextProgressReward);
            InnerSetRewardData(
                setSeasonRewardData: playerSeasonWrapper.nextCosmeticRewardData,
                setLevelsUntilNextReward: playerSeasonWrapper.levelsUntilNextCosmeticReward,
                setIsNextRewardPending:playerSeasonWrapper.isNextCosmeticRewardPending,
                rewardUiRef: ref cosmeticReward,
                rewardDataRef: ref cosmeticRewardData,
                levelsUntilNextRewardRef: ref levelsUntilNextCosmeticReward);
            
            // Stored only for the tooltip text. The rank UI keeps its own copy of the reward.
            rankForNextSoloReward = playerSeasonWrapper.soloPlayerRankProgressWrapper.rankWhenRewardIsClaimable;
            soloTierRankUi.Set(playerSeasonWrapper.soloPlayerRankProgressWrapper, playerEntityHandle);
            
            rankForNextGroupReward = playerSeasonWrapper.multiplayerPlayerRankProgressWrapper.rankWhenRewardIsClaimable;
            groupTierRankUi.Set(playerSeasonWrapper.multiplayerPlayerRankProgressWrapper, playerEntityHandle);
        }

        /// <summary>
        /// Shows and fills the slot when reward data exists, and otherwise hides, resets and
        /// disables it. A pending reward stores 0 levels whatever count was passed in, so with
        /// pending set and 3 levels the tooltip reads as pending.
        /// </summary>
        private void InnerSetRewardData(
            SeasonRewardData setSeasonRewardData,
            int setLevelsUntilNextReward, 
            bool setIsNextRewardPending,
            ref InventoryItemUI rewardUiRef,
            ref SeasonRewardData rewardDataRef,
            ref int levelsUntilNextRewardRef)
        {
            if (setSeasonRewardData != null)
            {
                rewardUiRef.gameObject.SetActive(true);
                
                rewardDataRef = setSeasonRewardData;
                levelsUntilNextRewardRef = setIsNextRewardPending ? 0 : setLevelsUntilNextReward;
                rewardUiRef.SetSeasonReward(rewardDataRef, playerEntityHandle);
                // The gleam is on only while the reward is pending.
                rewardUiRef.SetGleamActive(setIsNextRewardPending);
                rewardUiRef.SetButtonState(true);
            }
            else
            {
                rewardUiRef.gameObject.SetActive(false);
                
                rewardDataRef = null;
                levelsUntilNextRewardRef = 0;
                rewardUiRef.ResetItem();
                rewardUiRef.SetButtonState(false);
            }
        }

        private void InnerOnRewardSelected(SeasonRewardData rewardData)
        {
            // Hidden slots hold null data, so selecting them raises nothing.
            if (rewardData != null)
            {
                OnRewardSelected?.Invoke(rewardData);
            }
        }
        
        /// <summary>
        /// Builds the tooltip title and description by comparing the hovered UI against each slot.
        /// The rank slots choose between counted and pending text by rank, while both level slots
        /// use the progression title and choose by level count. If the UI matches no slot, the
        /// event still fires with empty strings.
        /// </summary>
        private void InnerOnRewardHovered(InventoryItemUI ui, SeasonRewardData rewardData)
        {
            lastSelectable = ui.GetGameUIButton().GetSelectable();
            
            if (rewardData != null)
            {
                string rewardHoverTitle = string.Empty;
                string rewardHoverDescription = string.Empty;
                
                if (ui == soloTierRankUi.GetInventoryItemUI())
                {
                    rewardHoverTitle = soloTierTitleRewardLocString.GetLocalizedString();
                    
                    // Solo tier setup
                    var descString = rankForNextSoloReward > 0 ? soloTierRewardLocString : soloTierRewardPendingLocString;
                    // The variable is set on the chosen LocalizedString, so the "amount" value is
                    // also written into the pending string when that one is used.
                    LocalizationHelper.SetIntVariable(descString, "amount", rankForNextSoloReward);
                    rewardHoverDescription = descString.GetLocalizedString();
                }
                else if (ui == groupTierRankUi.GetInventoryItemUI())
                {
                    rewardHoverTitle = groupTierTitleRewardLocString.GetLocalizedString();
                    
                    // Multiplayer tier setup
                    var descString = rankForNextGroupReward > 0 ? groupTierRewardLocString : groupTierRewardPendingLocString;
                    LocalizationHelper.SetIntVariable(descString, "amount", rankForNextGroupReward);
                    rewardHoverDescription = descString.GetLocalizedString();
                }
                else if (ui == progressionReward || ui == cosmeticReward)
                {
                    // Picks the counter that belongs to the hovered slot, either progression or
                    // cosmetic.
                    var levelsUntilNextRewardRef = ui == progressionReward ? levelsUntilNextProgressReward : (ui == cosmeticReward) ? levelsUntilNextCosmeticReward : default;
                    rewardHoverTitle = progressionTitleRewardLocString.GetLocalizedString();

                    // Counts above 1 use the plural text. For example, 3 gives the plural string
                    // with amount 3, 1 gives the singular string, and 0 or below gives the pending
                    // string.
                    if (levelsUntilNextRewardRef > 1)
                    {
                        LocalizationHelper.SetIntVariable(progressionRewardPluralLocString, "amount", levelsUntilNextRewardRef);
                        rewardHoverDescription = progressionRewardPluralLocString.GetLocalizedString();
                    }
                    else if (levelsUntilNextRewardRef == 1)
                    {
                        LocalizationHelper.SetIntVariable(progressionRewardSingularLocString, "amount", levelsUntilNextRewardRef);
                        rewardHoverDescription = progressionRewardSingularLocString.GetLocalizedString();
                    }
                    else            
                    {
                        rewardHoverDescription = progressionRewardPendingLocString.GetLocalizedString();
                    }
                }
                
                OnRewardHovered?.Invoke(rewardData, rewardHoverTitle, rewardHoverDescription, ui.BottomTooltipPos);
            }
        }
        
        public bool ShouldAnimate(PlayerSeasonWrapper playerSeasonWrapper)
        {
            return animationController.ShouldAnimate(playerSeasonWrapper);
        }

        /// <summary>
        /// Shows the previous season level and fill, and the previous tier numbers, so the
        /// animation can run from old values to new ones. A later Set writes the current values
        /// back over these.
        /// </summary>
        public void PrepareForAnimation(PlayerSeasonWrapper playerSeasonWrapper)
        {
            seasonLevelFill.fillAmount = playerSeasonWrapper.seasonRankProgressWrapper.previousProgress.normalizedProgressToNextRank;
            LocalizationHelper.SetIntVariable(seasonLevelLocEvent, "count", playerSeasonWrapper.seasonRankProgressWrapper.previousProgress.rank);
            
            soloTierRankUi.PrepareForAnimation(playerSeasonWrapper.soloPlayerRankProgressWrapper.previousDifficultyTierData);
            groupTierRankUi.PrepareForAnimation(playerSeasonWrapper.multiplayerPlayerRankProgressWrapper.previousDifficultyTierData);
        }

        /// <summary>
        /// Adds up the XP between two RankProgress values. It assumes every rank's bar is as large
        /// as the previous rank's full bar. For example, rank 2 with 30 of 100 moving to rank 4
        /// with 20 adds 70 for rank 2, then 100 for rank 3, then 20, for 190 in total.
        /// </summary>
        private int GetXpGainBetweenLevels(RankProgress previous, RankProgress current)
        {
            var fullProgressBarAmount = previous.progressNeededForNextRank + previous.progress;
            var previousProgress = previous.progress;
            var previousRank = previous.rank;
            var currentProgress = current.progress;
            var currentRank = current.rank;
            
            int finalXpGain = 0;
            for (int i = previousRank; i < currentRank; i++)
            {
                if (i == previousRank)
                {
                    finalXpGain += previous.progressNeededForNextRank;
                }
                else
                {
                    finalXpGain += fullProgressBarAmount;
                }
            }

            // Within one rank the gain is just the difference in progress. Otherwise the loop has
            // already covered the earlier ranks, and the progress made in the new rank is added on
            // top.
            if (previousRank == currentRank)
            {
                finalXpGain += currentProgress - previousProgress;
            }
            else
            {
                finalXpGain += currentProgress;
            }

            return finalXpGain;
        }
        
        /// <summary>
        /// Shows the return-home button and, when the XP gained is positive, the XP text. It then
        /// starts the sequence, links the return-home button back to a reward button and moves
        /// focus.
        /// </summary>
        public void Animate(PlayerSeasonWrapper playerSeasonWrapper, Action onAnimationFinished)
        {
            var progressionGained = GetXpGainBetweenLevels(playerSeasonWrapper.seasonRankProgressWrapper.previousProgress, playerSeasonWrapper.seasonRankProgressWrapper.currentProgress);

            returnHomeContainer.SetActive(true);

            xpGainAfterRunContainer.SetActive(progressionGained > 0);
            LocalizationHelper.SetIntVariable(xpGainAfterRunLocEvent, "xp", progressionGained);
            
            animationController.BeginAnimation(playerSeasonWrapper, onAnimationFinished);
            
            using (GenericPools.GetList<GameUIButton>(out var additionalButtons))
            {
                additionalButtons.Add(progressionReward.GetGameUIButton());
                additionalButtons.Add(cosmeticReward.GetGameUIButton());
                additionalButtons.Add(soloTierRankUi.GetInventoryItemUI().GetGameUIButton());
                additionalButtons.Add(groupTierRankUi.GetInventoryItemUI().GetGameUIButton());
                
                // Progression is the default target. It stays in place if no button passes the
                // check below.
                returnHomeButton.SetOverrideNavigation(progressionReward.GetGameUIButton().GetSelectable(), null, null, null);

                // The first enabled, active button in the order progression, cosmetic, solo, group
                // becomes the return-home button's override target.
                foreach (var button in additionalButtons)
                {
                    if (button.State == GameUIButton.StateType.Enabled && button.gameObject.activeInHierarchy)
                    {
                        // override nav on return home button
                        returnHomeButton.SetOverrideNavigation(button.GetSelectable(), null, null, null);
                        break;
                    }
                }

                // The home container is now active and the remembered slot is cleared, so focus
                // lands on the return-home button.
                ResetCurrentSelectable();
            }
        }
        
        /// <summary>
        /// The return-home button is checked first so it still works during the animation. The
        /// reward slots are only tried after the animation ends, and the first one that consumes
        /// the input stops the chain. Returns whether the input was consumed.
        /// </summary>
        public bool ApplyScreenInput(InputSignal inputSignal)
        {
            if (returnHomeButton.TryTrigger(inputSignal))
            {
                OnHomeButtonPressed?.Invoke();
                return true;
            }
            
            if (animationController.IsAnimationInProgress)
            {
                return false;
            }
            
            if (progressionReward.ApplyScreenInput(inputSignal))
            {
                return true;
            }
            
            if (cosmeticReward.ApplyScreenInput(inputSignal))
            {
                return true;
            }
            
            if (soloTierRankUi.ApplyScreenInput(inputSignal))
            {
                return true;
            }
            
            if (groupTierRankUi.ApplyScreenInput(inputSignal))
            {
                return true;
            }
            
            return false;
        }
    }
}
