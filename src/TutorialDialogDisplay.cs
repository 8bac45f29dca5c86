/*
 * Fills a tutorial dialog's title and body from a TutorialState's localization keys and shows its
 * OK button only for modal steps; input is forwarded to that button alone.
 */
using LansaLix.Ares.SharedSOs;
using UnityEngine;
using UnityEngine.Localization.Components;

namespace LansaLix
{
    public class TutorialDialogDisplay : MonoBehaviour
    {
        [SerializeField]
        private LocalizeStringEvent titleLabelLocEvent = default;

        [SerializeField]
        private LocalizeStringEvent bodyLabelLocEvent = default;

        [SerializeField]
        private GameUIButton okButton = default;

        public GameUIButton Button { get { return this.okButton; } }
        /// <summary>
        /// The body uses the gamepad description key only when a gamepad is in use and that key is
        /// neither null, empty nor the literal compared here; otherwise it uses the regular
        /// description key. Localization and input state are added as arguments after the key is
        /// chosen.
        /// </summary>
        public void Set(TutorialState tutorialState, LocalizationSystem.State.IReadonly localizationRo, InputSystem.State.IReadonly inputRo, bool isUsingGamepad)
        {
            LocalizationHelper.SetLocalization(this.titleLabelLocEvent, tutorialState.TitleKey, typeof(TutorialStateMachineData));
            if (isUsingGamepad && tutorialState.GamepadDescriptionKey != "EmptyString-00000000-00000000000000000000000000000000" && !string.IsNullOrEmpty(tutorialState.GamepadDescriptionKey))
            {
                LocalizationHelper.SetLocalization(this.bodyLabelLocEvent, tutorialState.GamepadDescriptionKey, typeof(TutorialStateMachineData));
            }
            else
            {
                LocalizationHelper.SetLocalization(this.bodyLabelLocEvent, tutorialState.DescriptionKey, typeof(TutorialStateMachineData));
            }

            LocalizationHelper.AddArgument(this.bodyLabelLocEvent, localizationRo, false);
            LocalizationHelper.AddArgument(this.bodyLabelLocEvent, inputRo, true);

            this.okButton.gameObject.SetActive(tutorialState.UseModalDialog);
        }

        /// <summary>
        /// True only when the OK button consumed the signal.
        /// </summary>
        public bool ApplyScreenInput(InputSignal inputSignal)
        {
            return this.okButton.TryTrigger(inputSignal);
        }
    }
}
