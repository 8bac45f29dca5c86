/*
 * Fills a choice button from a choice state. It shows the button, picks the available or
 * unavailable visual state, sets whether it can be pressed and shows the overlay when it cannot.
 * The choice name and result text are localized, and the result text receives the localization
 * state and a formatted totalChance. Clear hides the button again.
 */
using UnityEngine;
using TMPro;
using LansaLix.Ares.SharedSOs;
using UnityEngine.Localization.Components;


namespace LansaLix
{

	public class GameUISeaBreachChoiceButton : GameUIButton
	{
		[SerializeField]
		private LocalizeStringEvent descriptionLabelLocEvent;		
		[SerializeField]
		private UnityEngine.UI.Image unavailableOverlay;
		[SerializeField]
		private RectTransform feedbackPositionTransform;
		
		public SeaBreachEventChoiceState EventChoiceState
		{
			get; private set;
		}

		public Vector3 FeedbackPosition
		{
			get	{ return feedbackPositionTransform.position; }
		}

		public void Set(SeaBreachEventChoiceState eventChoiceState, LocalizationSystem.State.IReadonly localizationRo, int totalChance)
		{
			EventChoiceState = eventChoiceState;
			var eventChoice = eventChoiceState.EventChoice;
			gameObject.SetActive(true);
			SetState(eventChoiceState.IsAvailableInCurrentState ? SeaBreachEventChoiceUIGen.STATE_AVAILABLE : SeaBreachEventChoiceUIGen.STATE_UNAVAILABLE, true);
			Button.interactable = eventChoiceState.IsAvailableInCurrentState;
			// Reads the flag just set above, so the overlay appears exactly when the choice is
			// unavailable.
			unavailableOverlay.gameObject.SetActive(!Button.interactable);

			// The name key is applied only when the button has a label with a LocalizeStringEvent.
			if (TryGetLabel(out TextMeshProUGUI _, out var locEvent))
			{
				LocalizationHelper.SetLocalization(locEvent, eventChoice.ChoiceNameKey, typeof(SeaBreachEventData));
			}

			LocalizationHelper.SetLocalization(descriptionLabelLocEvent, eventChoice.ResultTextKey, typeof(SeaBreachEventData));
			LocalizationHelper.AddArgument(descriptionLabelLocEvent, localizationRo);
			// Format 0;-#;0 gives 35 → "35%", -5 → "-5%" and 0 → "0%".
			LocalizationHelper.SetStringVariable(descriptionLabelLocEvent, "totalChance",$"{totalChance:0;-#;0}%");
		}

		public void Clear()
		{
			gameObject.SetActive(false);
		}
	}
}
