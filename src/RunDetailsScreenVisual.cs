/*
 * Drives the run details panel: the rank dropdown, the current and max rank, the helper-effect
 * rows and the authored challenge panel. Initialize must run first, because SetRankedRun and
 * SetRankChoiceOptions both return early until it has supplied the localization state.
 * SetRankedRun reads the dropdown's entry count, so its result depends on the options that
 * SetRankChoiceOptions set last. Update polls the dropdown every frame and reports a new pick
 * through OnRankChoiceChanged. It also notices when the authored challenge panel opens or closes,
 * and then swaps the dropdown visibility, header art, button label and gamepad focus.
 * ApplyScreenInput sends input to whichever of the panel or the dropdown is showing, then handles
 * closing the screen and toggling the panel.
 */
using LansaLix.Ares;
using LansaLix.Ares.SharedSOs;
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Localization.Components;
using UnityEngine.UI;

namespace LansaLix
{
    public sealed class RunDetailsScreenVisual : BaseScreenVisual
    {
        public const string SceneName = "RunDetails";
        public const string ResourceName = "RunDetailsScreenVisual";
        [SerializeField]
        private GameUIButton xButton;

        [SerializeField]
        private DifficultyTierVisualData difficultyTierVisualData;

        [SerializeField]
        private Image topIcon;
        [SerializeField]
        private Sprite defaultTopIcon;
        [SerializeField]
        private Sprite challengeTopIcon;
        [SerializeField]
        private LocalizedString topInkwellDiveLocString = new LocalizedString();
        [SerializeField]
        private LocalizedString topAuthoredChallengeLocString = new LocalizedString();
        [SerializeField]
        private LocalizeStringEvent topLocEvent;
        [SerializeField]
        private List<RunStartScreenEffectDisplayUI> effectDisplays = new List<RunStartScreenEffectDisplayUI>();

        [SerializeField]
        private Image currentDiveIcon;
        [SerializeField]
        private LocalizedString authoredChallengeLocString = new LocalizedString();
        [SerializeField]
        private LocalizedString rankedRunLocString = new LocalizedString();
        [SerializeField]
        private LocalizedString defaultRankLocString = new LocalizedString();
        [SerializeField]
        private LocalizedString easyModeRankLocString = new LocalizedString();
        [SerializeField]
        private LocalizedString challengeRankLocString = new LocalizedString();
        [SerializeField]
        private TextMeshProUGUI currentDiveLabel;
        [SerializeField]
        private LocalizeStringEvent currentDiveLocEvent;
        [SerializeField]
        private Image maxRankIcon;
        [SerializeField]
        private TextMeshProUGUI maxRankLabel;
        [SerializeField]
        private LocalizeStringEvent maxRankLocEvent;


        [SerializeField]
        private ArtemisDropdown rankChoiceDropdown;


        [SerializeField]
        private GameObject noRankEntryMaxRank0;
        [SerializeField]
        private GameObject noRankEntryMaxDefault;

        [SerializeField]
        private RunRankUI runRankUI;

        [SerializeField]
        private ArtemisTextButton authoredChallengesButton;

        [SerializeField]
        private AuthoredChallengeUI authoredChallengeUI;

        public Action OnCloseSelected;
        public Action<DifficultyTierData, ChallengeRunData> OnRankChoiceChanged;
        public Action<string> OnAuthoredChallengeSelected;

        /// <summary>
        /// Holds one entry per dropdown option, in the same order, so a dropdown index maps
        /// straight back to its tier and optional challenge. It is rebuilt on every
        /// SetRankChoiceOptions call.
        /// </summary>
        private readonly List<(DifficultyTierData diffData, ChallengeRunData challengeRunData)> rankChoiceOptions = new List<(DifficultyTierData, ChallengeRunData)>();

        /// <summary>
        /// Holds the index of the last dropdown option this class knows about. It stays -1 until
        /// SetRankChoiceOptions picks one, and while it is -1 InnerUpdate ignores dropdown changes.
        /// </summary>
        private int currentDropdownChoice = -1;
        /// <summary>
        /// Holds the last applied open state of the authored challenge panel as 0 or 1. Setting it
        /// to -1 matches neither value, which forces the next InnerUpdate to reapply the dropdown,
        /// header and button label.
        /// </summary>
        private int lastAuthoredChallengeEnabledHash = -1;

        /// <summary>
        /// Whether the local player may change the rank; the dropdown stays hidden when false.
        /// </summary>
        private bool isRankChoiceAllowed = true;

        /// <summary>
        /// Set by Initialize. SetRankedRun and SetRankChoiceOptions return at once while it is
        /// still null.
        /// </summary>
        private LocalizationSystem.State.IReadonly localizationRo;

        private ClientAssetDB clientAssetDb;
        private EcsEventSystem.EventDB eventDb;

        public override string GetResourceName()
        {
            return ResourceName;
        }

        /// <summary>
        /// Gamepad focus goes to the authored challenge panel while it is open, and to the rank
        /// dropdown otherwise.
        /// </summary>
        public override Selectable FirstGamepadSelectable
        {
            get
            {
                if (!authoredChallengeUI.gameObject.activeSelf)
                {
                    return rankChoiceDropdown.GetSelectable();
                }
                else
                {
                    return authoredChallengeUI.FirstGamepadSelectable;
                }
                
            }
        }

        /// <summary>
        /// Runs the change checks every frame, because the dropdown choice and the panel state are
        /// polled here rather than signalled.
        /// </summary>
        private void Update()
        {
            InnerUpdate();
		}

        private void InnerUpdate()
        {
            // A change is reported only once an initial choice exists. SetRankChoiceOptions stores
            // the same index it passes to SetCurrentOption, so a choice set by code does not fire
            // OnRankChoiceChanged.
            if (currentDropdownChoice != rankChoiceDropdown.CurrentOptionIndex && currentDropdownChoice >= 0)
            {
                currentDropdownChoice = rankChoiceDropdown.CurrentOptionIndex;
                // The dropdown may report -1 or an index past the stored options. Such a value is
                // stored but not reported.
                if (currentDropdownChoice >= 0 && currentDropdownChoice < rankChoiceOptions.Count)
                {
                    var (diffData, challengeRunData) = rankChoiceOptions[currentDropdownChoice];
                    OnRankChoiceChanged?.Invoke(diffData, challengeRunData);
                }
            }

            int authoredChallengeEnabledHash = authoredChallengeUI.gameObject.activeSelf ? 1 : 0;
            if (lastAuthoredChallengeEnabledHash != authoredChallengeEnabledHash)
            {
                lastAuthoredChallengeEnabledHash = authoredChallengeEnabledHash;

                bool authoredChallengeEnabled = authoredChallengeEnabledHash == 1;

                // The dropdown is hidden while the panel is open, and also for players who may not
                // change the rank.
                rankChoiceDropdown.gameObject.SetActive(!authoredChallengeEnabled && isRankChoiceAllowed);

                // Moves gamepad focus to whichever control FirstGamepadSelectable now returns.
                NavigationHelper.SetNavigationSelectable(FirstGamepadSelectable);
                
                if (authoredChallengesButton.TryGetLabel(out var outText, out var outLocEvent))
                {
                    // The button label names the mode it switches to: the ranked-run text while
                    // the panel is open, and the authored-challenge text while it is closed.
                    outLocEvent.StringReference = authoredChallengeEnabled ? rankedRunLocString : authoredChallengeLocString;
                }

                topIcon.sprite = authoredChallengeEnabled ? challengeTopIcon : defaultTopIcon;
                topLocEvent.StringReference = authoredChallengeEnabled ? topAuthoredChallengeLocString : topInkwellDiveLocString;
            }
        }
        public void Initialize(EntityHandle setPlayerEntityHandle, ClientAssetDB setClientAssetDb, EcsEventSystem.EventDB setEventDb, LocalizationSystem.State.IReadonly setLocalizationRo)
        {
            foreach (var effectDisplay in effectDisplays)
            {
                effectDisplay.Initialize(setPlayerEntityHandle, setClientAssetDb, setEventDb);
            }
            // Copies the delegate as it is at this moment, so OnAuthoredChallengeSelected must be
            // assigned before Initialize. A later assignment does not reach authoredChallengeUI.
            authoredChallengeUI.OnAuthoredChallengeSelected = OnAuthoredChallengeSelected;
            localizationRo = setLocalizationRo;
            clientAssetDb = setClientAssetDb;
            eventDb = setEventDb;
            // Forces the next InnerUpdate to reapply everything that depends on whether the panel
            // is open.
            lastAuthoredChallengeEnabledHash = -1;
        }

        /// <summary>
        /// Fills the current rank, max rank, effect rows and authored challenge panel, then
        /// refreshes the panel-dependent UI and shows the screen. When a challenge supplies helper
        /// data, that data replaces the tier's helpers.
        /// </summary>
        public void SetRankedRun(EntityHandle entityHandle, DifficultyTierData currentDifficultyTierData, ChallengeRunData optionalChallengeRunData, DifficultyTierData maxDifficultyTierData, Ares.WorldState.IReadonly worldStateRo, SharedDataLoader.AssetLibrary assetLibrary)
        {
            if (localizationRo == null)
            {
                return;
            }

            // If the tier has no visual entry, the current-rank icon, label and runRankUI keep
            // their previous state.
            if (difficultyTierVisualData.TryGetEntryForDifficultyTier(currentDifficultyTierData.Guid, out DifficultyTierVisualEntry currentDifficultyTierVisualEntry))
            {
                currentDiveIcon.sprite = currentDifficultyTierVisualEntry.runDetailsSprite;
                currentDiveLabel.color = currentDifficultyTierVisualEntry.rankLabelColor;
                currentDiveLocEvent.StringReference = defaultRankLocString;
                // The tier number fills the "count" variable of the rank text.
                LocalizationHelper.SetIntVariable(currentDiveLocEvent, "count", currentDifficultyTierData.TierNumber);
                // A challenge changes the tier's look. The hard-coded guid keeps the tier art and
                // color and only switches to the easy-mode text. Any other challenge uses the
                // shared challenge sprite, color and text.
                if (optionalChallengeRunData != null)
                {
                    if (optionalChallengeRunData.Guid != "K7Lj5nIH")
                    {
                        currentDiveIcon.sprite = difficultyTierVisualData.GetChallengeRunDetailsSprite();
                        currentDiveLabel.color = difficultyTierVisualData.GetChallengeRankLabelColor();
                        currentDiveLocEvent.StringReference = challengeRankLocString;
                    }
                    else
                    {
                        currentDiveLocEvent.StringReference = easyModeRankLocString;
                    }
                }
                runRankUI.Set(currentDifficultyTierData, optionalChallengeRunData);
            }

            // For the max rank only the art, color and tier number change; its text reference
            // stays as set on the component.
            if (difficultyTierVisualData.TryGetEntryForDifficultyTier(maxDifficultyTierData.Guid, out DifficultyTierVisualEntry maxDifficultyTierVisualEntry))
            {
                maxRankIcon.sprite = maxDifficultyTierVisualEntry.runDetailsSprite;
                maxRankLabel.color = maxDifficultyTierVisualEntry.rankLabelColor;
                LocalizationHelper.SetIntVariable(maxRankLocEvent, "count", maxDifficultyTierData.TierNumber);
            }

            // One context, typed as a stage mutator preview, is shared by all effect rows.
            GenericLocalizationContext genericLocalizationContext = new GenericLocalizationContext(entityHandle, DamagePreviewType.StageMutator, worldStateRo, assetLibrary);

            // Every row is cleared first, so rows beyond the helper count show nothing left over
            // from a previous call.
            foreach(RunStartScreenEffectDisplayUI effectDisplay in effectDisplays)
            {
                effectDisplay.Clear();
            }

            IReadOnlyList<Ares.SharedSOs.HelperData> helperDatas;
            // Challenge helpers take priority when present; otherwise the tier's own helpers are
            // listed.
            if (optionalChallengeRunData?.HelperDatas != null)
            {
                helperDatas = optionalChallengeRunData.HelperDatas;
            }
            else
            {
                helperDatas = currentDifficultyTierData.HelperDatas;
            }
            // The loop is bounded by both counts. For example, 5 helpers with 3 rows shows the
            // first 3, and 2 helpers with 3 rows leaves the third row cleared.
            for (int i = 0; i < helperDatas.Count && i < effectDisplays.Count; i++)
            {
               HelperData helperData = helperDatas[i];
               effectDisplays[i].Set(entityHandle, helperData, localizationRo, genericLocalizationContext, worldStateRo, assetLibrary);
            }

            // All rows are shown here and are hidden again below only when there are no helpers at
            // all.
            foreach (RunStartScreenEffectDisplayUI effectDisplay in effectDisplays)
            {
                effectDisplay.gameObject.SetActive(true);
            }

            // Two entries or fewer counts as no real rank choice, and in that case the authored
            // challenges button is hidden.
            bool noRankDropdown = rankChoiceDropdown.NumEntries <= 2;

            // With no helpers, one of two empty-state objects appears, depending on whether the
            // dropdown offers a real choice.
            noRankEntryMaxRank0.SetActive(helperDatas.Count <= 0 && noRankDropdown);
            noRankEntryMaxDefault.SetActive(helperDatas.Count <= 0 && !noRankDropdown);
            authoredChallengesButton.gameObject.SetActive(!noRankDropdown);

            if (helperDatas.Count <= 0)
            {
                foreach (RunStartScreenEffectDisplayUI effectDisplay in effectDisplays)
                {
                    effectDisplay.gameObject.SetActive(false);
                }
            }

            // Skipped when Initialize received a null asset or event database. A run without a
            // challenge passes an empty guid.
            if(clientAssetDb != null && eventDb != null)
            {
               authoredChallengeUI.Set(maxDifficultyTierData.TierNumber, optionalChallengeRunData?.Guid ?? string.Empty, entityHandle, worldStateRo.GetSeasonDBRo(), assetLibrary);
            }

            // The panel opens for any challenge except the hard-coded guid, which is shown like a
            // plain ranked tier.
            bool authoredChallengeUIActive = optionalChallengeRunData != null && optionalChallengeRunData.Guid != "K7Lj5nIH";
            authoredChallengeUI.gameObject.SetActive(authoredChallengeUIActive);

            // Resetting the stored state makes InnerUpdate reapply the dropdown, header and button
            // label for the panel state just chosen.
            lastAuthoredChallengeEnabledHash = -1;
            InnerUpdate();

            SetVisible(true);
        }

        /// <summary>
        /// Replaces the dropdown options and selects the one that matches the current tier and
        /// challenge guid. When none matches, it falls back to an index based on the tier. Only the
        /// party leader gets a visible dropdown.
        /// </summary>
        public void SetRankChoiceOptions(IReadOnlyList<(DifficultyTierData diffData, ChallengeRunData challengeRunData)> setOptions,
                                            DifficultyTierData currentDifficultyTierData,
                                            string currentChallengeRunDataGuid,
                                            bool isPartyleader)
        {
			if (localizationRo == null)
			{
				return;
			}

			rankChoiceOptions.Clear();
            rankChoiceOptions.AddRange(setOptions);

            // The pooled list goes back to the pool when the using block ends, so it is only used
            // inside the block.
            using (GenericPools.GetList(out List<string> localizedOptions))
            {
                // Reset here so that the match search below starts from "not found".
                currentDropdownChoice = -1;
                for (int i = 0; i < rankChoiceOptions.Count; i++)
                {
                    (DifficultyTierData diffData, ChallengeRunData challengeRunData) = rankChoiceOptions[i];
                   
                    // A challenge's name replaces the tier's name in the dropdown text.
                    string nameKey = diffData.NameKey;
                    if (challengeRunData != null)
                    {
                        nameKey = challengeRunData.NameKey;
                    }
                    localizedOptions.Add(localizationRo.Localize(nameKey));
                    // An exact match needs the same tier and the same challenge guid, where no
                    // challenge counts as an empty guid. For example, a plain tier option matches
                    // when currentChallengeRunDataGuid is empty. A later match overwrites an
                    // earlier one.
                    if (diffData == currentDifficultyTierData)
                    {
                        string challengeRunGuid = challengeRunData?.Guid ?? string.Empty;
                        if (challengeRunGuid == currentChallengeRunDataGuid)
                        {
                            currentDropdownChoice = i;
                        }
                    }
                }

                // For example, tier 3 with no exact match gives index 4 before clamping.
                if (currentDropdownChoice < 0)
                {
                    // default to current dive level if we don't find an exact match
                    currentDropdownChoice = currentDifficultyTierData.TierNumber + 1;
                    if (currentChallengeRunDataGuid == "K7Lj5nIH")
                    {
                        // or default to easy mode if we're resuming an easy-mode run
                        currentDropdownChoice = 0;
                    }
					// Keeps the fallback inside the list, for example tier 9 with 5 options
					// becomes 4.
					currentDropdownChoice = Mathf.Clamp(currentDropdownChoice, 0, localizedOptions.Count - 1);
				}

                // Stored so that InnerUpdate also keeps the dropdown hidden for non-leaders when
                // the panel closes.
                isRankChoiceAllowed = isPartyleader;
                rankChoiceDropdown.gameObject.SetActive(isPartyleader);

                // The options are set before the current index, so the index refers to the new
                // list.
                rankChoiceDropdown.SetOptions(localizedOptions);
                rankChoiceDropdown.SetCurrentOption(currentDropdownChoice);

                bool noRankDropdown = rankChoiceDropdown.NumEntries <= 2;
                authoredChallengesButton.gameObject.SetActive(!noRankDropdown);

                // Forces a refresh that reconciles the dropdown visibility just set with the
                // current panel state.
                lastAuthoredChallengeEnabledHash = -1;
                InnerUpdate();
            }
		}

        /// <summary>
        /// Input goes first to whichever of the authored challenge panel or the dropdown is
        /// showing. If that does not consume it, the close and panel-toggle inputs are checked.
        /// Returns true when the input was used.
        /// </summary>
        public override bool ApplyScreenInput(InputSignal inputSignal, EcsComponents comps)
        {
            if (authoredChallengeUI.gameObject.activeSelf)
            {
                if (authoredChallengeUI.ApplyScreenInput(inputSignal))
                {
                    return true;
                }
            }
            else
            {
                if (rankChoiceDropdown.TryClose(inputSignal) ||
                    rankChoiceDropdown.ApplyScreenInput(inputSignal))
                {
                    return true;
                }
            }
            
            // The X button, Escape or B closes the screen, but only by invoking OnCloseSelected.
            if (xButton.TryTrigger(inputSignal) ||inputSignal.InputName == GameInputName.EscapeScreen || inputSignal.InputName == GameInputName.BGeneric)
            {
                OnCloseSelected?.Invoke();
                return true;
            }
            // The button or Y toggles the authored challenge panel. The dropdown is closed first
            // so it does not stay open behind the panel.
            if(authoredChallengesButton.TryTrigger(inputSignal) || inputSignal.GetDidPressThisFrame(GameInputName.YGeneric))
            {
                rankChoiceDropdown.Close();
                if(authoredChallengeUI.gameObject.activeSelf)
                {
                    // Closing the panel reports the last rank option, so leaving a challenge
                    // selects the final entry in the list.
                    var (diffData, challengeRunData) = rankChoiceOptions.Last();
					OnRankChoiceChanged?.Invoke(diffData, challengeRunData);
					authoredChallengeUI.gameObject.SetActive(false);
                }
                else
                {
					authoredChallengeUI.gameObject.SetActive(true);
				}
				return true;
            }
            
            return false;
        }
	}
}
