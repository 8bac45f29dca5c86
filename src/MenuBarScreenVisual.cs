/*
 * Drives a row of six menu buttons. Initialize caches each button's starting sprite and sprite
 * state once, and RefreshMenuSelection later swaps each button between its normal, active and
 * disabled look based on the list of opened screens. The unlock flags (SetLogbookUnlocked,
 * SetPrologueComplete) and the lock flag (SetLocked) only store state; they take effect at the
 * next refresh, where they decide which buttons look disabled and which are interactable.
 * Initialize has to run before any refresh, because refresh assigns the cached originals and the
 * disabled sprite states that Initialize builds. ApplyScreenInput ignores all input until
 * SetCanReadInputs(true), then maps each signal to at most one callback: button triggers first,
 * then pointer enter and exit for tooltips.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.UI;
using System.Linq;

namespace LansaLix
{
    public sealed class MenuBarScreenVisual : BaseScreenVisual
    {
        /// <summary>
        /// Returned by GetResourceName. NameChangeScreen follows the same pattern, handing its
        /// visual's ResourceName to GetVisualResourceName.
        /// </summary>
        public const string ResourceName = "MenuBarScreenVisual";

        [Header("Primary Buttons")]
        [SerializeField] private GameUIButton statDetailsButton;
        [SerializeField] private GameUIButton logbookButton;
        [SerializeField] private GameUIButton cosmeticsButton;
        [SerializeField] private GameUIButton levelPassStoreButton;
        [SerializeField] private GameUIButton emoteButton;
        [SerializeField] private GameUIButton escapeButton;

        [Header("Tooltip Sprites")]
        [SerializeField] private Sprite statDetailsTooltipSprite;
        [SerializeField] private Sprite logbookTooltipSprite;
        [SerializeField] private Sprite cosmeticsTooltipSprite;
        [SerializeField] private Sprite levelPassStoreTooltipSprite;
        [SerializeField] private Sprite emoteTooltipSprite;
        [SerializeField] private Sprite escapeTooltipSprite;

        /// <summary>
        /// A button's active sprite and sprite state are applied at refresh when its screen appears
        /// in the opened-screens list.
        /// </summary>
        [Header("Active Buttons")]
        [SerializeField] private Sprite statDetailsActiveSprite;
        [SerializeField] private SpriteState statDetailsActiveSpriteState;
        [SerializeField] private Sprite logbookActiveSprite;
        [SerializeField] private SpriteState logbookActiveSpriteState;
        [SerializeField] private Sprite cosmeticsActiveSprite;
        [SerializeField] private SpriteState cosmeticsActiveSpriteState;
        [SerializeField] private Sprite levelPassStoreActiveSprite;
        [SerializeField] private SpriteState levelPassStoreActiveSpriteState;
        [SerializeField] private Sprite emoteActiveSprite;
        [SerializeField] private SpriteState emoteActiveSpriteState;
        [SerializeField] private Sprite escapeActiveSprite;
        [SerializeField] private SpriteState escapeActiveSpriteState;

        /// <summary>
        /// Only the three lockable buttons have disabled sprites. For each one, Initialize builds a
        /// SpriteState that uses that same sprite for every transition, so hovering, pressing or
        /// selecting a locked button leaves its look unchanged.
        /// </summary>
        [SerializeField, Header("Disabled Buttons")] private Sprite logbookDisabledSprite;
        [SerializeField] private Sprite cosmeticsDisabledSprite;
        [SerializeField] private Sprite levelPassStoreDisabledSprite;

        /// <summary>
        /// Turned off whenever the logbook is set locked; otherwise only SetLogbookGleamActive
        /// changes it.
        /// </summary>
        [SerializeField, Header("Gleams")] private Image gleamLogbook;

        /// <summary>
        /// Supplies only the y and z of every tooltip position; the x comes from the hovered
        /// button.
        /// </summary>
        [SerializeField, Header("Tooltips")] private RectTransform tooltipPosition;
        [SerializeField] private LocalizedString statDetailsTitleLocString;
        [SerializeField] private LocalizedString statDetailsDescriptionLocString;
        [SerializeField] private LocalizedString logbookTitleLocString;
        [SerializeField] private LocalizedString logbookDescriptionLocString;
        [SerializeField] private LocalizedString cosmeticsTitleLocString;
        [SerializeField] private LocalizedString cosmeticsDescriptionLocString;
        [SerializeField] private LocalizedString levelPassStoreTitleLocString;
        [SerializeField] private LocalizedString levelPassStoreDescriptionLocString;
        [SerializeField] private LocalizedString emoteTitleLocString;
        [SerializeField] private LocalizedString emoteDescriptionLocString;
        [SerializeField] private LocalizedString escapeTitleLocString;
        [SerializeField] private LocalizedString escapeDescriptionLocString;

        /// <summary>
        /// Captured from the buttons in Initialize, so a button regains its scene-authored look
        /// when its screen is no longer open.
        /// </summary>
        private SpriteState statDetailsOriginalSpriteState;
        private SpriteState logbookOriginalSpriteState;
        private SpriteState cosmeticsOriginalSpriteState;
        private SpriteState levelPassStoreOriginalSpriteState;
        private SpriteState emoteOriginalSpriteState;
        private SpriteState escapeOriginalSpriteState;
        /// <summary>
        /// Built in Initialize from the disabled sprites above rather than set in the inspector.
        /// </summary>
        private SpriteState logbookDisabledSpriteState;
        private SpriteState cosmeticsDisabledSpriteState;
        private SpriteState levelPassStoreDisabledSpriteState;

        private Sprite statDetailsOriginalSprite;
        private Sprite logbookOriginalSprite;
        private Sprite cosmeticsOriginalSprite;
        private Sprite levelPassStoreOriginalSprite;
        private Sprite emoteOriginalSprite;
        private Sprite escapeOriginalSprite;

        /// <summary>
        /// Set by the owning screen. Each is invoked with ?., so an unset callback is skipped, but
        /// the input still counts as handled.
        /// </summary>
        public Action OnStatDetailsButtonSelected;
        public Action OnLogbookButtonSelected;
        public Action OnCosmeticsButtonSelected;
        public Action OnLevelPassStoreButtonSelected;
        public Action OnEmoteButtonSelected;
        public Action OnEscapeKeyPressed;
        /// <summary>
        /// Receives the localized title, the localized description, the tooltip sprite and the
        /// position from GetTooltipPosition.
        /// </summary>
        public Action<string, string, Sprite, Vector3> OnButtonHovered;
        public Action OnButtonUnhovered;

        private bool logbookUnlocked;
        private bool cosmeticsUnlocked;
        private bool levelPassStoreUnlocked;
        /// <summary>
        /// Starts false, so ApplyScreenInput returns false for every signal until
        /// SetCanReadInputs(true) is called.
        /// </summary>
        private bool canReadInputs = false;
        private bool initialized;
        private bool isLocked;

        public override string GetResourceName()
        {
            return ResourceName;
        }

        public GameUIButton CosmeticsButton => cosmeticsButton;

        /// <summary>
        /// The initialized guard matters because RefreshMenuSelection overwrites each button's
        /// sprite and sprite state. A second capture could record an active or disabled look as the
        /// original, and that look would then stick.
        /// </summary>
        public void Initialize()
        {
            if (initialized)
                return;

            // These captures must happen before any refresh writes to the buttons.
            statDetailsOriginalSpriteState = statDetailsButton.Button.spriteState;
            logbookOriginalSpriteState = logbookButton.Button.spriteState;
            cosmeticsOriginalSpriteState = cosmeticsButton.Button.spriteState;
            levelPassStoreOriginalSpriteState = levelPassStoreButton.Button.spriteState;
            emoteOriginalSpriteState = emoteButton.Button.spriteState;
            escapeOriginalSpriteState = escapeButton.Button.spriteState;

            statDetailsOriginalSprite = statDetailsButton.Button.image.sprite;
            logbookOriginalSprite = logbookButton.Button.image.sprite;
            cosmeticsOriginalSprite = cosmeticsButton.Button.image.sprite;
            levelPassStoreOriginalSprite = levelPassStoreButton.Button.image.sprite;
            emoteOriginalSprite = emoteButton.Button.image.sprite;
            escapeOriginalSprite = escapeButton.Button.image.sprite;

            logbookDisabledSpriteState = new SpriteState()
            {
                highlightedSprite = logbookDisabledSprite,
                pressedSprite = logbookDisabledSprite,
                selectedSprite = logbookDisabledSprite,
                disabledSprite = logbookDisabledSprite
            };
            cosmeticsDisabledSpriteState = new SpriteState()
            {
                highlightedSprite = cosmeticsDisabledSprite,
                pressedSprite = cosmeticsDisabledSprite,
                selectedSprite = cosmeticsDisabledSprite,
                disabledSprite = cosmeticsDisabledSprite
            };
            levelPassStoreDisabledSpriteState = new SpriteState()
            {
                highlightedSprite = levelPassStoreDisabledSprite,
                pressedSprite = levelPassStoreDisabledSprite,
                selectedSprite = levelPassStoreDisabledSprite,
                disabledSprite = levelPassStoreDisabledSprite
            };

            // Starts with the logbook, cosmetics and level pass store treated as locked and the
            // gleam hidden. The buttons' visuals are not touched until RefreshMenuSelection runs.
            SetLogbookUnlocked(false);
            SetPrologueComplete(false);
            initialized = true;
        }

        public void SetCanReadInputs(bool setCanReadInputs)
        {
            this.canReadInputs = setCanReadInputs;
        }

        /// <summary>
        /// Locking forces the gleam off; unlocking leaves the gleam as it was. The button's look
        /// and interactability change only at the next refresh.
        /// </summary>
        public void SetLogbookUnlocked(bool setLogbookUnlocked)
        {
            logbookUnlocked = setLogbookUnlocked;

            if (!logbookUnlocked)
            {
                gleamLogbook.enabled = false;
            }
        }

        public void SetLogbookGleamActive(bool showGleam)
        {
            gleamLogbook.enabled = showGleam;
        }

        /// <summary>
        /// A single flag unlocks both cosmetics and the level pass store together.
        /// </summary>
        public void SetPrologueComplete(bool setPrologueComplete)
        {
            cosmeticsUnlocked = levelPassStoreUnlocked = setPrologueComplete;
        }

        /// <summary>
        /// Only stored; it takes effect when RefreshMenuSelection next computes areButtonsEnabled.
        /// </summary>
        public override void SetLocked(bool setLocked)
        {
            isLocked = setLocked;
        }

        /// <summary>
        /// Recomputes the look and interactability of all six buttons from the current flags, so it
        /// must be called again after any flag change. Example: with no draft open, not locked, and
        /// the tutorial flag true, only stat details stays interactable. Four buttons fail the
        /// !tutorial check, and escape, which SetButton always enables, is switched off afterwards.
        /// </summary>
        public void RefreshMenuSelection(IReadOnlyList<ScreenName> openedScreens, bool isUpgradeDraftOpen, bool isOnlyStatButtonEnabledBecauseOfTutorial)
        {
            // An open upgrade draft or the lock flag disables every button except escape, because
            // SetButton exempts Pause.
            bool areButtonsEnabled = !isUpgradeDraftOpen && !isLocked;

            this.SetButton(openedScreens, areButtonsEnabled, ScreenName.StatDetails, statDetailsButton.Button, statDetailsOriginalSpriteState, statDetailsActiveSpriteState, statDetailsOriginalSprite, statDetailsActiveSprite);
            // While the logbook is locked, its disabled sprite and state are passed for both the
            // normal and the active case. It therefore looks disabled even if the Logbook screen
            // is in the opened list.
            this.SetButton(openedScreens, areButtonsEnabled && logbookUnlocked && !isOnlyStatButtonEnabledBecauseOfTutorial, ScreenName.Logbook, logbookButton.Button,
                logbookUnlocked ? logbookOriginalSpriteState : logbookDisabledSpriteState, logbookUnlocked ? logbookActiveSpriteState : logbookDisabledSpriteState,
                logbookUnlocked ? logbookOriginalSprite : logbookDisabledSprite, logbookUnlocked ? logbookActiveSprite : logbookDisabledSprite);
            this.SetButton(openedScreens, areButtonsEnabled && cosmeticsUnlocked && !isOnlyStatButtonEnabledBecauseOfTutorial, ScreenName.Cosmetics, cosmeticsButton.Button,
                cosmeticsUnlocked ? cosmeticsOriginalSpriteState : cosmeticsDisabledSpriteState, cosmeticsUnlocked ? cosmeticsActiveSpriteState : cosmeticsDisabledSpriteState,
                cosmeticsUnlocked ? cosmeticsOriginalSprite : cosmeticsDisabledSprite, cosmeticsUnlocked ? cosmeticsActiveSprite : cosmeticsDisabledSprite);
            this.SetButton(openedScreens, areButtonsEnabled && levelPassStoreUnlocked && !isOnlyStatButtonEnabledBecauseOfTutorial, ScreenName.LevelPassStore, levelPassStoreButton.Button,
                levelPassStoreUnlocked ? levelPassStoreOriginalSpriteState : levelPassStoreDisabledSpriteState, levelPassStoreUnlocked ? levelPassStoreActiveSpriteState : levelPassStoreDisabledSpriteState,
                levelPassStoreUnlocked ? levelPassStoreOriginalSprite : levelPassStoreDisabledSprite, levelPassStoreUnlocked ? levelPassStoreActiveSprite : levelPassStoreDisabledSprite);
            this.SetButton(openedScreens, areButtonsEnabled && !isOnlyStatButtonEnabledBecauseOfTutorial, ScreenName.EmotePlay, emoteButton.Button, emoteOriginalSpriteState, emoteActiveSpriteState, emoteOriginalSprite, emoteActiveSprite);
            // The enabled argument passed for escape has no effect, since SetButton makes Pause
            // interactable regardless. Escape therefore stays usable during a draft or lock.
            this.SetButton(openedScreens, areButtonsEnabled, ScreenName.Pause, escapeButton.Button, escapeOriginalSpriteState, escapeActiveSpriteState, escapeOriginalSprite, escapeActiveSprite);
            // The tutorial flag is applied after SetButton because SetButton would otherwise
            // always leave Pause interactable.
            escapeButton.Button.interactable = escapeButton.Button.interactable && !isOnlyStatButtonEnabledBecauseOfTutorial;
        }

        /// <summary>
        /// Picks the active or original look by whether selectedScreen is in openedScreens, using
        /// the LINQ Contains. It sets both the resting image and the transition sprite state so
        /// they agree. Pause is always made interactable here.
        /// </summary>
        private void SetButton(IReadOnlyList<ScreenName> openedScreens, bool areButtonsEnabled, ScreenName selectedScreen, Button button, SpriteState originalSpriteState, SpriteState activeSpriteState, Sprite originalSprite, Sprite activeSprite)
        {
            if (openedScreens.Contains(selectedScreen))
            {
                button.image.sprite = activeSprite;
                button.spriteState = activeSpriteState;
            }
            else
            {
                button.image.sprite = originalSprite;
                button.spriteState = originalSpriteState;
            }
            button.interactable = areButtonsEnabled || selectedScreen == ScreenName.Pause;
        }

        /// <summary>
        /// Combines the hovered button's x with the anchor's y and z, so all tooltips sit at one
        /// height. Example: a button at x=3 and an anchor at (0,5,0) give (3,5,0).
        /// </summary>
        private Vector3 GetTooltipPosition(GameUIButton button)
        {
            return new Vector3(button.transform.position.x, tooltipPosition.position.y, tooltipPosition.position.z);
        }

        /// <summary>
        /// Trigger checks run first, in a fixed order, so a signal that triggers a button never
        /// reaches the hover handling. Hover handling then looks only at the first button whose
        /// GameUI owns the signal.
        /// </summary>
        public override bool ApplyScreenInput(InputSignal inputSignal, EcsComponents comps)
        {
            if (!canReadInputs)
                return false;

            if (statDetailsButton.TryTrigger(inputSignal))
            {
                OnStatDetailsButtonSelected?.Invoke();
                return true;
            }
            if (logbookButton.TryTrigger(inputSignal))
            {
                OnLogbookButtonSelected?.Invoke();
                return true;
            }
            if (cosmeticsButton.TryTrigger(inputSignal))
            {
                OnCosmeticsButtonSelected?.Invoke();
                return true;
            }
            if (levelPassStoreButton.TryTrigger(inputSignal))
            {
                OnLevelPassStoreButtonSelected?.Invoke();
                return true;
            }
            // R3Generic opens emotes without going through the emote button; it is tested only
            // after the emote button's TryTrigger.
            if (emoteButton.TryTrigger(inputSignal) || inputSignal.InputName == GameInputName.R3Generic)
            {
                OnEmoteButtonSelected?.Invoke();
                return true;
            }
            // The escape input is tested first, so for that input the || short-circuits and
            // escapeButton.TryTrigger is not called.
            if (inputSignal.InputName == GameInputName.EscapeScreen || escapeButton.TryTrigger(inputSignal))
            {
                OnEscapeKeyPressed?.Invoke();
                return true;
            }
            // In this else-if chain only the first button that owns the GameUI is examined. Input
            // names other than enter and exit fall through to return false.
            if (statDetailsButton.IsGameUIComponent(inputSignal.GameUI))
            {
                if (inputSignal.InputName == GameInputName.PointerEnter)
                {
                    // The title and description are localized at hover time, so they follow the
                    // current locale.
                    OnButtonHovered?.Invoke(statDetailsTitleLocString.GetLocalizedString(), statDetailsDescriptionLocString.GetLocalizedString(), statDetailsTooltipSprite, GetTooltipPosition(statDetailsButton));
                    return true;
                }
                if (inputSignal.InputName == GameInputName.PointerExit)
                {
                    OnButtonUnhovered?.Invoke();
                    return true;
                }
            }
            else if (logbookButton.IsGameUIComponent(inputSignal.GameUI))
            {
                if (inputSignal.InputName == GameInputName.PointerEnter)
                {
                    OnButtonHovered?.Invoke(logbookTitleLocString.GetLocalizedString(), logbookDescriptionLocString.GetLocalizedString(), logbookTooltipSprite, GetTooltipPosition(logbookButton));
                    return true;
                }
                if (inputSignal.InputName == GameInputName.PointerExit)
                {
                    OnButtonUnhovered?.Invoke();
                    return true;
                }
            }
            else if (cosmeticsButton.IsGameUIComponent(inputSignal.GameUI))
            {
                if (inputSignal.InputName == GameInputName.PointerEnter)
                {
                    OnButtonHovered?.Invoke(cosmeticsTitleLocString.GetLocalizedString(), cosmeticsDescriptionLocString.GetLocalizedString(), cosmeticsTooltipSprite, GetTooltipPosition(cosmeticsButton));
                    return true;
                }
                if (inputSignal.InputName == GameInputName.PointerExit)
                {
                    OnButtonUnhovered?.Invoke();
                    return true;
                }
            }
            else if (levelPassStoreButton.IsGameUIComponent(inputSignal.GameUI))
            {
                if (inputSignal.InputName == GameInputName.PointerEnter)
                {
                    OnButtonHovered?.Invoke(levelPassStoreTitleLocString.GetLocalizedString(), levelPassStoreDescriptionLocString.GetLocalizedString(), levelPassStoreTooltipSprite, GetTooltipPosition(levelPassStoreButton));
                    return true;
                }
                if (inputSignal.InputName == GameInputName.PointerExit)
                {
                    OnButtonUnhovered?.Invoke();
                    return true;
                }
            }
            else if (emoteButton.IsGameUIComponent(inputSignal.GameUI))
            {
                if (inputSignal.InputName == GameInputName.PointerEnter)
                {
                    OnButtonHovered?.Invoke(emoteTitleLocString.GetLocalizedString(), emoteDescriptionLocString.GetLocalizedString(), emoteTooltipSprite, GetTooltipPosition(emoteButton));
                    return true;
                }
                if (inputSignal.InputName == GameInputName.PointerExit)
                {
                    OnButtonUnhovered?.Invoke();
                    return true;
                }
            }
            else if (escapeButton.IsGameUIComponent(inputSignal.GameUI))
            {
                if (inputSignal.InputName == GameInputName.PointerEnter)
                {
                    OnButtonHovered?.Invoke(escapeTitleLocString.GetLocalizedString(), escapeDescriptionLocString.GetLocalizedString(), escapeTooltipSprite, GetTooltipPosition(escapeButton));
                    return true;
                }
                if (inputSignal.InputName == GameInputName.PointerExit)
                {
                    OnButtonUnhovered?.Invoke();
                    return true;
                }
            }

            // Anything that neither triggers a button nor hovers one is reported as not handled.
            return false;
        }
    }
}
