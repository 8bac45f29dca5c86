/*
 * Presents the pause menu: a close button and five text buttons inside a main area, plus build and
 * region labels. Set fills the labels, picks the abandon button's text and enabled state from the
 * hub, solo, first-run and leader flags, enables code redeem only online in the hub, and links the
 * five buttons vertically. ApplyScreenInput maps each button to its delegate and ignores all input
 * while the main area is hidden.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Localization.Components;
using UnityEngine.UI;

namespace LansaLix
{
    public sealed class PauseScreenVisual : BaseScreenVisual
    {
        public const string ResourceName = "PauseScreenVisual";

        [SerializeField] private GameUIButton xButton;
        [SerializeField] private GameObject mainArea;
        [SerializeField] private ArtemisTextButton settingsButton;
        [SerializeField] private ArtemisTextButton abandonRunOrPartyButton;
        [SerializeField] private ArtemisTextButton redeemCodeButton;
        [SerializeField] private ArtemisTextButton mainMenuButton;
        [SerializeField] private ArtemisTextButton quitGameButton;

        [SerializeField] private LocalizeStringEvent buildLocEvent = null;
        [SerializeField] private LocalizeStringEvent regionLocEvent = null;
        [SerializeField] private LocalizedString abandonSoloLocString = null;
        [SerializeField] private LocalizedString abandonMultiplayerLocString = null;
        [SerializeField] private LocalizedString leavePartyLocString = null;
        /// <summary>
        /// Exposed through the read-only properties below, so PauseScreen can queue the open and
        /// close sounds.
        /// </summary>
        [SerializeField] private FMODUnity.EventReference onOpenScreenSfx;
        [SerializeField] private FMODUnity.EventReference onCloseScreenSfx;

        public Action OnXButtonSelected;
        public Action OnSettingsButtonSelected;
        public Action OnRedeemCodeButtonSelected;
        public Action OnAbandonRunOrPartyButtonSelected;

        public Action OnMainMenuButtonSelected;
        public Action OnQuitGameButtonSelected;

        public override string GetResourceName()
        { return ResourceName; }

        /// <summary>
        /// Gamepad focus starts on settings, the first entry in the vertical navigation order set
        /// by Set.
        /// </summary>
        public override Selectable FirstGamepadSelectable
        { get { return settingsButton.GetSelectable(); } }

        public FMODUnity.EventReference OnOpenScreenSfx => onOpenScreenSfx;

        public FMODUnity.EventReference OnCloseScreenSfx => onCloseScreenSfx;
        public GameUIButton Autoplay_GetAbandonRunOrPartyButton() => abandonRunOrPartyButton;

        public void Set(string clientBuildNumber, bool isHub, bool isFirstRun, bool isSoloParty, bool isLeader, string regionCode, int rtt, bool isOfflineMode)
        {
            // Reactivates the main area, which undoes HideMainBody.
            mainArea.SetActive(true);

            LocalizationHelper.SetStringVariable(buildLocEvent, "gameVersion", Application.version);
            LocalizationHelper.SetStringVariable(buildLocEvent, "buildNumber", clientBuildNumber);
            LocalizationHelper.SetRegionRttLocalization(regionLocEvent, isOfflineMode, regionCode, rtt);
            // The region label is still localized when offline, but it is hidden.
            regionLocEvent.gameObject.SetActive(!isOfflineMode);

            // In a group the button is always enabled. Solo, it is enabled only outside the hub
            // and not on the first run: solo in the hub is disabled, while solo on a later run is
            // enabled.
            bool abandonRunOrPartyButtonInteractable = !isSoloParty || (!isHub && !isFirstRun);
            // In the hub the text always reads as leaving the party. Outside the hub, solo players
            // get the solo abandon text, leaders the multiplayer abandon text, and other members
            // the leave text.
            LocalizedString abandonRunOrPartyLocString = isHub
                ? leavePartyLocString
                : (isSoloParty
                    ? abandonSoloLocString
                    : (isLeader
                        ? abandonMultiplayerLocString
                        : leavePartyLocString));

            abandonRunOrPartyButton.SetState(
                abandonRunOrPartyButtonInteractable ? GameUIButton.StateType.Enabled : GameUIButton.StateType.Disabled);

            // If the chosen string is unassigned or the label is not found, the label text is not
            // changed here.
            if (abandonRunOrPartyLocString != null && abandonRunOrPartyButton.TryGetLabel(out TextMeshProUGUI label, out LocalizeStringEvent localizeStringEvent))
            {
                localizeStringEvent.StringReference = abandonRunOrPartyLocString;
            }
            
            // Code redeem is enabled only when online and in the hub.
            redeemCodeButton.SetState((!isOfflineMode && isHub) ? GameUIButton.StateType.Enabled : GameUIButton.StateType.Disabled);

            NavigationHelper.SetButtonNavigation(
                NavigationHelper.Axis.Vertical,
                new GameUIButton[] { settingsButton, abandonRunOrPartyButton, redeemCodeButton, mainMenuButton, quitGameButton });
        }

        public void HideMainBody()
        {
            mainArea.SetActive(false);
        }

        //
        // IScreen API
        //
        public override bool ApplyScreenInput(InputSignal inputSignal, EcsComponents comps)
        {
            // While the main area is hidden after HideMainBody, the visual claims no input.
            if (!mainArea.activeSelf)
            { return false; }

            // Buttons are checked in a fixed order and the first trigger wins. The B button also
            // closes the menu whenever the X button is active.
            if (xButton.TryTrigger(inputSignal) || 
                (xButton.gameObject.activeSelf && inputSignal.InputName == GameInputName.BGeneric))
            {
                OnXButtonSelected?.Invoke();
                return true;
            }

            if (settingsButton.TryTrigger(inputSignal))
            {
                OnSettingsButtonSelected?.Invoke();
                return true;
            }

            if (abandonRunOrPartyButton.TryTrigger(inputSignal))
            {
                OnAbandonRunOrPartyButtonSelected?.Invoke();
                return true;
            }

            if (redeemCodeButton.TryTrigger(inputSignal))
            {
                OnRedeemCodeButtonSelected?.Invoke();
                return true;
            }

            if (mainMenuButton.TryTrigger(inputSignal))
            {
                OnMainMenuButtonSelected?.Invoke();
                return true;
            }

            if (quitGameButton.TryTrigger(inputSignal))
            {
                OnQuitGameButtonSelected?.Invoke();
                return true;
            }

            return false;
        }
    }
}
