/*
 * Drives the main menu screen: it wires its buttons, a character-name field and a resume-run
 * panel, then turns screen input into callbacks the owner subscribes to. Initialize must run
 * first; it sets button state, hooks the name field and resume panel, sets gamepad navigation and
 * starts a looping coroutine that cross-fades DLC upsell sprites. ApplyScreenInput lets each input
 * go to the first handler that accepts it, in a fixed priority order, and returns whether it was
 * used. Update eases the clicked DLC button back to full size, and destroying the screen stops
 * both coroutines.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using LansaLix.Ares.Networking;
using LansaLix.Ares.SharedSOs;
using LansaLix.EcsEventSystem;
using LansaLix.ReplaySystem.UnityTime;
using LansaLix.SharedDataLoader;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Localization.Components;
using UnityEngine.UI;

namespace LansaLix
{
    public sealed class MainMenuScreenVisual : BaseScreenVisual
    {
        public const string SceneName = "MainMenu";
        public const string ResourceName = "MainMenuScreenVisual";

        [SerializeField] private GameUIButton playButton = null;
        [SerializeField] private GameUIButton settingsButton = null;
        [SerializeField] private GameUIButton discordButton = null;
        [SerializeField] private GameUIButton creditsButton = null;
        [SerializeField] private GameUIButton quitButton = null;
        [SerializeField] private RectTransform filigree = null;
        [SerializeField] private GameObject inputHolder = null;
        [SerializeField] private InputFieldContainer inputFieldContainer = null;
        /// <summary>
        /// FMOD event handed out through GetScreenMusic; nothing here plays it.
        /// </summary>
        [SerializeField] private FMODUnity.EventReference screenMusic = default;
        [SerializeField] private string discordUrl = string.Empty;
        [SerializeField] private ResumeRunUI resumeRunUI = null;

        [SerializeField] private FMODUnity.EventReference startGameButtonSfx = default;

        [SerializeField] private LocalizeStringEvent versionLocEvent = null;

        [Header("Online/Offline Button")]
        [SerializeField] private LocalizeStringEvent onlineModeLocEvent = null;
        [SerializeField] private LocalizedString onlineModeOnlineLocString = null;
        [SerializeField] private LocalizedString onlineModeOfflineLocString = null;
        [SerializeField] private GameUIButton onlineModeButton = null;

        [Header("DLC Upsell Button")]
        [SerializeField] private GameObject dlcContainer = null;
        [SerializeField] private List<Sprite> dlcSprites = new List<Sprite>();
        [SerializeField] private GameUIButton dlcUpsellButton = null;
        [SerializeField] private RectTransform dlcButtonRt = null;
        [SerializeField] private Image dlcImageBottom = null;
        [SerializeField] private Image dlcImageTop = null;
        /// <summary>
        /// Seconds the current DLC sprite stays fully shown before the next cross-fade begins.
        /// </summary>
        [SerializeField, Range(0.0f, 10.0f)] private float dlcHoldDuration;
        /// <summary>
        /// Seconds the top DLC image takes to fade out and reveal the next sprite on the bottom
        /// image.
        /// </summary>
        [SerializeField, Range(0.0f, 10.0f)] private float dlcFadeDuration;
        [SerializeField] private string dlcUrl = string.Empty;
        /// <summary>
        /// Uniform x/y scale the DLC button snaps to when clicked; Update then grows it back to 1.
        /// </summary>
        [SerializeField, Range(0.0f, 1.0f)] private float clickScale = 0.95f;
        /// <summary>
        /// Scale units regained per second while the DLC button returns to full size.
        /// </summary>
        [SerializeField, Range(0.0f, 2.0f)] private float clickReleaseMultiplier = 2f;
        [SerializeField] private Image dlcHoverGraphic = null;

        /// <summary>
        /// Arguments are: whether the name field was showing, the trimmed name text, whether an
        /// existing run is abandoned, and whether that save was offline. The last two are false
        /// when the resume-run panel is not shown.
        /// </summary>
        public Action<bool, string, bool, bool> OnPlayButtonSelected;
        public Action OnSettingsButtonSelected;
        public Action OnCreditsButtonSelected;
        public Action OnQuitButtonSelected;
        public Action OnOnlineModeButtonSelected;
        public Action<CharacterClassData, InventoryItemUI> OnCharacterClassHovered;
        public Action<VillainData, InventoryItemUI> OnVillainHovered;
        public Action<StageBookData, InventoryItemUI> OnBookHovered;
        public Action<StageMutatorData, Vector3> OnMutatorHovered;
        public Action OnUnhovered;
        public Action<string> OnDlcButtonSelected;

        /// <summary>
        /// Handle to the running name-field focus coroutine, kept so a new ShowNameField or
        /// DeactivateInputField can stop it first.
        /// </summary>
        private Coroutine inputFieldCoroutine;
        /// <summary>
        /// Handle to the DLC sprite loop, kept so Initialize and OnDestroyInternal can stop it.
        /// </summary>
        private Coroutine dlcCoroutine;

        public override string GetResourceName()
        {
            return ResourceName;
        }

        public override Selectable FirstGamepadSelectable
        {
            get
            {
                // When the resume-run panel is open, gamepad focus starts on its resume button
                // rather than on the play button behind it.
                if (resumeRunUI.gameObject.activeSelf)
                {
                    return resumeRunUI.ResumeRunButton.GetSelectable();
                }
                else
                {
                    return playButton.GetSelectable();
                }
            }
        }

        public GameUIButton GetStartButton()
        {
            return playButton;
        }
        
        public InputFieldContainer GetCharacterNameInputField()
        {
            return inputFieldContainer;
        }

        public FMODUnity.EventReference GetScreenMusic()
        {
            return screenMusic;
        }

        public FMODUnity.EventReference GetStartGameButtonSfx()
        {
            return startGameButtonSfx;
        }

        protected override void OnDestroyInternal()
        {
            KillAllCoroutines();
        }

        private void Update()
        {
            resumeRunUI.UpdateAssetLoad();
            // Scale only moves while it is not already about 1, so an idle button is left alone.
            // Example: clickScale 0.95, multiplier 2, deltaTime 0.016 gives 0.982, then the next
            // frame clamps to 1.
            if (!Mathf.Approximately(dlcButtonRt.localScale.x, 1f))
            {
                // Clamp01 caps the growth at exactly 1, so the button never overshoots its normal
                // size.
                float val = Mathf.Clamp01(dlcButtonRt.localScale.x + UnityTime.Time.deltaTime * clickReleaseMultiplier);
                dlcButtonRt.localScale = new Vector3(val, val);
            }
        }

        public void Initialize(bool allowPlay, bool isOffline, string clientBuildNumber, ResumeRunInfo.IReadonly resumeRunInfo, InputSystem.State input, ClientAssetDB clientAssetDb, EventDB eventDb, AssetLibrary assetLibrary)
        {
            // Both the visual state and the underlying Button's interactable flag are set, so a
            // disabled play button looks disabled and also ignores clicks.
            playButton.SetState(allowPlay ? GameUIButton.StateType.Enabled : GameUIButton.StateType.Disabled, false);
            playButton.Button.interactable = allowPlay;

            // The name field starts hidden; ShowNameField reveals it later.
            inputHolder.SetActive(false);

            // Clearing the listeners first means a second Initialize call does not register
            // OnCharacterNameChanged twice.
            inputFieldContainer.OnValueChanged.RemoveAllListeners();
            inputFieldContainer.OnValueChanged.AddListener(OnCharacterNameChanged);
            inputFieldContainer.OnVirtualKeyboardSubmit = OnCharacterNameVirtualKeyboardSubmit;

            inputFieldContainer.Initialize(input);

            // Hover callbacks are copied by value at this point, so subscribers must assign these
            // Actions before Initialize runs or the resume panel will not see them.
            resumeRunUI.OnCharacterClassHovered = OnCharacterClassHovered;
            resumeRunUI.OnVillainHovered = OnVillainHovered;
            resumeRunUI.OnBookHovered = OnBookHovered;
            resumeRunUI.OnMutatorHovered = OnMutatorHovered;
            resumeRunUI.OnUnhovered = OnUnhovered;
            resumeRunUI.OnExitedResumeRunUI = OnExitedResumeRunUI;
            resumeRunUI.Set(resumeRunInfo, clientAssetDb, eventDb, assetLibrary);

            // Fills the version text's placeholders with the application version and the build
            // number passed in.
            LocalizationHelper.SetStringVariable(versionLocEvent, "gameVersion", Application.version);
            LocalizationHelper.SetStringVariable(versionLocEvent, "buildNumber", clientBuildNumber);

            filigree.gameObject.SetActive(false);

            // Shows the label for the current mode on the online/offline button.
            onlineModeLocEvent.StringReference = isOffline ? onlineModeOfflineLocString : onlineModeOnlineLocString;

            SetDefaultMenuGamepadInput();

            // Any earlier DLC loop is stopped before a new one starts, so repeated Initialize
            // calls never run two loops writing the same images.
            KillDlcCoroutine();
            dlcCoroutine = StartCoroutine(DlcLoopCoroutine());
            dlcHoverGraphic.gameObject.SetActive(false);
        }

        private void SetDefaultMenuGamepadInput()
        {
            // Chains the four footer buttons left-right. The overrides below link each footer
            // button to the play and online-mode buttons, link play to the name field and
            // settings, and link the name field to play.
            NavigationHelper.SetButtonNavigation(
                NavigationHelper.Axis.Horizontal,
                settingsButton,
                discordButton,
                creditsButton,
                quitButton
            );

            settingsButton.SetOverrideNavigation(playButton.GetSelectable(), onlineModeButton.GetSelectable());
            discordButton.SetOverrideNavigation(playButton.GetSelectable(), onlineModeButton.GetSelectable());
            creditsButton.SetOverrideNavigation(playButton.GetSelectable(), onlineModeButton.GetSelectable());
            quitButton.SetOverrideNavigation(playButton.GetSelectable(), onlineModeButton.GetSelectable());

            playButton.SetOverrideNavigation(inputFieldContainer.Button.GetSelectable(), settingsButton.GetSelectable());
            onlineModeButton.SetOverrideNavigation(settingsButton.GetSelectable());
            inputFieldContainer.Button.SetOverrideNavigation(null, playButton.GetSelectable());

            // The play button gets gamepad focus by default.
            NavigationHelper.SetNavigationSelectable(playButton.GetSelectable());
        }

        private void OnExitedResumeRunUI()
        {
            ToggleNavigation(true);
        }

        /// <summary>
        /// Passing true restores the default menu links and focuses play. Passing false clears
        /// every override so menu buttons stop taking part in navigation.
        /// </summary>
        private void ToggleNavigation(bool isEnabled)
        {
            if (isEnabled)
            {
                SetDefaultMenuGamepadInput();
                NavigationHelper.SetNavigationSelectable(playButton.GetSelectable());
            }
            else
            {
                settingsButton.ClearOverrideNavigation();
                discordButton.ClearOverrideNavigation();
                creditsButton.ClearOverrideNavigation();
                quitButton.ClearOverrideNavigation();
                playButton.ClearOverrideNavigation();
                onlineModeButton.ClearOverrideNavigation();
                inputFieldContainer.Button.ClearOverrideNavigation();
            }
        }

        private void KillAllCoroutines()
        {
            KillInputFieldCoroutine();
            KillDlcCoroutine();
        }

        private void KillDlcCoroutine()
        {
            if (dlcCoroutine != null)
            {
                StopCoroutine(dlcCoroutine);
            }
            dlcCoroutine = null;
        }

        private void KillInputFieldCoroutine()
        {
            if (inputFieldCoroutine != null)
            {
                StopCoroutine(inputFieldCoroutine);
            }
            inputFieldCoroutine = null;
        }

        public void ShowNameField()
        {
            KillInputFieldCoroutine();
            inputFieldCoroutine = StartCoroutine(ShowNameFieldCoroutine());
        }

        /// <summary>
        /// The holder is enabled at once, but the field is only activated after two frames have
        /// passed.
        /// </summary>
        private IEnumerator ShowNameFieldCoroutine()
        {
            inputHolder.SetActive(true);
            yield return null;
            yield return null;
            inputFieldContainer.ActivateInputField();
        }

        private IEnumerator DlcLoopCoroutine()
        {
            // With no sprites the index modulo below would divide by zero, so the loop logs an
            // error and ends.
            if (dlcSprites.Count <= 0)
            {
                Log.Error(LogGroups.UI, "Not enough DLC Sprites for DLC upsell on main menu");
                yield break;
            }

            // Both layers start on the first sprite, so nothing visible changes until the first
            // fade.
            dlcImageTop.sprite = dlcImageBottom.sprite = dlcSprites[0];
            int spriteIndex = 0;
            while (true)
            {
                yield return CoroutineHelper.WaitForSeconds(dlcHoldDuration);
                // Cycles through the sprites with wraparound. With 3 sprites the index goes 0, 1,
                // 2, 0.
                spriteIndex = (spriteIndex + 1) % dlcSprites.Count;
                Sprite nextSprite = dlcSprites[spriteIndex];
                // The next sprite goes on the bottom layer first, so it shows through as the top
                // layer fades.
                dlcImageBottom.sprite = nextSprite;

                // The callback sets the top image's alpha to 1 minus step, so the top layer fades
                // as step rises.
                yield return CoroutineHelper.WaitForSeconds(dlcFadeDuration, (step) =>
                {
                    Color c = dlcImageTop.color;
                    c.a = 1.0f - step;
                    dlcImageTop.color = c;
                });
                // Once the fade ends, the top layer takes the new sprite and is set back to opaque
                // white. It then matches the bottom, and the next cycle starts from the same
                // layered state.
                dlcImageTop.sprite = nextSprite;
                dlcImageTop.color = Color.white;
            }
        }

        private void OnCharacterNameChanged(string characterName)
        {
            // When pruning changes the text, the pruned text is written back into the field. If
            // that write raises OnValueChanged again, the second call gets an already-pruned name
            // and writes nothing.
            string prunedCharacterName = BackendPlayerService.PruneCharacterName(characterName);
            if (prunedCharacterName != characterName)
            {
                inputFieldContainer.Text = prunedCharacterName;
            }
        }

        private void OnCharacterNameVirtualKeyboardSubmit(string characterName)
        {
            // A virtual-keyboard submit prunes the name and then acts as a press of play.
            OnCharacterNameChanged(characterName);
            InnerOnPlayerButtonSelected();
        }

        private void InnerOnPlayerButtonSelected()
        {
            // The name is trimmed before checking it, so a name of only spaces counts as empty.
            string fieldName = inputFieldContainer.Text.Trim();
            bool isInputHolderActive = inputHolder.activeSelf;
            // While the name field is visible, a blank name blocks starting. If the field is
            // hidden, the name is sent as is and may be empty.
            if (isInputHolderActive && string.IsNullOrEmpty(fieldName))
            {
                return;
            }

            // When the resume panel should appear, the play callback is deferred until the player
            // picks a run option. The lambda captures the name and field visibility as they were
            // at this press.
            if (resumeRunUI.ShouldShow)
            {
                resumeRunUI.gameObject.SetActive(true);
                resumeRunUI.ToggleNavigation(true);
                // Assigning replaces any earlier handler, so repeated presses leave only one
                // pending callback.
                resumeRunUI.OnRunActivityTaken = (abandonExistingRun, wasSaveGameOffline) =>
                {
                    OnPlayButtonSelected?.Invoke(isInputHolderActive, fieldName, abandonExistingRun, wasSaveGameOffline);
                };
            }
            else
            {
                OnPlayButtonSelected?.Invoke(isInputHolderActive, fieldName, false, false);
            }
        }

        public void DeactivateInputField()
        {
            KillInputFieldCoroutine();
            inputFieldContainer.DeactivateInputField();
        }

        /// <summary>
        /// When the signal targets this button, the filigree is shown and moved to the button's x
        /// position, keeping its own y and z. Returns whether the signal matched.
        /// </summary>
        private bool TryHoverMenuButton(GameUIButton button, InputSignal inputSignal)
        {
            if (button.IsGameUIComponent(inputSignal.GameUI))
            {
                filigree.gameObject.SetActive(true);
                filigree.position = new Vector3(button.transform.position.x, filigree.position.y, filigree.position.z);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Hides the filigree only when the exit signal belongs to this button, so leaving some
        /// other element does not hide it.
        /// </summary>
        private bool TryUnhoverMenuButton(GameUIButton button, InputSignal inputSignal)
        {
            if (button.IsGameUIComponent(inputSignal.GameUI))
            {
                filigree.gameObject.SetActive(false);
                return true;
            }

            return false;
        }

        public void CloseResumeRunUI()
        {
            resumeRunUI.gameObject.SetActive(false);
        }

        public void SetHasAllDlcs(bool hasAllDlcs)
        {
            // The upsell is hidden once the player owns every DLC. ApplyScreenInput also skips DLC
            // handling while it is hidden.
            dlcContainer.SetActive(!hasAllDlcs);
        }

        public override bool ApplyScreenInput(InputSignal inputSignal, EcsComponents comps)
        {
            // An open resume-run panel gets first refusal on every input, so it can take input
            // before the menu behind it.
            if (resumeRunUI.gameObject.activeSelf && resumeRunUI.ApplyScreenInput(inputSignal))
            {
                return true;
            }

            // Hover and unhover are handled only for the four footer buttons that use the
            // filigree. An unmatched hover falls through to the checks below.
            if (inputSignal.InputName == GameInputName.PointerEnter || inputSignal.InputName == GameInputName.NavEnter)
            {
                if (TryHoverMenuButton(discordButton, inputSignal))
                {
                    return true;
                }

                if (TryHoverMenuButton(settingsButton, inputSignal))
                {
                    return true;
                }

                if (TryHoverMenuButton(creditsButton, inputSignal))
                {
                    return true;
                }

                if (TryHoverMenuButton(quitButton, inputSignal))
                {
                    return true;
                }
            }
            else if (inputSignal.InputName == GameInputName.PointerExit || inputSignal.InputName == GameInputName.NavExit)
            {
                if (TryUnhoverMenuButton(discordButton, inputSignal))
                {
                    return true;
                }

                if (TryUnhoverMenuButton(settingsButton, inputSignal))
                {
                    return true;
                }

                if (TryUnhoverMenuButton(creditsButton, inputSignal))
                {
                    return true;
                }

                if (TryUnhoverMenuButton(quitButton, inputSignal))
                {
                    return true;
                }
            }

            // The name field gets input only while its own object is active, and passes
            // InnerOnPlayerButtonSelected as its submit action.
            if (inputFieldContainer.gameObject.activeSelf && inputFieldContainer.ApplyScreenInput(inputSignal, InnerOnPlayerButtonSelected))
            {
                return true;
            }

            // Pressing play hides the filigree before it may start a game or open the resume
            // panel.
            if (playButton.TryTrigger(inputSignal))
            {
                filigree.gameObject.SetActive(false);
                InnerOnPlayerButtonSelected();
                return true;
            }

            // The escape-screen input opens settings even when no button was pressed.
            if (settingsButton.TryTrigger(inputSignal) || inputSignal.InputName == GameInputName.EscapeScreen)
            {
                filigree.gameObject.SetActive(false);
                OnSettingsButtonSelected?.Invoke();
                return true;
            }

            if (discordButton.TryTrigger(inputSignal))
            {
                filigree.gameObject.SetActive(false);
                UnityEngine.Application.OpenURL(discordUrl);
                return true;
            }

            if (creditsButton.TryTrigger(inputSignal))
            {
                filigree.gameObject.SetActive(false);
                OnCreditsButtonSelected?.Invoke();
                return true;
            }

            if (quitButton.TryTrigger(inputSignal))
            {
                filigree.gameObject.SetActive(false);
                OnQuitButtonSelected?.Invoke();
                return true;
            }

            // The online-mode button does not change the filigree; the owner decides what the
            // toggle does.
            if (onlineModeButton.TryTrigger(inputSignal))
            {
                OnOnlineModeButtonSelected?.Invoke();
                return true;
            }

            // While the name field is visible, the Chat input also submits the name and presses
            // play.
            if (inputHolder.activeSelf && inputSignal.InputName == GameInputName.Chat)
            {
                InnerOnPlayerButtonSelected();
                return true;
            }

            if (dlcContainer.activeSelf)
            {
                // A Y press works as a shortcut for the DLC button. Both paths shrink the button
                // to clickScale, which Update then eases back, hide the hover graphic and pass
                // dlcUrl to the owner.
                if (dlcUpsellButton.TryTrigger(inputSignal) || inputSignal.GetDidPressThisFrame(GameInputName.YGeneric))
                {
                    dlcButtonRt.localScale = new Vector3(clickScale, clickScale);
                    dlcHoverGraphic.gameObject.SetActive(false);
                    OnDlcButtonSelected?.Invoke(dlcUrl);
                    return true;
                }
                else if (dlcUpsellButton.IsGameUIComponent(inputSignal.GameUI) && inputSignal.InputName == GameInputName.PointerEnter)
                {
                    dlcHoverGraphic.gameObject.SetActive(true);
                    return true;
                }
                else if (dlcUpsellButton.IsGameUIComponent(inputSignal.GameUI) && inputSignal.InputName == GameInputName.PointerExit)
                {
                    dlcHoverGraphic.gameObject.SetActive(false);
                    return true;
                }
            }

            // Returning false tells the caller that no handler on this screen used the input.
            return false;
        }
    }
}
