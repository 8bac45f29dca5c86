/*
 * Wraps a game UI text field and its trigger button so that screen input signals can open, fill
 * and close text entry. ApplyScreenInput is the entry point. It first asks TryTriggerInputField
 * whether the signal is a hotkey, or a Submit on one of the two components, and if so opens the
 * field through ActivateInputField. Otherwise, while the field is focused or selected, it swallows
 * the signal and maps keys or gamepad buttons to submit, reopen or close. ActivateInputField tries
 * the platform virtual keyboard first and falls back to a coroutine that switches to keyboard mode
 * before focusing the field. Start must have found the application binding, and Initialize
 * supplies the input state the coroutine reads.
 */
using System;
using System.Collections;
using LansaLix.ReplaySystem;

using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Localization.Components;
using UnityEngine.UI;

using TMPro;

namespace LansaLix
{
    public sealed class InputFieldContainer : MonoBehaviour
    {
        [SerializeField]
        private LocalizeStringEvent titleLocEvent;

        [SerializeField]
        private GameUIInputField inputField;

        [SerializeField]
        private GameUIButton triggerButton;

        private ApplicationBinding _appBinding;

		/// <summary>
		/// Invoked only from the virtual keyboard path when the user submits; text typed directly
		/// into the field reaches submitCallback in ApplyScreenInput instead.
		/// </summary>
		public Action<string> OnVirtualKeyboardSubmit;

        /// <summary>
        /// Stays null if Initialize is never called, and the activation coroutine then skips both
        /// the scheme change and the wait.
        /// </summary>
        private InputSystem.State inputSystemState;
        /// <summary>
        /// Holds at most one running activation, because KillCoroutine stops the previous one
        /// before each new start and on destroy.
        /// </summary>
        private Coroutine activationCoroutine;

        public bool IsConsumingInputs() =>  inputField.IsConsumingInputs();

        public GameUIButton Button => triggerButton;

		public TMP_InputField.OnChangeEvent OnValueChanged => inputField.InputField.onValueChanged;
		public string Text
		{
			get
			{
				// Null text is read as empty, and the value then passes by ref through the replay
				// helper, which can record it or replace it during playback.
				string findText = inputField.InputField.text ?? string.Empty;
				ReplayHelper.Replay.RecPlayInputFieldText(ref findText);
				return findText;
			}
            set
			{
				inputField.InputField.text = value ?? string.Empty;
			}
		}

		private void Start()
        {
            // ActivateInputField, DeactivateInputField and ApplyScreenInput use this binding
            // without null checks, so those calls need Start to have run first.
            _appBinding = gameObject.FindApplicationBinding(true);
            Log.Assert(LogGroups.UI, _appBinding != null, GameObjectUtil.GetPath(gameObject));
        }

        private void OnDestroy()
        {
            KillCoroutine();
        }

        private void KillCoroutine()
        {
            if (activationCoroutine != null)
            {
                 StopCoroutine(activationCoroutine);
                 activationCoroutine = null;
            }
        }

        public void Clear()
        {
            Text = string.Empty;
        }

        public void Initialize( InputSystem.State setInputSystemState )
        {
            this.inputSystemState = setInputSystemState;
        }

        public void ActivateInputField()
        {
            string titleText = titleLocEvent != null ? titleLocEvent.StringReference.GetLocalizedString() : string.Empty;
            // The current text and the callback are passed along with 32; if the platform shows no
            // keyboard, the in-game field is focused instead.
            bool didShowVirtualKeyboard = _appBinding.GetPlatform().TryShowVirtualKeyboard(titleText, inputField.InputField.text, 32, HandleVirtualKeyboardText);

            if (!didShowVirtualKeyboard)
            {
                KillCoroutine();
                // Stopping the old coroutine first keeps two activations from racing when the
                // field is triggered again before the previous wait has finished.
                activationCoroutine = StartCoroutine(ActivationCoroutine());
            }
        }

        IEnumerator ActivationCoroutine()
        {
            // On Steam Deck the scheme is left as it is, but the wait below still applies, so
            // activation there waits until the mode reports MouseKeyboard.
            if (inputSystemState != null && !inputSystemState.IsUsingSteamDeck)
            {
                inputSystemState.ManuallyChangeToKeyboardSchema();
            }

            // One frame passes so the scheme change can take effect before the mode is checked.
            yield return null;

            if( inputSystemState != null )
            {
                yield return CoroutineHelper.WaitUntil(() => inputSystemState.CurrentInputDeviceMode  == InputDeviceType.MouseKeyboard );
            }

            inputField.InputField.ActivateInputField();
            // Places the caret after the last character; for example, text "abc" puts it at 3.
            inputField.InputField.caretPosition = inputField.InputField.text.Length;
        }

        public void DeactivateInputField()
        {
            var inputSystemGameUIAccess = _appBinding.GetInputSystemGameUIAccess();

            // With navigation, selection simply moves back to the trigger button. Otherwise the
            // field is deactivated, and selection moves only if the field still held it.
            if( inputSystemGameUIAccess.currentInputModeUsesNavigation )
            {
                inputSystemGameUIAccess.SelectGameUIComponent(triggerButton);
            }
            else
            {
                inputField.InputField.DeactivateInputField();

                if (inputSystemGameUIAccess.IsGameUIComponentSelected(inputField))
                {
                    inputSystemGameUIAccess.SelectGameUIComponent(triggerButton);
                }
            }
        }

		private void HandleVirtualKeyboardText(bool submitted, string text)
		{
			Text = text;

			// Runs for both submit and cancel, so the field closes either way; the callback fires
			// only on submit, after the text is stored.
			DeactivateInputField();

			if (submitted)
			{
				OnVirtualKeyboardSubmit?.Invoke(text);
			}
		}

        bool TryTriggerInputField( InputSignal inputSignal )
        {
            var gameUIComponentInSignal = inputSignal.GameUI;

            var inputName                       = inputSignal.InputName;
            // A hotkey value of 0 counts as no hotkey, so an unnamed input never matches a button
            // that has no hotkey set.
            bool inputNameIsHotKeyForAnyButton  = (inputName != 0) && (inputName == triggerButton.GetHotkey() || inputName == inputField.GetHotkey());
            bool navAvailable                   = triggerButton.CanBeActivated() || inputField.CanBeActivated();
            bool inputFromOurGameUIComponents   = inputField.IsGameUIComponent(gameUIComponentInSignal) || triggerButton.IsGameUIComponent(gameUIComponentInSignal);

            //Special case to level out inputSystem behavior for using 'Submit' across controllers and keyboard
            bool navEnterWhileFromOurGameUIComponents = inputName == GameInputName.Submit && inputFromOurGameUIComponents;

            // Example: Submit from the trigger button, while either component can be activated,
            // yields true; the same Submit from an unrelated component yields false unless it is a
            // hotkey.
            bool triggerInputField = navAvailable && (inputNameIsHotKeyForAnyButton || navEnterWhileFromOurGameUIComponents);

            if( triggerInputField )
            {
                triggerButton.PlaySelectAudio();
                return true;
            }
            else if( (inputName is GameInputName.PointerEnter or GameInputName.NavEnter) && inputFromOurGameUIComponents && navAvailable && _appBinding != null )
            {
                // Plays hover audio only; this branch still returns false, so the signal goes on
                // to other handlers.
                triggerButton.PlayHoverAudio();
            }

            return false;
        }

        public bool ApplyScreenInput( InputSignal inputSignal, System.Action submitCallback = null )
        {
            if( TryTriggerInputField(inputSignal) )
            {
                ActivateInputField();
                return true;
            }
            else if( inputField.InputField.isFocused || _appBinding.GetInputSystemGameUIAccess().IsGameUIComponentSelected(inputField) )
            {
                //Block all other inputs
                if( inputSignal.InputName == GameInputName.Click )
                {
                    // A click while the field holds focus or selection closes it and is consumed.
                    DeactivateInputField();
                    return true;
                }
                else if( inputSignal.InputControl.GetDeviceType() == InputDeviceType.MouseKeyboard )
                {
                    if( inputSignal.InputControl is UnityEngine.InputSystem.Controls.KeyControl keyControl )
                    {
                        if( keyControl.keyCode == UnityEngine.InputSystem.Key.Enter )
                        {
                            submitCallback?.Invoke();
                        }
                        else if( keyControl.keyCode is UnityEngine.InputSystem.Key.Tab or UnityEngine.InputSystem.Key.Escape )
                        {
                            DeactivateInputField();
                        }
                    }

                    // Every other keyboard or mouse signal is consumed here, including ordinary
                    // typing keys, so none of them reach other screen handlers.
                    return true;
                }
                else if( inputSignal.InputControl.GetDeviceType() == InputDeviceType.Gamepad )
                {
                    if( inputSignal.InputName == GameInputName.AGeneric )
                    {
                        // AGeneric reopens the field, which may show the virtual keyboard again.
                        ActivateInputField();
                    }
                    else if( inputSignal.InputName == GameInputName.Cancel )
                    {
                        DeactivateInputField();
                    }

                    return true;
                }
            }

            // Reached when the field is neither focused nor selected, or when the signal comes
            // from a device other than keyboard, mouse or gamepad.
            return false;
        }
    }
}
