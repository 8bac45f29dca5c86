/*
 * Shows the code redeem screen: an input field cleaned as the player types, a redeem button and a
 * close button. Text is kept to upper-case letters, digits and hyphens, up to 17 characters.
 * Submitting passes the trimmed text to OnRedeemCodeSubmitted, or treats an empty field as
 * closing. Showing the screen clears the field and focuses it after a short coroutine delay.
 */
using System;
using System.Text.RegularExpressions;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace LansaLix
{
    /// <summary>
    /// The visual half of the code redeem screen
    /// </summary>
    public sealed class CodeRedeemScreenVisual : BaseScreenVisual
    {
        public const string ResourceName = "CodeRedeemScreenVisual";
        /// <summary>
        /// Matches any character outside A-Z, 0-9 and hyphen; input is upper-cased first, so
        /// lower-case letters survive as capitals.
        /// </summary>
        private static readonly Regex redeemCodeRegex = new Regex(@"[^A-Z0-9\-]");
        private const int MaxLength = 17;

        [SerializeField] private GameUIButton xButton;
        [SerializeField] private GameUIButton redeemButton;
        [SerializeField] private InputFieldContainer inputFieldContainer;

        public Action OnXButtonSelected;
        public Action<string> OnRedeemCodeSubmitted;

        private Coroutine inputFieldCoroutine;

        public override string GetResourceName()
        {
            return ResourceName;
        }

        public override Selectable FirstGamepadSelectable
        {
            get
            {
                return inputFieldContainer.Button.GetSelectable();
            }
        }

        protected override void OnDestroyInternal()
        {
            KillCoroutine();        
        }

        /// <summary>
        /// Listeners are removed first so that a repeated Initialize does not register the change
        /// handler twice.
        /// </summary>
        public void Initialize(InputSystem.State input)
        {
            inputFieldContainer.OnValueChanged.RemoveAllListeners();
            inputFieldContainer.OnValueChanged.AddListener(OnRedeemCodeChanged);
            inputFieldContainer.OnVirtualKeyboardSubmit = OnCodeVirtualKeyboardSubmit;
            inputFieldContainer.Initialize(input);

            NavigationHelper.SetButtonNavigation(NavigationHelper.Axis.Vertical, new GameUIButton[] { inputFieldContainer.Button, redeemButton });
        }

        public override void SetVisible(bool visible)
        {
            base.SetVisible(visible);
            if (visible)
            {
                // Any earlier coroutine is stopped first, so two delayed activations never
                // overlap.
                KillCoroutine();
                inputFieldCoroutine = StartCoroutine(ShowInputFieldCoroutine());
            }
            else
            {
                inputFieldContainer.DeactivateInputField();
            }
        }

        private void KillCoroutine()
        {
            if (inputFieldCoroutine != null)
            {
                StopCoroutine(inputFieldCoroutine);
                inputFieldCoroutine = null;
            }
        }

        private IEnumerator ShowInputFieldCoroutine()
        {
            inputFieldContainer.Text = string.Empty;
            yield return null; //Frame 1
            yield return null; //Frame 2 - this is to make sure we don't open the keyboard during the intermediate portion of the intro anim
            inputFieldContainer.ActivateInputField();
        }

        private void OnRedeemCodeChanged(string redeemCode)
        {
            // For example, "ab-c 12!" becomes "AB-C 12!" and then "AB-C12" once the space and the
            // "!" are removed.
            string validatedRedeemCode = redeemCodeRegex.Replace(redeemCode.ToUpper(), string.Empty);
            if (validatedRedeemCode.Length > MaxLength)
            {
                validatedRedeemCode = validatedRedeemCode.Substring(0, MaxLength);
            }
            // The text is written back only when cleaning changed it, so a rewrite that raises the
            // change event again finds valid text and stops.
            if (redeemCode != validatedRedeemCode)
            {
                inputFieldContainer.Text = validatedRedeemCode;
            }
        }

        private void InnerOnRedeemCodeSubmitted()
        {
            var redeemCode = inputFieldContainer.Text.Trim();
            // An empty field after trimming acts like the close button instead of submitting.
            if (String.IsNullOrEmpty(redeemCode))
            {
                OnXButtonSelected?.Invoke();
            }
            else
            {
                OnRedeemCodeSubmitted?.Invoke(redeemCode);
            }
        }

        private void OnCodeVirtualKeyboardSubmit(string redeemCode)
        {
            // Keyboard text is cleaned into the field first, then submitted from the field like
            // the redeem button.
            OnRedeemCodeChanged(redeemCode);
            InnerOnRedeemCodeSubmitted();
        }

        public override bool ApplyScreenInput(InputSignal inputSignal, EcsComponents comps)
        {
            // The Chat input also submits and is checked before the field gets the signal, so the
            // field cannot consume it.
            if (redeemButton.TryTrigger(inputSignal) || inputSignal.InputName == GameInputName.Chat)
            {
                InnerOnRedeemCodeSubmitted();
                return true;
            }

            if (inputFieldContainer.ApplyScreenInput(inputSignal))
            {
                return true;
            }

            if (xButton.TryTrigger(inputSignal) || inputSignal.InputName == GameInputName.EscapeScreen || inputSignal.InputName == GameInputName.BGeneric)
            {
                OnXButtonSelected?.Invoke();
                return true;
            }

            return false;
        }
    }
}
