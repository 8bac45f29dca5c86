/*
 * Presents the desync or error dialog by switching serialized child objects between a waiting view
 * and two result views, and maps input to the screen's actions. Cancel, continue (also the close
 * button, the generic back input and escape) and quit each call the action the screen supplied,
 * and continue and quit then invoke CloseCallback. Clearing the visual for reuse resets it to the
 * waiting view.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace LansaLix
{
    public sealed class DesyncDialogScreenVisual : BaseDialogScreenVisual
    {
        [SerializeField] private GameObject waitingTitleTextObject = null;
        [SerializeField] private TextMeshProUGUI errorTextLabel = null;
        [SerializeField] private Spinner spinner = null;
        [SerializeField] private GameUIButton xButton = null;
        [SerializeField] private GameUIButton cancelButton = null;
        [SerializeField] private GameUIButton continueButton = null;
        [SerializeField] private GameUIButton quitButton = null;

        public Action OnCancelButtonPressed = null;
        public Action OnContinueButtonPressed = null;
        public Action OnQuitButtonPressed = null;

        /// <summary>
        /// Buttons are checked in order, and SetMode hides continue in every mode, so the gamepad
        /// starts on cancel while waiting and on quit in the result views.
        /// </summary>
        public override Selectable FirstGamepadSelectable
        {
            get
            {
                if (cancelButton.gameObject.activeSelf)
                {
                    return cancelButton.GetSelectable();
                }

                if (continueButton.gameObject.activeSelf)
                {
                    return continueButton.GetSelectable();
                }

                if (quitButton.gameObject.activeSelf)
                {
                    return quitButton.GetSelectable();
                }

                return null;
            }
        }

        //---
        //Visual attribute functions
        protected override void ClearInternal()
        {
            SetToWaitingMode();
        }

        public void SetErrorText(string errorMsg)
        {
            errorTextLabel.SetText(errorMsg);
        }

        public void SetToWaitingMode()
        {
            SetMode(waitingMode: true);
        }

        public void SetToContinueMode()
        {
            SetMode(false, showHasReported: true);
        }

        public void SetToCancelMode()
        {
            SetMode(false, showHasReported: false);
        }

        /// <summary>
        /// Waiting shows the title, spinner and cancel; continue mode shows quit, the error text
        /// and the close button; cancel mode shows only quit.
        /// </summary>
        private void SetMode(bool waitingMode, bool showHasReported = false)
        {
            waitingTitleTextObject.SetActive(waitingMode);
            spinner.gameObject.SetActive(waitingMode);

            cancelButton.gameObject.SetActive(waitingMode);
            continueButton.gameObject.SetActive(false);
            quitButton.gameObject.SetActive(!waitingMode);

            // On bools, & gives the same result as && here.
            errorTextLabel.gameObject.SetActive(!waitingMode & showHasReported);
            xButton.gameObject.SetActive(!waitingMode & showHasReported);

            // Navigation is re-linked on every mode change.
            NavigationHelper.SetButtonNavigation(NavigationHelper.Axis.Horizontal, cancelButton, continueButton, quitButton);
        }

        //---
        //Base functions
        public override bool ApplyScreenInputInternal(InputSignal inputSignal, EcsComponents comps)
        {
            // The order sets precedence: the first match handles the signal and returns true, and
            // false lets the input pass on.
            if (cancelButton.TryTrigger(inputSignal))
            {
                OnCancelButtonPressed?.Invoke();
                return true;
            }

            // BGeneric and EscapeScreen close the dialog even while the continue and close buttons
            // are hidden.
            if (continueButton.TryTrigger(inputSignal)
                || xButton.TryTrigger(inputSignal)
                || inputSignal.InputName == GameInputName.BGeneric
                || inputSignal.InputName == GameInputName.EscapeScreen)
            {
                OnContinueButtonPressed?.Invoke();
                // The screen's close callback, which is null after Clear.
                CloseCallback?.Invoke();
                return true;
            }

            if (quitButton.TryTrigger(inputSignal))
            {
                OnQuitButtonPressed?.Invoke();
                CloseCallback?.Invoke();
                return true;
            }

            return false;
        }
    }
}
