/*
 * Describes one choice in a sea breach event with three localization keys, for its name, result
 * text and updated event description, plus the interactable that presents it.
 */
using UnityEngine;
using System;

namespace LansaLix.Ares.SharedSOs
{
    [Serializable]
    public sealed class SeaBreachEventChoice
    {
        public string ChoiceNameKey => choiceName;

        public string ResultTextKey => resultText;

        public string UpdatedEventDescriptionKey => updatedEventDescription;

        public InteractableData ChoiceInteractableReference => choiceInteractableReference;

        /// <summary>
        /// The Localize(false) strings are exposed through the properties ending in Key above, so
        /// callers read keys from them and not display text.
        /// </summary>
        [SerializeField]
        [Localize(false)]
        private string choiceName = string.Empty;

        [SerializeField]
        [Localize(false)]
        private string resultText = string.Empty;

        [Localize(false)]
        [SerializeField]
        private string updatedEventDescription = string.Empty;

        [SerializeField]
        [AssertNotNull]
        private InteractableData choiceInteractableReference = null;
    }
}
