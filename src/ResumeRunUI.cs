/*
 * Fills a main-menu panel that describes an unfinished run from a ResumeRunInfo, and then routes
 * screen input for that panel. Set must run first. It wires the icons' hover callbacks, resets
 * every progress visual, hides the panel and decides ShouldShow. It then fills the background,
 * label, progress bars, pips and icons from the run description. ToggleNavigation links the
 * buttons, icons and mutators for controller movement. ApplyScreenInput checks close, resume and
 * abandon first, then hands the signal to each icon in turn.
 */
using LansaLix;
using LansaLix.Ares;
using LansaLix.Ares.SharedSOs;
using LansaLix.EcsEventSystem;
using LansaLix.SharedDataLoader;
using System;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Localization.Components;
using UnityEngine.UI;

namespace LansaLix
{
    public sealed class ResumeRunUI : MonoBehaviour
    {
        /// <summary>
        /// Set swaps this label's string reference to one of the four progress strings below.
        /// </summary>
        [SerializeField] LocalizeStringEvent inProgressLabelLocEvent;

        /// <summary>
        /// Set picks one of the three sprites below by run type and falls back to the unranked one.
        /// </summary>
        [SerializeField] Image bgImage;
        [SerializeField] Sprite unrankedBgSprite;
        [SerializeField] Sprite rankedBgSprite;
        [SerializeField] Sprite dailyChallengeBgSprite;

        [SerializeField] LocalizedString unrankedRunProgressLocString;
        [SerializeField] LocalizedString rankedRunProgressLocString;
        [SerializeField] LocalizedString dailyChallengeProgressLocString;
        [SerializeField] LocalizedString authoredChallengeProgressLocString;

        /// <summary>
        /// Set resets these icons and then fills them from the run description; an icon stays empty
        /// when its id is blank or the asset library lookup fails.
        /// </summary>
        [SerializeField] InventoryItemUI characterClassIcon;
        [SerializeField] InventoryItemUI bookIcon1;
        [SerializeField] InventoryItemUI bookIcon2;
        [SerializeField] StatusEffectUI mutator1;
        [SerializeField] StatusEffectUI mutator2;
        [SerializeField] InventoryItemUI bossIcon;

        /// <summary>
        /// Connector bars between the progress points; Set fills each one to 0, 0.5 or 1 from the
        /// visited-stage count.
        /// </summary>
        [SerializeField] Image startToBookProgressImage;
        [SerializeField] Image book1To2ProgressImage;
        [SerializeField] Image book2ToEndProgressImage;

        /// <summary>
        /// Radial fills around the two book icons: full, zero, or the chunk fraction computed in
        /// Set.
        /// </summary>
        [SerializeField] Image book1Radial;
        [SerializeField] Image book2Radial;

        /// <summary>
        /// Set hides all three markers, then shows pip1 always and shows pip2 and pip3 by stage
        /// thresholds.
        /// </summary>
        [SerializeField] Image pip1;
        [SerializeField] Image pip2;
        [SerializeField] Image pip3;

        [SerializeField] GameUIButton resumeRunButton;
        [SerializeField] GameUIButton abandonRunButton;
        [SerializeField] GameUIButton xButton;

        public GameUIButton ResumeRunButton => resumeRunButton;
        /// <summary>
        /// Each Set call recomputes this; it is false when the result type is not resumable or when
        /// the run's stage id matches the excluded one.
        /// </summary>
        public bool ShouldShow { get; private set; }

        /// <summary>
        /// Invalid until Set runs; Set replaces it before any icon data setter receives it.
        /// </summary>
        public ScreenAssetOwnerId ScreenAssetOwnerId { get; private set; } = ScreenAssetOwnerId.Invalid;

        /// <summary>
        /// ApplyScreenInput raises this. The first argument is true for abandon and false for
        /// resume. The second carries the stored offline flag on resume and is false on abandon.
        /// </summary>
        public Action<bool, bool> OnRunActivityTaken;

        /// <summary>
        /// The inner handlers read these at the moment of each hover, so they can be assigned
        /// before or after Set.
        /// </summary>
        public Action<CharacterClassData, InventoryItemUI> OnCharacterClassHovered;
        public Action<VillainData, InventoryItemUI> OnVillainHovered;
        public Action<StageBookData, InventoryItemUI> OnBookHovered;
        public Action<StageMutatorData, Vector3> OnMutatorHovered;
        /// <summary>
        /// Unlike the hover actions, Set copies this delegate's current value into each icon's
        /// unhover slots. A value assigned after Set reaches the icons only when Set is called
        /// again.
        /// </summary>
        public Action OnUnhovered;

        public Action OnExitedResumeRunUI;

        /// <summary>
        /// Set derives this from the result type, and ApplyScreenInput passes it back with the
        /// resume action.
        /// </summary>
        private bool wasSaveGameOffline;

        /// <summary>
        /// Forwards to the six icon components and touches nothing else.
        /// </summary>
        public void UpdateAssetLoad()
        {
            characterClassIcon.UpdateAssetLoad();
            bookIcon1.UpdateAssetLoad();
            bookIcon2.UpdateAssetLoad();
            mutator1.UpdateAssetLoad();
            mutator2.UpdateAssetLoad();
            bossIcon.UpdateAssetLoad();
        }

        /// <summary>
        /// Fully rebuilds the panel from the given info, so calling it again replaces everything
        /// left by an earlier call.
        /// </summary>
        public void Set(ResumeRunInfo.IReadonly resumeRunInfo, ClientAssetDB clientAssetDb, EventDB eventDb, AssetLibrary assetLibrary)
        {
            // Assigned first because each Set...Data call below passes this owner id.
            ScreenAssetOwnerId = new(ScreenName.MainMenu);

            // Mouse hover and controller focus share one handler; the mutators below get no
            // nav-enter or nav-exit hooks.
            characterClassIcon.OnSelfHovered = InnerOnCharacterClassIconHovered;
            characterClassIcon.OnSelfNavEnter = InnerOnCharacterClassIconHovered;
            characterClassIcon.OnSelfUnhovered = OnUnhovered;
            characterClassIcon.OnSelfNavExit = OnUnhovered;
            characterClassIcon.Initialize(InventoryLocation.None, clientAssetDb, eventDb, setHoldToPressMinimumButtonDuration: 0.2f);

            characterClassIcon.ResetItem();

            bookIcon1.OnSelfHovered = InnerOnBookHovered;
            bookIcon1.OnSelfNavEnter = InnerOnBookHovered;
            bookIcon1.OnSelfUnhovered = OnUnhovered;
            bookIcon1.OnSelfNavExit = OnUnhovered;
            bookIcon1.Initialize(InventoryLocation.None, clientAssetDb, eventDb, setHoldToPressMinimumButtonDuration: 0.2f);

            bookIcon1.ResetItem();

            bookIcon2.OnSelfHovered = InnerOnBookHovered;
            bookIcon2.OnSelfNavEnter = InnerOnBookHovered;
            bookIcon2.OnSelfUnhovered = OnUnhovered;
            bookIcon2.OnSelfNavExit = OnUnhovered;
            bookIcon2.Initialize(InventoryLocation.None, clientAssetDb, eventDb, setHoldToPressMinimumButtonDuration: 0.2f);

            bookIcon2.ResetItem();

            mutator1.OnSelfHovered = InnerOnMutatorHovered;
            mutator1.OnSelfUnhovered = OnUnhovered;
            mutator1.Initialize(clientAssetDb, eventDb);

            mutator1.ResetDisplay();

            mutator2.OnSelfHovered = InnerOnMutatorHovered;
            mutator2.OnSelfUnhovered = OnUnhovered;
            mutator2.Initialize(clientAssetDb, eventDb);

            mutator2.ResetDisplay();

            bossIcon.OnSelfHovered = InnerOnVillainHovered;
            bossIcon.OnSelfNavEnter = InnerOnVillainHovered;
            bossIcon.OnSelfUnhovered = OnUnhovered;
            bossIcon.OnSelfNavExit = OnUnhovered;
            bossIcon.Initialize(InventoryLocation.None, clientAssetDb, eventDb, setHoldToPressMinimumButtonDuration: 0.2f);

            bossIcon.ResetItem();

            // Only these three result types make the panel showable; any other result leaves every
            // visual in its reset state.
            ShouldShow = resumeRunInfo.Result is ResumeRunInfo.ResultType.ResumeExisting
                          or ResumeRunInfo.ResultType.ResumeSaveGame
                                or ResumeRunInfo.ResultType.SaveGameWasOffline;

            // Kept so the resume action can tell its listener that the save came from offline
            // play.
            wasSaveGameOffline = resumeRunInfo.Result is ResumeRunInfo.ResultType.SaveGameWasOffline;

            // Every visual is reset before the early exits, so a previous run never shows through
            // when the new one is hidden or has no description.
            startToBookProgressImage.fillAmount = 0f;
            book1To2ProgressImage.fillAmount = 0f;
            book2ToEndProgressImage.fillAmount = 0f;

            book1Radial.fillAmount = 0f;
            book2Radial.fillAmount = 0f;

            pip1.gameObject.SetActive(false);
            pip2.gameObject.SetActive(false);
            pip3.gameObject.SetActive(false);

            // Set always leaves the panel inactive; showing it is left to the caller, guided by
            // ShouldShow.
            gameObject.SetActive(false);

            if (resumeRunInfo.Description != null && ShouldShow)
            {
                // A run on this one stage id is hidden: ShouldShow is cleared and the method
                // returns before the button navigation below is set.
                if (resumeRunInfo.Description.StageDataId == "9EwO1TCC")
                {
                    ShouldShow = false;
                    return;
                }

                var isAuthoredChallenge = false;

                // Daily challenge wins over ranked. The authored flag is read only for ranked
                // runs, so a daily run never gets the authored label.
                var runType = RunType.Unranked;
                if (resumeRunInfo.Description.IsDailyChallenge)
                {
                    runType = RunType.DailyChallenge;
                }
                else if (resumeRunInfo.Description.IsRankedRun)
                {
                    runType = RunType.Ranked;
                    isAuthoredChallenge = resumeRunInfo.Description.IsAuthoredChallenge;
                }

                Sprite bgSprite = runType switch
                {
                    RunType.Ranked => rankedBgSprite,
                    RunType.DailyChallenge => dailyChallengeBgSprite,
                    _ => unrankedBgSprite,
                };

                LocalizedString inProgressLabel = runType switch
                {
                    RunType.Ranked => isAuthoredChallenge ? authoredChallengeProgressLocString : rankedRunProgressLocString,
                    RunType.DailyChallenge => dailyChallengeProgressLocString,
                    _ => unrankedRunProgressLocString,
                };

                bgImage.sprite = bgSprite;
                inProgressLabelLocEvent.StringReference = inProgressLabel;
                // Mutator slots are visible only for ranked runs, matching the ranked-only mutator
                // lookups below.
                mutator1.gameObject.SetActive(runType == RunType.Ranked);
                mutator2.gameObject.SetActive(runType == RunType.Ranked);

                var numStagesVisited = resumeRunInfo.Description.NumStagesVisited;
                var numChunksUnlocked = resumeRunInfo.Description.NumChunksUnlocked;
                var numChunksInStage = resumeRunInfo.Description.NumChunksInStage;
                var hasClearedCurrentChunk = resumeRunInfo.Description.HasClearedCurrentChunk;

                // Fraction of the current stage's chunks, clamped to 0..1; the current chunk
                // counts only once it is cleared. Example: 3 unlocked of 4, not cleared, gives
                // (3-1)/4 = 0.5; cleared gives 0.75.
                var book2Progress = Mathf.Clamp01(((float)numChunksUnlocked - (hasClearedCurrentChunk ? 0 : 1)) / (float)numChunksInStage);

                // Each flag implies every flag below it, forming a ladder on numStagesVisited.
                // Five stages plus at least two chunks sets all five flags; five alone sets all
                // but isFullyCompleted; four sets hasSecondBook and below; three sets
                // hasSecondBookMutator and hasStarted; two sets only hasStarted.
                var isFullyCompleted = numStagesVisited >= 5 && numChunksUnlocked >= 2;
                var hasFirstBookMutator = isFullyCompleted || numStagesVisited >= 5;
                var hasSecondBook = hasFirstBookMutator || numStagesVisited >= 4;
                var hasSecondBookMutator = hasSecondBook || numStagesVisited >= 3;
                var hasStarted = hasSecondBookMutator || numStagesVisited >= 2;

                // Example: 3 stages visited gives bars of 1, 0.5 and 0; 1 stage gives 0.5, 0 and
                // 0.
                startToBookProgressImage.fillAmount = hasStarted ? 1 : 0.5f;
                book1To2ProgressImage.fillAmount = hasSecondBook ? 1 : hasSecondBookMutator ? 0.5f : 0f;
                book2ToEndProgressImage.fillAmount = isFullyCompleted ? 1 : hasFirstBookMutator ? 0.5f : 0f;

                // With 3 stages visited, pip1 and pip2 show and pip3 stays hidden.
                pip1.gameObject.SetActive(true);
                pip2.gameObject.SetActive(hasSecondBookMutator);
                pip3.gameObject.SetActive(hasFirstBookMutator);

                // Example with 4 stages and book2Progress 0.75: book1Radial is 1 and book2Radial
                // is 0.75. With 2 stages, book1Radial shows book2Progress and book2Radial is 0.
                book1Radial.fillAmount = hasSecondBookMutator ? 1f : hasStarted ? book2Progress : 0f;
                book2Radial.fillAmount = hasFirstBookMutator ? 1f : hasSecondBook ? book2Progress : 0f;

                // This lookup passes false as its last argument, unlike the book, mutator and
                // villain lookups.
                if (assetLibrary.TryGetData(resumeRunInfo.Description.CharacterClassDataId, out CharacterClassData characterClassData, false))
                {
                    characterClassIcon.SetCharacterClassData(ScreenAssetOwnerId, characterClassData);
                }

                // An empty first-book id also skips its mutator, so both slots keep their reset
                // state.
                if (!string.IsNullOrEmpty(resumeRunInfo.Description.FirstBookGuid))
                {
                    if (assetLibrary.TryGetData(resumeRunInfo.Description.FirstBookGuid, out StageBookData bookData1, true))
                    {
                        bookIcon1.SetStageBookData(ScreenAssetOwnerId, bookData1);
                    }

                    if (runType == RunType.Ranked
                        && !string.IsNullOrEmpty(resumeRunInfo.Description.FirstBookMutatorGuid)
                        && assetLibrary.TryGetData(resumeRunInfo.Description.FirstBookMutatorGuid, out StageMutatorData mutatorData1, true))
                    {
                        mutator1.SetStageMutatorData(ScreenAssetOwnerId, EntityHandle.InvalidEntity, mutatorData1);
                    }
                }

                if (!string.IsNullOrEmpty(resumeRunInfo.Description.SecondBookGuid))
                {
                    if (assetLibrary.TryGetData(resumeRunInfo.Description.SecondBookGuid, out StageBookData bookData2, true))
                    {
                        bookIcon2.SetStageBookData(ScreenAssetOwnerId, bookData2);
                    }

                    if (runType == RunType.Ranked
                        && !string.IsNullOrEmpty(resumeRunInfo.Description.SecondBookMutatorGuid)
                        && assetLibrary.TryGetData(resumeRunInfo.Description.SecondBookMutatorGuid, out StageMutatorData mutatorData2, true))
                    {
                        mutator2.SetStageMutatorData(ScreenAssetOwnerId, EntityHandle.InvalidEntity, mutatorData2);
                    }
                }

                if (!string.IsNullOrEmpty(resumeRunInfo.Description.VillainGuid)
                    && assetLibrary.TryGetData(resumeRunInfo.Description.VillainGuid, out VillainData villainData, true))
                {
                    bossIcon.SetVillainData(ScreenAssetOwnerId, villainData);
                }
            }

            // Runs whether or not a description was present; only the excluded-stage return skips
            // it.
            NavigationHelper.SetButtonNavigation(NavigationHelper.Axis.Vertical, new GameUIButton[] { resumeRunButton, abandonRunButton });

            NavigationHelper.SetNavigationSelectable(resumeRunButton.GetSelectable());
        }

        /// <summary>
        /// Enabling rebuilds every link from the current icon state, so call it after Set;
        /// disabling only clears the current selection.
        /// </summary>
        public void ToggleNavigation(bool navigationIsEnabled)
        {
            if (navigationIsEnabled)
            {
                NavigationHelper.SetButtonNavigation(NavigationHelper.Axis.Vertical, new GameUIButton[] { resumeRunButton, abandonRunButton });
                NavigationHelper.SetButtonNavigation(NavigationHelper.Axis.Horizontal, new GameUIButton[] {
                    characterClassIcon.GetGameUIButton(), bookIcon1.GetGameUIButton(), bookIcon2.GetGameUIButton(), bossIcon.GetGameUIButton()
                });

                // Moving from the resume button leads to the character class icon, the start of
                // the horizontal icon row.
                resumeRunButton.SetOverrideNavigation(characterClassIcon.GetGameUIButton().GetSelectable());

                // Each row icon links back to the resume button; the mutator block below then
                // replaces the links of books that have a mutator.
                characterClassIcon.GetGameUIButton().SetOverrideNavigation(null, resumeRunButton.GetSelectable());
                bookIcon1.GetGameUIButton().SetOverrideNavigation(null, resumeRunButton.GetSelectable());
                bookIcon2.GetGameUIButton().SetOverrideNavigation(null, resumeRunButton.GetSelectable());
                bossIcon.GetGameUIButton().SetOverrideNavigation(null, resumeRunButton.GetSelectable());

                // Each mutator that is visible and has data gets a link. The
                // book's up link is sent through its mutator, and the mutator's own up link
                // continues to the resume button.
                if (mutator1.gameObject.activeSelf && mutator1.StageMutatorData != null)
                {
                    bookIcon1.GetGameUIButton().SetOverrideNavigation(null, mutator1.Button.GetSelectable());
                    mutator1.Button.SetOverrideNavigation(bookIcon1.GetGameUIButton().GetSelectable(), resumeRunButton.GetSelectable());
                }
                if (mutator2.gameObject.activeSelf && mutator2.StageMutatorData != null)
                {
                    bookIcon2.GetGameUIButton().SetOverrideNavigation(null, mutator2.Button.GetSelectable());
                    mutator2.Button.SetOverrideNavigation(bookIcon2.GetGameUIButton().GetSelectable(), resumeRunButton.GetSelectable());
                }

                NavigationHelper.SetNavigationSelectable(resumeRunButton.GetSelectable());
            }
            else
            {
                // Links are left in place; only the selection is cleared.
                NavigationHelper.ClearNavigationSelectable();
            }
        }

        /// <summary>
        /// Hovering an empty icon raises nothing, so listeners always receive non-null data.
        /// </summary>
        void InnerOnCharacterClassIconHovered(InventoryItemUI ui)
        {
            if (ui.CharacterClassData != null)
            {
                OnCharacterClassHovered?.Invoke(ui.CharacterClassData, ui);
            }
        }

        void InnerOnBookHovered(InventoryItemUI ui)
        {
            if (ui.StageBookData != null)
            {
                OnBookHovered?.Invoke(ui.StageBookData, ui);
            }
        }

        void InnerOnMutatorHovered(StatusEffectUI ui)
        {
            if (ui.StageMutatorData != null)
            {
                // The anchor sits 20 units left of the mutator's world position on x, with y and z
                // unchanged.
                var rightAnchor = new Vector3(ui.transform.position.x - 20f, ui.transform.position.y, ui.transform.position.z);
                OnMutatorHovered?.Invoke(ui.StageMutatorData, rightAnchor);
            }
        }

        void InnerOnVillainHovered(InventoryItemUI ui)
        {
            if (ui.VillainData != null)
            {
                OnVillainHovered?.Invoke(ui.VillainData, ui);
            }
        }

        /// <summary>
        /// Returns true when a control consumed the signal. Checks run in a fixed order and the
        /// first match stops the chain.
        /// </summary>
        public bool ApplyScreenInput(InputSignal inputSignal)
        {
            // The close check comes first, so the x button, escape and the generic B input close
            // the panel even when a focused button could also react.
            if (xButton.TryTrigger(inputSignal) || inputSignal.InputName == GameInputName.EscapeScreen || inputSignal.InputName == GameInputName.BGeneric)
            {
                // Navigation is cleared before deactivating, so the selection is released along
                // with the panel.
                ToggleNavigation(false);
                gameObject.SetActive(false);
                OnExitedResumeRunUI?.Invoke();
                return true;
            }

            // Resume reports false for abandon, plus whether the save was offline.
            if (resumeRunButton.TryTrigger(inputSignal))
            {
                OnRunActivityTaken?.Invoke(false, wasSaveGameOffline);
                return true;
            }

            if (abandonRunButton.TryTrigger(inputSignal))
            {
                OnRunActivityTaken?.Invoke(true, false);
                return true;
            }

            // Icons are tried in display order, and the first one that consumes the signal ends
            // the chain; if none does, the method returns false.
            if (characterClassIcon.ApplyScreenInput(inputSignal)) { return true; }

            if (bookIcon1.ApplyScreenInput(inputSignal)) { return true; }

            if (bookIcon2.ApplyScreenInput(inputSignal)) { return true; }

            if (mutator1.ApplyScreenInput(inputSignal)) { return true; }

            if (mutator2.ApplyScreenInput(inputSignal)) { return true; }

            if (bossIcon.ApplyScreenInput(inputSignal)) { return true; }

            return false;
        }
    }
}
