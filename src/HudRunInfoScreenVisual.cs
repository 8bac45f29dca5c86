/*
 * Drives the HUD run-info strip: a villain/rank button, pooled buttons for stage mutators, daily
 * challenge mutators and combiner status effects, and the ranked ring and rank label. After
 * Initialize, callers fill it through the Set methods. Each call either turns on the next free
 * button or updates sprites and labels, then RedoNavigation rebuilds the horizontal gamepad order
 * over the buttons that are active. Hover reaches it in two ways: callbacks from child buttons,
 * wired in Initialize, and enter/exit signals routed through ApplyScreenInput. Both paths pick a
 * tooltip anchor from the mutator counters and raise the public On... actions.
 */
using System;
using System.Collections.Generic;
using LansaLix.Ares;
using LansaLix.Ares.SharedSOs;
using LansaLix.Ares.WorldHandle;
using LansaLix.EcsEventSystem;
using TMPro;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Localization.Components;
using UnityEngine.UI;

namespace LansaLix
{
    public sealed class HudRunInfoScreenVisual : BaseScreenVisual
    {
        public const string ResourceName = "HudRunInfoScreenVisual";

        /// <summary>
        /// Filled in list order by SetStageMutatorData; the list's length caps how many stage
        /// mutators can be shown.
        /// </summary>
        [SerializeField] List<StatusEffectUI> stageMutatorButtons = new List<StatusEffectUI>();
        /// <summary>
        /// Maps a difficulty tier guid to its ring sprite, rank sprite and label colour, and
        /// supplies the shared sprites and colour used for challenge runs.
        /// </summary>
        [SerializeField] private DifficultyTierVisualData difficultyTierVisualData;
        /// <summary>
        /// Tooltip anchor used once at least one stage or daily mutator is shown;
        /// tooltipPosStandard is used while both counters are zero.
        /// </summary>
        [SerializeField] private Transform tooltipPosModifiers;
        [SerializeField] private Transform tooltipPosStandard;
        [SerializeField] private LocalizedString defaultLocString = new LocalizedString();
        [SerializeField] private LocalizedString authoredChallengeLocString = new LocalizedString();
        [SerializeField] private LocalizedString easyModeLocString = new LocalizedString();

        [Header("Villain Elements")]
        [SerializeField] GameUIButton villainAndRankedButton;
        [SerializeField] private Image villainGamepadSelectionHighlight;

        [Header("Ranked Dive Elements")]
        [SerializeField] GameObject stageMutatorContainer;
        [SerializeField] private Image rankedRingImage;
        [SerializeField] private GameObject rankDisplayContainer;
        [SerializeField] private Image rankedRunLevelIcon;
        [SerializeField] private TextMeshProUGUI rankedRunLevelLabel;
        [SerializeField] private LocalizeStringEvent rankedRunLevelLocEvent;

        [Header("Daily Challenge Elements")]
        [SerializeField] private List<StatusEffectUI> dailyChallengeMutatorButtons = new List<StatusEffectUI>();
        [SerializeField] private GameObject dailyChallengeContainer;
        [SerializeField, AssertNotNull] private TextMeshProUGUI dailyChallengeScoreText;
        [SerializeField, AssertNotNull] private LocalizeStringEvent dailyChallengeScoreTextLocEvent;
        /// <summary>
        /// Localized with the screen's localization data each time the villain button is entered,
        /// and passed to the hover action as its title; the description key below is handled the
        /// same way.
        /// </summary>
        [SerializeField, Localize(showKeyField: false)] private string dailyTitleKey = string.Empty;
        [SerializeField, Localize(showKeyField: false)] private string dailyDescriptionKey = string.Empty;

        [Header("Combiner Key Elements")]
        [SerializeField] List<StatusEffectUI> combinerButtons = new List<StatusEffectUI>();

        /// <summary>
        /// These actions are raised on hover. OnElementUnhovered must be assigned before
        /// Initialize, because Initialize copies its current delegate value into each child button.
        /// </summary>
        public Action<StageMutatorData, Vector3> OnMutatorHovered;
        public Action<StatusEffectData, Handle<StatusEffect>, Vector3> OnStatusEffectHovered;
        public Action<VillainData, DifficultyTierData, ChallengeRunData, Vector3, string, string> OnVillainAndDifficultyTierHovered;
        public Action<string, string, Vector3> OnGenericHovered;
        public Action OnElementUnhovered;

        private readonly AddressableSpriteHelper villainSpriteHelper = new AddressableSpriteHelper();

        private VillainData villainData;
        private DifficultyTierData difficultyTierData;
        private ChallengeRunData challengeRunData;
        private readonly List<StageMutatorData> stageMutatorDatas = new List<StageMutatorData>();
        private readonly List<StageMutatorData> dailyChallengeMutatorDatas = new List<StageMutatorData>();

        /// <summary>
        /// Number of stage mutator buttons filled so far. It is also the index of the next free
        /// button, and any value above zero moves tooltips to tooltipPosModifiers.
        /// </summary>
        private int stageMutatorIndex;
        private int dailyChallengeMutatorIndex;
        /// <summary>
        /// Set through SetLocked; while true, ApplyScreenInput ignores every input and returns
        /// false.
        /// </summary>
        private bool isLocked;

        public override string GetResourceName() => ResourceName;
        /// <summary>
        /// Null until SetVillainData has run, so gamepad focus has no entry point before a villain
        /// is known.
        /// </summary>
        public override Selectable FirstGamepadSelectable => villainData == null ? null : villainAndRankedButton.GetSelectable();

        private void Update()
        {
            // Hands the villain button's image to the sprite helper every frame, the same image
            // SetVillainData made transparent before starting its load.
            villainSpriteHelper.Update(villainAndRankedButton.Button.image, null, 1f, false, 1f, false);
            // The highlight image is active only while the villain button is the current
            // navigation selection, and goes away as soon as focus moves elsewhere.
            villainGamepadSelectionHighlight.gameObject.SetActive(NavigationHelper.IsCurrentlySelectedInNavigation(villainAndRankedButton.GetSelectable()));
        }

        /// <summary>
        /// Must run before any Set method: it initializes the sprite helper and every child button,
        /// and starts every button hidden.
        /// </summary>
        public void Initialize(ClientAssetDB setClientAssetDb, EventDB setEventDb)
        {
            villainSpriteHelper.Initialize(setClientAssetDb, setEventDb);

            foreach (StatusEffectUI button in stageMutatorButtons) 
            {
                // Stage and daily mutator buttons share one hover handler, since both carry
                // StageMutatorData.
                button.OnSelfHovered = InnerOnMutatorHovered;
                button.OnSelfUnhovered = OnElementUnhovered;
                button.Initialize(setClientAssetDb, setEventDb);
                button.gameObject.SetActive(false);
            }

            foreach (StatusEffectUI button in dailyChallengeMutatorButtons) 
            {
                button.OnSelfHovered = InnerOnMutatorHovered;
                button.OnSelfUnhovered = OnElementUnhovered;
                button.Initialize(setClientAssetDb, setEventDb);
                button.gameObject.SetActive(false);
            }


            foreach (StatusEffectUI button in combinerButtons)
            {
                // Combiner buttons carry status effects, not mutators, so they use the key
                // handler, which also checks the instance handle.
                button.OnSelfHovered = InnerOnKeyHovered;
                button.OnSelfUnhovered = OnElementUnhovered;
                button.Initialize(setClientAssetDb, setEventDb);
                button.gameObject.SetActive(false);
            }


            Clear();
            SetVisible(true);
        }

        /// <summary>
        /// Resets the slot counters along with the data lists, so the next mutators fill from the
        /// first button again. Every stage, daily and combiner button is hidden as well.
        /// </summary>
        private void Clear()
        {
            stageMutatorIndex = 0;
            stageMutatorDatas.Clear();
            dailyChallengeMutatorIndex = 0;
            dailyChallengeMutatorDatas.Clear();
            villainAndRankedButton.gameObject.SetActive(false);
            rankedRingImage.gameObject.SetActive(false);
            dailyChallengeScoreText.gameObject.SetActive(false);
            dailyChallengeContainer.SetActive(false);
            stageMutatorContainer.SetActive(false);
            foreach (StatusEffectUI button in combinerButtons) {
                button.gameObject.SetActive(false);
            }
            foreach (StatusEffectUI button in stageMutatorButtons) {
                button.gameObject.SetActive(false);
            }
            foreach (StatusEffectUI button in dailyChallengeMutatorButtons) {
                button.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Showing the screen always clears it first, so callers must push villain, tier and
        /// mutator data again after every SetVisible(true).
        /// </summary>
        public override void SetVisible(bool isVisible)
        {
            if (isVisible)
            {
                Clear();
            }
            base.SetVisible(isVisible);
        }

        private void InnerOnMutatorHovered(StatusEffectUI ui)
        {
            StageMutatorData data = ui.StageMutatorData;
            if (data != null)
            {
                // For example, after one SetStageMutatorData call stageMutatorIndex is 1, so the
                // tooltip opens at tooltipPosModifiers. With no mutators shown it opens at
                // tooltipPosStandard.
                Transform pos = stageMutatorIndex > 0 || dailyChallengeMutatorIndex > 0 ? tooltipPosModifiers : tooltipPosStandard;
                OnMutatorHovered?.Invoke(data, pos.position);
            }
        }

        private void InnerOnKeyHovered(StatusEffectUI ui)
        {
            StatusEffectData data = ui.StatusEffectData;
            // A button with data but an invalid instance handle raises nothing, so no tooltip
            // opens for it.
            if (data != null && ui.InstanceHandle.IsValid)
            {
                Transform pos = stageMutatorIndex > 0 || dailyChallengeMutatorIndex > 0 ? tooltipPosModifiers : tooltipPosStandard;
                OnStatusEffectHovered?.Invoke(data, ui.InstanceHandle, pos.position);
            }
            
        }

        /// <summary>
        /// Each call takes the next stage mutator button. With three buttons, a fourth call finds
        /// stageMutatorIndex at 3, shows nothing and logs an error with n=3; only Clear resets the
        /// counter.
        /// </summary>
        public void SetStageMutatorData(EntityHandle entHandle, StageMutatorData stageMutatorData)
        {
            if (stageMutatorIndex < stageMutatorButtons.Count)
            {
                // The data is kept only when a button is free for it, so entries in this list
                // match the buttons that are shown.
                stageMutatorDatas.Add(stageMutatorData);

                stageMutatorContainer.SetActive(true);

                StatusEffectUI ui = stageMutatorButtons[stageMutatorIndex];

                ui.SetStageMutatorData(new ScreenAssetOwnerId(ScreenName.HudRunInfo), entHandle, stageMutatorData);
                ui.gameObject.SetActive(true);
                ++stageMutatorIndex;

                // The new button joins gamepad navigation only after the rebuild; without it, it
                // could not be reached by pad.
                RedoNavigation();
                return;
            }
            Log.Error(LogGroups.UI, $"Attempting to add more stage mutators than we have UI elements for. n={stageMutatorIndex} on {stageMutatorData}");
        }

        /// <summary>
        /// Works like SetStageMutatorData but with its own counter, button list and container, so
        /// the two mutator kinds never share slots.
        /// </summary>
        public void SetDailyChallengeMutatorData(EntityHandle entHandle, StageMutatorData stageMutatorData)
        {
            if (dailyChallengeMutatorIndex < dailyChallengeMutatorButtons.Count)
            {
                dailyChallengeMutatorDatas.Add(stageMutatorData);

                // enable for daily challenges only
                dailyChallengeContainer.SetActive(true);

                StatusEffectUI ui = dailyChallengeMutatorButtons[dailyChallengeMutatorIndex];

                ui.SetStageMutatorData(new ScreenAssetOwnerId(ScreenName.HudRunInfo), entHandle, stageMutatorData);
                ui.gameObject.SetActive(true);
                ++dailyChallengeMutatorIndex;

                RedoNavigation();
                return;
            }
            Log.Error(LogGroups.UI, $"Attempting to add more daily challenge mutators than we have UI elements for. n={dailyChallengeMutatorIndex} on {stageMutatorData}");
        }

        public void SetDailyChallengeScore(int score)
        {
            dailyChallengeScoreText.gameObject.SetActive(true);
            // Fills the "score" variable of the localized string, which the string's text must
            // reference for the number to appear.
            LocalizationHelper.SetIntVariable(dailyChallengeScoreTextLocEvent, "score", score);
        }

        public void SetVillainData(VillainData setVillainData, EntityHandle entHandle) 
        {
            villainData = setVillainData;

            // The image is made fully transparent before the icon load starts.
            villainAndRankedButton.Button.image.color = Color.clear;
            villainAndRankedButton.gameObject.SetActive(true);

            villainSpriteHelper.StartSpriteLoad(entHandle, villainData.AssetAddressIcon);

            RedoNavigation();
        }

        /// <summary>
        /// Order matters: the tier entry first sets the sprites, label colour and default string,
        /// then a challenge run overrides them. If the guid has no entry and there is no challenge,
        /// the sprites keep whatever values they had before.
        /// </summary>
        public void SetDifficultyTierData(DifficultyTierData setDifficultyTierData, ChallengeRunData setChallengeRunData, int currentDifficultyLevel, bool isRankedRun, bool isHub)
        {
            bool hasEntryResult = difficultyTierVisualData.TryGetEntryForDifficultyTier(setDifficultyTierData.Guid, out DifficultyTierVisualEntry result);
            if (hasEntryResult)
            {
                rankedRingImage.sprite = result.hudRunRingSprite;
                rankedRunLevelIcon.sprite = result.hudRankSprite;
                rankedRunLevelLabel.color = result.rankLabelColor;

                rankedRunLevelLocEvent.StringReference = defaultLocString;

                LocalizationHelper.SetIntVariable(rankedRunLevelLocEvent, "count", currentDifficultyLevel);
            }

            if (setChallengeRunData != null)
            {
                // A challenge with this exact guid swaps only the label string. The ring and rank
                // sprites from the tier entry stay as they are, unlike other challenges, which
                // replace them with the shared challenge sprites.
                if (setChallengeRunData.Guid == "K7Lj5nIH")
                {
                    rankedRunLevelLocEvent.StringReference = easyModeLocString;
                }
                else
                {
                    rankedRingImage.sprite = difficultyTierVisualData.GetChallengeHudRunRingSprite();
                    rankedRunLevelIcon.sprite = difficultyTierVisualData.GetChallengeHudRunRankSprite();
                    rankedRunLevelLabel.color = difficultyTierVisualData.GetChallengeRankLabelColor();
                    rankedRunLevelLocEvent.StringReference = authoredChallengeLocString;
                }
            }

            // The rank display also shows in the hub, but the ring image shows only on ranked
            // runs.
            rankDisplayContainer.SetActive(isRankedRun || isHub);

            rankedRingImage.gameObject.SetActive(isRankedRun);

            // Outside ranked runs, villain hover receives a null tier, while the challenge data is
            // passed on either way.
            difficultyTierData = isRankedRun ? setDifficultyTierData : null;
            challengeRunData = setChallengeRunData;

            RedoNavigation();
        }

        /// <summary>
        /// Hides all combiner buttons and then fills them from index 0. With five effects and three
        /// buttons, only the first three show, and the rest are dropped with no log, unlike the
        /// mutator setters.
        /// </summary>
        public void SetCombinerStatusEffects(IReadOnlyList<(Handle<StatusEffect> handle, StatusEffectData data)> statusEffects, EntityHandle entHandle)
        {
            foreach (StatusEffectUI button in combinerButtons)
            {
                button.gameObject.SetActive(false);
            }

            for (int i = 0; i < statusEffects.Count && i < combinerButtons.Count; ++i)
            {
                (Handle<StatusEffect> statusEffectHandle, StatusEffectData statusEffectData) = statusEffects[i];
                StatusEffectUI ui = combinerButtons[i];
                ui.gameObject.SetActive(true);
                // The same entity handle is passed for both entity arguments; a combiner effect shows as one
                // stack with no fraction.
                ui.SetStatusEffect(entHandle, entHandle, statusEffectHandle, statusEffectData, 1, null, null);
            }
            RedoNavigation();

        }

        public override void SetLocked(bool setLocked)
        {
            isLocked = setLocked;
        }

        /// <summary>
        /// Builds one horizontal chain: combiner buttons in reverse order, then daily mutators,
        /// stage mutators, and the villain button last. Hidden buttons are skipped, so they never
        /// take focus.
        /// </summary>
        private void RedoNavigation()
        {
            // start at the highest index, since the Combiner key will be the very first thing below the Villain and it should go down from there
            using (GenericPools.GetList(out List<GameUIButton> buttons))
            {
                for (int i = combinerButtons.Count - 1; i >= 0; --i)
                {
                    if (combinerButtons[i].gameObject.activeSelf)
                    {
                        buttons.Add(combinerButtons[i].Button);
                    }
                }

                foreach (StatusEffectUI button in dailyChallengeMutatorButtons)
                {
                    if (button.gameObject.activeSelf)
                    {
                        buttons.Add(button.Button);
                    }
                }

                foreach (StatusEffectUI button in stageMutatorButtons)
                {
                    if (button.gameObject.activeSelf)
                    {
                        buttons.Add(button.Button);
                    }
                }

                if (villainAndRankedButton.gameObject.activeSelf)
                {
                    buttons.Add(villainAndRankedButton);
                }

                NavigationHelper.SetButtonNavigation(NavigationHelper.Axis.Horizontal, buttons);
            }
        }

        /// <summary>
        /// Returns true only when an enter or exit signal was consumed. A wrong component type, a
        /// locked screen or any other input name gives false.
        /// </summary>
        public override bool ApplyScreenInput(InputSignal inputSignal, EcsComponents comps)
        {
            HudRunInfoScreen.Components data = comps as HudRunInfoScreen.Components;
            Log.Assert(LogGroups.UI, data != null);
            if (data == null)
            {
                return false;
            }

            if (isLocked)
            {
                return false;
            }

            GameInputName name = inputSignal.InputName;
            bool isEntering = name == GameInputName.PointerEnter || name == GameInputName.NavEnter;
            bool isExiting = name == GameInputName.PointerExit || name == GameInputName.NavExit;
            
            if (isEntering || isExiting)
            {
                Transform pos = stageMutatorIndex > 0 || dailyChallengeMutatorIndex > 0 ? tooltipPosModifiers : tooltipPosStandard;
                // The villain button is checked before the child buttons and handles enter and
                // exit itself, opening the combined villain, tier and challenge tooltip or raising
                // unhover.
                if (villainAndRankedButton.IsGameUIComponent(inputSignal.GameUI))
                {
                    if (isEntering)
                    {
                        string title = data.localizationRo.Localize(dailyTitleKey);
                        string description = data.localizationRo.Localize(dailyDescriptionKey);
                        OnVillainAndDifficultyTierHovered?.Invoke(villainData, difficultyTierData, challengeRunData, pos.position, title, description);
                    }
                    else if (isExiting)
                    {
                        OnElementUnhovered?.Invoke();
                    }

                    return true;
                }

                // The remaining signals go to each child button in turn: stage mutators, then
                // daily mutators, then combiner keys. The first button that claims the signal ends
                // the search.
                foreach (StatusEffectUI button in stageMutatorButtons)
                {
                    if (button.ApplyScreenInput(inputSignal))
                    {
                        return true;
                    }
                }

                foreach (StatusEffectUI button in dailyChallengeMutatorButtons)
                {
                    if (button.ApplyScreenInput(inputSignal))
                    {
                        return true;
                    }
                }

                foreach (StatusEffectUI button in combinerButtons)
                {
                    if (button.ApplyScreenInput(inputSignal))
                    {
                        return true;
                    }
                }
            }

            return false;
        }
    }
}
