/*
 * Shows the localized feedback-key hint, hides it when offline, and widens its box to fit the
 * text.
 */
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Localization.Components;
namespace LansaLix;
public sealed class FeedbackReminderScreenVisual : BaseScreenVisual
{
	public const string ResourceName = "FeedbackReminderScreenVisual";

	[SerializeField]
	private RectTransform textRectTransform;

	[SerializeField]
	private TextMeshProUGUI textLabel;

	[SerializeField]
	[Range(0f, 100f)]
	private float padding;

	[SerializeField]
	private LocalizeStringEvent textLocStringEvent;

	public override string GetResourceName()
	{
		return ResourceName;
	}

	/// <summary>
	/// Removing all listeners first leaves exactly one handler, even when Initialize runs again.
	/// </summary>
	public void Initialize()
	{
		((UnityEvent<string>)textLocStringEvent.OnUpdateString).RemoveAllListeners();
		((UnityEvent<string>)textLocStringEvent.OnUpdateString).AddListener((UnityAction<string>)OnUpdateLocString);
	}

	private void OnUpdateLocString(string _)
	{
		// Example: a preferred width of 200.4 with padding 10 gives 220.4, which rounds to 220.
		// The height is kept.
		float x = Mathf.RoundToInt(((TMP_Text)textLabel).preferredWidth + padding * 2f);
		textRectTransform.sizeDelta = new Vector2(x, textRectTransform.sizeDelta.y);
	}

	public void SetOnline(bool isOnline, LocalizationSystem.State.IReadonly localizationRo, InputSystem.State.IReadonly inputSystem)
	{
		// The keyName variable is updated even when offline. Only the active state hides the
		// label.
		string keybindingDesc = LocalizationSystemHelper.GetKeybindingDesc(GameInputName.Feedback, localizationRo, inputSystem);
		LocalizationHelper.SetStringVariable(textLocStringEvent, "keyName", keybindingDesc);
		((Component)textRectTransform).gameObject.SetActive(isOnline);
	}
}
