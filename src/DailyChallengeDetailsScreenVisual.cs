/*
 * Shows one daily challenge: its title and description, villain, stage books, mutators, trinkets,
 * allowed character classes and scored or boosted badges. It also has a player-count dropdown and
 * reports user actions through its public Action fields. Initialize must run first to set up the
 * child displays, hover hooks, dropdown options and gamepad grid; SetDailyChallenge then clears
 * and refills the displays and can run again whenever the count changes. Update polls the dropdown
 * and raises OnPlayerCountChanged when its index differs from currentPlayerCountOption.
 * SetDailyChallenge writes that field before moving the dropdown, so its own change is not
 * reported back as user input. ApplyScreenInput offers each input to the dropdown, the close
 * controls, the item displays and the leaderboard button, in that order, and stops at the first
 * one that consumes it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LansaLix.Ares;
using LansaLix.Ares.SharedSOs;
using LansaLix.SharedDataLoader;
using LansaLix.UI;
using TMPro;
using UnityEngine;
using UnityEngine.Localization.Components;
using UnityEngine.UI;

namespace LansaLix
{
    public sealed class DailyChallengeDetailsScreenVisual : BaseScreenVisual
    {
        public const string SceneName = "DailyChallengeDetails";
        public const string ResourceName = "DailyChallengeDetailsScreenVisual";

        [SerializeField]
        private RunTypeVisualData runTypeVisualData = null;

        [SerializeField]
        private GameUIButton xButton = null;

        [SerializeField]
        private ArtemisDropdown playerCountDropdown = null;

        [SerializeField]
        private GameUIButton leaderboardButton = null;

        [SerializeField]
        private LocalizeStringEvent titleLabelLocEvent = null;

        [SerializeField]
        private LocalizeStringEvent descriptionLabelLocEvent = null;

        [SerializeField]
        private TitleDescriptionIconDisplay villainDisplay = null;

        [SerializeField]
        private List<InventoryItemUI> characterClassDisplays = new List<InventoryItemUI>();

        [SerializeField]
        private List<InventoryItemUI> trinketDisplays = new List<InventoryItemUI>();

        [SerializeField]
        private List<TitleDescriptionIconDisplay> bookDisplays = new List<TitleDescriptionIconDisplay>();

        [SerializeField]
        private List<TitleDescriptionIconDisplay> mutatorDisplays = new List<TitleDescriptionIconDisplay>();

        [SerializeField]
        private RectTransform unscoredRt = null;

        [SerializeField]
        private TextMeshProUGUI unscoredLabel = null;

        [SerializeField]
        private RectTransform boostedRt = null;

        [SerializeField]
        private TextMeshProUGUI boostedLabel = null;

        public Action OnCloseSelected;
        public Action<int> OnPlayerCountChanged;
        public Action<int> OnLeaderboardButtonPressed;
        public Action<CharacterClassData, Vector3, Vector3> OnCharacterClassHovered;
        public Action<TrinketData, Vector3, Vector3> OnTrinketHovered;
        public Action OnUnhovered;

        /// <summary>
        /// Zero-based dropdown index last seen or set, which is one less than the player count it
        /// stands for.
        /// </summary>
        private int currentPlayerCountOption;

        public override string GetResourceName()
        {
            return ResourceName;
        }

        /// <summary>
        /// Gamepad focus starts on the player-count dropdown.
        /// </summary>
        public override Selectable FirstGamepadSelectable => playerCountDropdown.GetSelectable();

        /// <summary>
        /// Polls each frame instead of using a dropdown event: an index change is reported once and
        /// then remembered. Each class and trinket display is highlighted only while its own button
        /// is the current navigation selection.
        /// </summary>
        private void Update()
        {
            if (currentPlayerCountOption != playerCountDropdown.CurrentOptionIndex)
            {
                currentPlayerCountOption = playerCountDropdown.CurrentOptionIndex;
                OnPlayerCountChanged?.Invoke(currentPlayerCountOption);
            }

            var charClassSelected = false;
            foreach (var charClass in characterClassDisplays)
            {
                if (!charClassSelected &&
                    NavigationHelper.IsCurrentlySelectedInNavigation(charClass.GetGameUIButton().GetSelectable()))
                {
                    charClass.SetGamepadHighlighted(true);
                }
                else
                {
                    charClass.SetGamepadHighlighted(false);
                }
            }

            foreach (var trinket in trinketDisplays)
            {
                if (!charClassSelected &&
                    NavigationHelper.IsCurrentlySelectedInNavigation(trinket.GetGameUIButton().GetSelectable()))
                {
                    trinket.SetGamepadHighlighted(true);
                }
                else
                {
                    trinket.SetGamepadHighlighted(false);
                }
            }
        }

        public void Initialize(LocalizationSystem.State.IReadonly localizationRo, ClientAssetDB setClientAssetDb, EcsEventSystem.EventDB setEventDb)
        {
            villainDisplay.Initialize(setClientAssetDb, setEventDb);

            foreach (TitleDescriptionIconDisplay display in bookDisplays)
            {
                display.Initialize(setClientAssetDb, setEventDb);
            }

            foreach (TitleDescriptionIconDisplay display in mutatorDisplays)
            {
                display.Initialize(setClientAssetDb, setEventDb);
            }

            foreach (var display in characterClassDisplays)
            {
                // Mouse hover and gamepad navigation go to the same handlers, so tooltips open and
                // close the same way with either input.
                display.OnSelfHovered = InnerOnCharacterClassHovered;
                display.OnSelfUnhovered = OnUnhovered;
                display.OnSelfNavEnter = InnerOnCharacterClassHovered;
                display.OnSelfNavExit = OnUnhovered;
                display.Initialize(InventoryLocation.None, setClientAssetDb, setEventDb);
            }

            foreach (var display in trinketDisplays)
            {
                display.OnSelfHovered = InnerOnTrinketHovered;
                display.OnSelfUnhovered = OnUnhovered;
                display.OnSelfNavEnter = InnerOnTrinketHovered;
                display.OnSelfNavExit = OnUnhovered;
                display.Initialize(InventoryLocation.None, setClientAssetDb, setEventDb);
            }

            // Four options in order, so option index i stands for i + 1 players; this mapping is
            // what the screen's +1 conversions rely on.
            playerCountDropdown.SetOptions(new List<string>
            {
                localizationRo.Localize("UI_Logbook_Leaderboard_SoloParty"),
                localizationRo.Localize("UI_Logbook_Leaderboard_TwoPlayers"),
                localizationRo.Localize("UI_Logbook_Leaderboard_ThreePlayers"),
                localizationRo.Localize("UI_Logbook_Leaderboard_FourPlayers")
            });

            // The list comes from a pool and is returned when the using block ends. Its order
            // (dropdown, class buttons, leaderboard, trinket buttons) sets where each button sits
            // in the navigation grid.
            using (GenericPools.GetList<GameUIButton>(out var gridNavigators))
            {
                gridNavigators.Add(playerCountDropdown);
                gridNavigators.AddRange(characterClassDisplays
                    .Select(x => x.GetGameUIButton())
                    .ToList());
                gridNavigators.Add(leaderboardButton);
                gridNavigators.AddRange(trinketDisplays
                    .Select(x => x.GetGameUIButton())
                    .ToList());

                NavigationHelper.SetGridButtonNavigationColumnFirst(gridNavigators, 2);
            }
        }

        /// <summary>
        /// Resets every display before a refill. Trinket and class slots are hidden, and
        /// SetDailyChallenge shows only the ones it fills again.
        /// </summary>
        private void Clear()
        {
            villainDisplay.Clear();

            foreach (TitleDescriptionIconDisplay display in bookDisplays)
            {
                display.Clear();
            }

            foreach (TitleDescriptionIconDisplay display in mutatorDisplays)
            {
                display.Clear();
            }

            foreach (var display in trinketDisplays)
            {
                display.gameObject.SetActive(false);
            }

            foreach (var display in characterClassDisplays)
            {
                display.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Displays with no class data set raise no hover event; the trinket handler below does the
        /// same for missing trinket data.
        /// </summary>
        private void InnerOnCharacterClassHovered(InventoryItemUI ui)
        {
            if (ui.CharacterClassData != null)
            {
                OnCharacterClassHovered?.Invoke(ui.CharacterClassData, ui.LeftTooltipPos, ui.RightTooltipPos);
            }
        }

        private void InnerOnTrinketHovered(InventoryItemUI ui)
        {
            if (ui.TrinketData != null)
            {
                OnTrinketHovered?.Invoke(ui.TrinketData, ui.LeftTooltipPos, ui.RightTooltipPos);
            }
        }

        public void SetDailyChallenge(EntityHandle entityHandle, ActiveDailyChallengeWrapper dailyChallengeWrapper, int playerCount, LocalizationSystem.State.IReadonly localizationRo, AssetLibrary assetLibrary)
        {
            Clear();

            // Title and description come from the daily-challenge run-type entry. If there is no
            // entry, the labels keep their previous strings.
            if (this.runTypeVisualData.TryGetEntryForRunType(RunType.DailyChallenge, false, out var runTypeVisualData))
            {
                this.titleLabelLocEvent.StringReference = runTypeVisualData.TitleLocString;
                this.descriptionLabelLocEvent.StringReference = runTypeVisualData.DescriptionLocString;
            }

            villainDisplay.Set(entityHandle, dailyChallengeWrapper.VillainData.NameKey, dailyChallengeWrapper.VillainData.DescriptionKey, dailyChallengeWrapper.VillainData.AssetAddressIcon, localizationRo);

            // Each loop stops at the shorter of the data list and the display list. For example, 5
            // books and 3 displays fill only the first 3, while extra displays stay in their
            // cleared state. Books are shown with no description.
            for (int i = 0; i < dailyChallengeWrapper.StageBooks.Count && i < bookDisplays.Count; i++)
            {
                var stageBook = dailyChallengeWrapper.StageBooks[i];
                bookDisplays[i].Set(entityHandle, stageBook.TargetStage.NameKey, string.Empty, stageBook.AssetAddressIcon, localizationRo);
            }

            for (int i = 0; i < dailyChallengeWrapper.StageMutators.Count && i < mutatorDisplays.Count; i++)
            {
                var stageMutator = dailyChallengeWrapper.StageMutators[i];
                mutatorDisplays[i].Set(entityHandle, stageMutator.NameKey, stageMutator.HelperData.DescriptionKey, stageMutator.HelperData.AssetAddressIcon, localizationRo);
                // Mutator displays get a second, mutator-specific localization pass after the
                // generic Set.
                mutatorDisplays[i].SetMutatorLocalization(entityHandle, localizationRo, assetLibrary);
            }

            for (int i = 0; i < dailyChallengeWrapper.Trinkets.Count && i < trinketDisplays.Count; i++)
            {
                trinketDisplays[i].SetTrinketData(entityHandle, dailyChallengeWrapper.Trinkets[i]);
                trinketDisplays[i].gameObject.SetActive(true);
            }

            for (int i = 0; i < dailyChallengeWrapper.CharacterClasses.Count && i < characterClassDisplays.Count; i++)
            {
                characterClassDisplays[i].SetCharacterClassData(entityHandle, dailyChallengeWrapper.CharacterClasses[i]);
                characterClassDisplays[i].gameObject.SetActive(true);
            }
            
            // An unscored challenge shows only the unscored badge, even if it would give an XP
            // boost. The boosted badge appears only for a scored challenge with a boost.
            unscoredRt.gameObject.SetActive(!dailyChallengeWrapper.ChallengeWillBeScored);
            boostedRt.gameObject.SetActive(dailyChallengeWrapper.ChallengeWillGiveXpBoost && !unscoredRt.gameObject.activeSelf);
            // Each badge is sized to its label's preferred width rounded up, for example 123.4
            // becomes 124, keeping the current height. This runs even when the badge is hidden.
            float unscoredLabelSize = Mathf.CeilToInt(unscoredLabel.preferredWidth);
            float boostedLabelSize = Mathf.CeilToInt(boostedLabel.preferredWidth);
            unscoredRt.sizeDelta = new Vector2(unscoredLabelSize, unscoredRt.sizeDelta.y);
            boostedRt.sizeDelta = new Vector2(boostedLabelSize, boostedRt.sizeDelta.y);

            // Turns the one-based count back into an index, for example 3 players gives option 2.
            currentPlayerCountOption = playerCount - 1;
            playerCountDropdown.SetCurrentOption(currentPlayerCountOption);
        }
        
        public override bool ApplyScreenInput(InputSignal inputSignal, EcsComponents comps)
        {
            // The dropdown gets input first, so an open dropdown can close itself or take
            // navigation before Escape or B would close the whole popup.
            if (playerCountDropdown.TryClose(inputSignal) ||
                 playerCountDropdown.ApplyScreenInput(inputSignal))
            {
                return true;
            }

            // Escape and B close the popup whether or not the X button is triggered.
            if (xButton.TryTrigger(inputSignal) ||
                inputSignal.InputName == GameInputName.EscapeScreen ||
                inputSignal.InputName == GameInputName.BGeneric)
            {
                OnCloseSelected?.Invoke();
                return true;
            }

            foreach (var charClass in characterClassDisplays)
            {
                if (charClass.ApplyScreenInput(inputSignal))
                {
                    return true;
                }
            }

            foreach (var trinket in trinketDisplays)
            {
                if (trinket.ApplyScreenInput(inputSignal))
                {
                    return true;
                }
            }

            if (leaderboardButton.TryTrigger(inputSignal))
            {
                // Reports the dropdown's current zero-based index; the screen adds 1 before
                // opening the leaderboard.
                OnLeaderboardButtonPressed?.Invoke(playerCountDropdown.CurrentOptionIndex);
                return true;
            }

            return false;
        }
    }
}
