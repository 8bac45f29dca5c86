/*
 * Drives the victory board: a grid of quest buttons in alternating rows of 14 and 13, and reward
 * markers along a progress track. Initialize wires hover and select callbacks and gamepad
 * navigation once. Set fills the grid from the season-achievement quests in the player's quest
 * sets, then places each reward on the track by its level with a claimed, pending, next or default
 * state. Animation is handed to the controller, and reward markers get no input while it runs.
 */
using System;
using System.Collections.Generic;
using FMODUnity;
using LansaLix.Ares;
using LansaLix.Ares.SharedSOs;
using LansaLix.EcsEventSystem;
using UnityEngine;
using UnityEngine.Localization.Components;
using UnityEngine.UI;

namespace LansaLix
{
    public sealed class VictoryBoardInnerAreaUI : MonoBehaviour
    {
        private enum ScreenRegion
        {
            Top,
            Bottom
        }

        [SerializeField] private LocalizeStringEvent titleLocEvent;
        [SerializeField] private Image progressBar;
        [SerializeField] private RectTransform progressRt;
        [SerializeField] private List<VictoryGridButtonUI> victoryGridButtons = new List<VictoryGridButtonUI>();
        [SerializeField] private List<VictoryGridRewardUI> victoryGridRewards = new List<VictoryGridRewardUI>();
        [SerializeField] private VictoryBoardInnerAreaUIAnimationController animationController;

        /// <summary>
        /// Apart from OnVictoryGridQuestHovered, which the hover closure reads at hover time, these
        /// actions are copied into the child elements during Initialize, so they must be assigned
        /// before it.
        /// </summary>
        public Action<QuestData, Vector3, Vector3, TooltipAnchor> OnVictoryGridQuestHovered;
        public Action OnVictoryGridQuestUnhovered;

        public Action<SeasonRewardData, CosmeticData> OnVictoryRewardSelected;
        public Action<CosmeticData, Vector3> OnVictoryRewardHovered;
        public Action OnVictoryRewardUnhovered;

        /// <summary>
        /// First grid index of each row, with rows alternating 14 and 13 buttons: 0+14=14,
        /// 14+13=27, and so on up to 108.
        /// </summary>
        private static readonly List<int> RowIndexStarts = new List<int> { 0, 14, 27, 41, 54, 68, 81, 95, 108 };
        private EntityHandle playerEntHandle = EntityHandle.InvalidEntity;

        public void Initialize(EntityHandle setPlayerEntHandle, ClientAssetDB setClientAssetDb, EventDB setEventDb)
        {
            playerEntHandle = setPlayerEntHandle;

            for (int i = 0; i < victoryGridButtons.Count; i++)
            {
                VictoryGridButtonUI button = victoryGridButtons[i];
                // Per-iteration copy of i captured by the hover closure.
                int iLocal = i;

                button.OnVictoryGridQuestHovered = (data, leftPos, rightPos) =>
                {
                    int rowCount = 0;
                    int rowIndex = 0;
                    // Finds the last row start not above the index; row parity gives the row's
                    // length, 14 for even rows and 13 for odd.
                    for (int j = 0; j < RowIndexStarts.Count; j++)
                    {
                        if (iLocal < RowIndexStarts[j])
                        {
                            break;
                        }

                        rowIndex = j;
                        rowCount = j % 2 == 0 ? 14 : 13;
                    }

                    iLocal -= RowIndexStarts[rowIndex];
                    
                    // Columns past index 4 get LeftCenter with leftPos as the hot point, and the
                    // first five get RightCenter with rightPos. Example: button 30 is in row 2
                    // (start 27, 14 wide) at column 3, so it gets RightCenter.
                    Vector3 tooltipHotPoint = iLocal % rowCount > 4 ? leftPos : rightPos;
                    Vector3 tooltipAnchor = iLocal % rowCount > 4 ? rightPos : leftPos;
                    TooltipAnchor tooltipSide = iLocal % rowCount > 4 ? TooltipAnchor.LeftCenter : TooltipAnchor.RightCenter;
                    
                    OnVictoryGridQuestHovered?.Invoke(data, tooltipHotPoint, tooltipAnchor, tooltipSide);
                };

                button.OnVictoryGridQuestUnhovered = OnVictoryGridQuestUnhovered;
                button.Initialize(setClientAssetDb, setEventDb);
            }

            foreach (VictoryGridRewardUI reward in victoryGridRewards)
            {
                reward.OnVictoryRewardSelected = OnVictoryRewardSelected;
                reward.OnVictoryRewardHovered = OnVictoryRewardHovered;
                reward.OnVictoryRewardUnhovered = OnVictoryRewardUnhovered;
                reward.Initialize(setClientAssetDb, setEventDb);
            }
            
            using UsingGenericPoolObject<List<GameUIButton>> genericPool = GenericPools.GetList(out List<GameUIButton> navigationButtonsCache);
            // Rewards are chained horizontally, and SetNavigationOverrideForList then gives every
            // reward the first grid button as an override target.
            foreach (VictoryGridRewardUI reward in victoryGridRewards)
            {
                navigationButtonsCache.Add(reward.Item.GetGameUIButton());
            }
            NavigationHelper.SetButtonNavigation(NavigationHelper.Axis.Horizontal, navigationButtonsCache, true);
            
            var mainSelectable = victoryGridButtons[0].Item.GetGameUIButton().GetSelectable();
            NavigationHelper.SetNavigationOverrideForList(navigationButtonsCache, null, mainSelectable, null, null);

            // The same pooled list is reused for the grid, linked as alternating rows of 14 and
            // 13; the first 14 buttons, the top row, get the first reward as an override target.
            navigationButtonsCache.Clear();
            foreach (VictoryGridButtonUI button in victoryGridButtons)
            {
                navigationButtonsCache.Add(button.Item.GetGameUIButton());
            }
            NavigationHelper.SetGridButtonAlternatingRows(navigationButtonsCache, 14, 13);
            
            var otherSelectable = victoryGridRewards[0].Item.GetGameUIButton().GetSelectable();
            var rewardRange = navigationButtonsCache.GetRange(0, 14);
            NavigationHelper.SetNavigationOverrideForList(rewardRange, otherSelectable, null, null, null);
        }

        public Selectable GetFirstGamepadSelectable()
        {
            return victoryGridRewards.Count <= 0 ? null : victoryGridRewards[0].Item.GetGameUIButton().GetSelectable();
        }

        public void Set(PlayerQuestsWrapper setPlayerQuestsWrapper,
            SeasonAchievementRewardListData seasonAchievementRewardListData, LansaLix.Ares.SeasonDB.IReadonly seasonDbRo)
        {
            // Everything is hidden first, and only entries that receive data below are shown
            // again.
            foreach (VictoryGridButtonUI victoryGridButton in victoryGridButtons)
            {
                victoryGridButton.gameObject.SetActive(false);
            }

            foreach (VictoryGridRewardUI victoryGridReward in victoryGridRewards)
            {
                victoryGridReward.gameObject.SetActive(false);
            }

            var activeQuestInfos = new List<ActiveQuestInfo>();
            // Gathers active quests only from sets that contain season achievements, keeping
            // container, set and category order; that order maps onto grid indices.
            foreach (var setContainer in setPlayerQuestsWrapper.questSetContainerWrappers)
            {
                foreach (var setWrapper in setContainer.questSetWrappers)
                {
                    if (!setWrapper.ContainsSeasonAchievements())
                    {
                        continue;
                    }

                    foreach (var categoryWrapper in setWrapper.questCategoryWrappers)
                    {
                        activeQuestInfos.AddRange(categoryWrapper.activeQuestInfos);
                    }
                }
            }

            var numComplete = 0;
            // Quests beyond the grid size are not shown and not counted in numComplete, but they
            // still count toward numForFill below.
            for (var i = 0; i < victoryGridButtons.Count && i < activeQuestInfos.Count; i++)
            {
                VictoryGridButtonUI victoryGrid = victoryGridButtons[i];
                ActiveQuestInfo activeQuestInfo = activeQuestInfos[i];
                victoryGrid.Set(playerEntHandle, activeQuestInfo.QuestData, activeQuestInfo.IsComplete,
                    activeQuestInfo.WasCompleteWhenRunBegan);
                numComplete += activeQuestInfo.IsComplete ? 1 : 0;
                victoryGrid.gameObject.SetActive(true);
            }

            int numForFill = activeQuestInfos.Count;

            // Max(...,1) avoids dividing by zero when there are no quests. Example: 9 of 36
            // complete gives a fillAmount of 0.25, and the title shows level 9.
            progressBar.fillAmount = Mathf.Clamp01((float)numComplete / Mathf.Max(numForFill, 1));
            LocalizationHelper.SetIntVariable(titleLocEvent, "level", numComplete);

            // UNSET means no reward has been processed yet, so the first reward not yet completed
            // becomes NextToComplete.
            VictoryGridRewardUI.CompletionState lastRewardState = VictoryGridRewardUI.CompletionState.UNSET;
            var trackWidth = progressRt.sizeDelta.x;
            for (var i = 0; i < victoryGridRewards.Count && i < seasonAchievementRewardListData.SeasonRewardsForAchievementLevel.Count; i++)
            {
                VictoryGridRewardUI victoryGridReward = victoryGridRewards[i];
                SeasonRewardsForAchievementLevel seasonReward = seasonAchievementRewardListData.SeasonRewardsForAchievementLevel[i];
                int levelToComplete = seasonReward.Level;
                SeasonRewardData seasonRewardData = seasonReward.GetReward();
                CosmeticData cosmeticData = seasonReward.GetReward()?.CosmeticData;
                if (seasonRewardData == null || cosmeticData == null)
                {
                    continue;
                }

                VictoryGridRewardUI.CompletionState completionState;
                // A reward counts as completed only when its level is reached and the season DB
                // reports it claimed; within that, pending takes precedence over claimed.
                if (numComplete >= levelToComplete && seasonDbRo.IsSeasonRewardClaimed(playerEntHandle, seasonRewardData.Guid))
                {
                    // claimed or pending
                    completionState = seasonDbRo.IsSeasonRewardPending(playerEntHandle, seasonRewardData.Guid)
                        ? VictoryGridRewardUI.CompletionState.CompletedPending
                        : VictoryGridRewardUI.CompletionState.CompletedClaimed;
                }
                else
                {
                    // A reward whose level is reached but which is not claimed also lands here.
                    // Only the first reward, or one following a completed one, becomes
                    // NextToComplete. Example: claimed, pending, then two unearned rewards give
                    // NextToComplete for the third and Default for the fourth.
                    completionState = (lastRewardState == VictoryGridRewardUI.CompletionState.CompletedPending ||
                        lastRewardState == VictoryGridRewardUI.CompletionState.CompletedClaimed ||
                        lastRewardState == VictoryGridRewardUI.CompletionState.UNSET)
                        ? VictoryGridRewardUI.CompletionState.NextToComplete
                        : VictoryGridRewardUI.CompletionState.Default;
                }

                // Example: level 18 with 36 quests on a 600-wide track gives a locX of 300; levels
                // past the quest count clamp to the end of the track.
                var locX = Mathf.Clamp01((float)levelToComplete / Mathf.Max(numForFill, 1)) * trackWidth;
                victoryGridReward.Set(playerEntHandle, seasonRewardData, cosmeticData, numComplete, levelToComplete, completionState, Mathf.Round(locX));
                victoryGridReward.gameObject.SetActive(true);

                // Rewards skipped above for missing data leave lastRewardState unchanged.
                lastRewardState = completionState;
            }
        }

        public bool ShouldAnimate()
        {
            return animationController.ShouldAnimate(victoryGridButtons);
        }

        public void PrepareForAnimation()
        {
            foreach (VictoryGridButtonUI victoryGrid in victoryGridButtons)
            {
                if (victoryGrid.ShouldAnimate())
                {
                    victoryGrid.PrepareForAnimation();
                }
            }
        }

        public void Animate(PlayerQuestsWrapper playerQuestsWrapper, Action onAnimationFinished)
        {
            animationController.BeginAnimation(playerQuestsWrapper, victoryGridButtons, onAnimationFinished);
        }
        
        public bool ApplyScreenInput(InputSignal inputSignal)
        {
            foreach (VictoryGridButtonUI victoryGridButton in victoryGridButtons)
            {
                if (victoryGridButton.ApplyScreenInput(inputSignal))
                {
                    return true;
                }
            }

            // Grid buttons get input even during animation, but reward markers get none until it
            // ends, and false lets other receivers handle the input.
            if (animationController.IsAnimationInProgress)
            {
                return false;
            }

            foreach (VictoryGridRewardUI victoryGridReward in victoryGridRewards)
            {
                if (victoryGridReward.ApplyScreenInput(inputSignal))
                {
                    return true;
                }
            }

            return false;
        }
    }
}
