/*
 * One authored choice for a sea breach event. It holds localization keys for the choice name, the
 * result text and the updated description, and a required InteractableData.
 */
using System;
using UnityEngine;

namespace LansaLix.Ares
{
    [Serializable]
    public sealed class SeaBreachEventChoice
    {
        public string ChoiceNameKey => choiceName;
        public string ResultTextKey => resultText;
        public string UpdatedEventDescriptionKey => updatedEventDescription;
        public InteractableData ChoiceInteractableReference => choiceInteractableReference;
        
        [SerializeField, Localize(false)] private string choiceName = string.Empty;
        [SerializeField, Localize(false)] private string resultText = string.Empty;
        [SerializeField, Localize(false)] private string updatedEventDescription = string.Empty;
        [SerializeField, AssertNotNull] private InteractableData choiceInteractableReference;
    }
}
