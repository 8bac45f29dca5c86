/*
 * Feedback form with a text field, a replay checkbox, and submit and cancel buttons. It reports to
 * its owner only through OnSubmitCallback and OnCancelCallback. Initialize clears the form, picks
 * the online or offline container and wires gamepad navigation. Each time the form becomes
 * visible, the text field is focused two frames later.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
namespace LansaLix;
public sealed class FeedbackScreenVisual : BaseScreenVisual
{
	public const string ResourceName = "FeedbackScreenVisual";

	[SerializeField]
	private InputFieldContainer inputFieldContainer;

	[SerializeField]
	private CheckboxUI replayCheckbox;

	[SerializeField]
	private ArtemisTextButton submitButton;

	[SerializeField]
	private ArtemisTextButton cancelButton;

	[SerializeField]
	private GameObject onlineContainer;

	[SerializeField]
	private GameObject offlineContainer;

	public Action<string, bool> OnSubmitCallback;

	public Action OnCancelCallback;

	private Coroutine onActivateCoroutine;

	private bool lastScreenVisible;

	public override string GetResourceName()
	{
		return ResourceName;
	}

	public override UnityEngine.UI.Selectable FirstGamepadSelectable
	{
		get
		{
			// Offline there is no form, so no gamepad start control is returned.
			if (!onlineContainer.activeSelf)
			{
				return null;
			}
			return inputFieldContainer.Button.GetSelectable();
		}
	}

	public void Initialize(bool isOfflineMode, InputSystem.State input)
	{
		Clear();
		onlineContainer.SetActive(!isOfflineMode);
		offlineContainer.SetActive(isOfflineMode);
		// The text field leads to submit. Checkbox, submit and cancel are chained horizontally,
		// and each leads back to the text field.
		inputFieldContainer.Button.SetOverrideNavigation(null, submitButton.GetSelectable());
		NavigationHelper.SetButtonNavigation(NavigationHelper.Axis.Horizontal, replayCheckbox.Button, submitButton, cancelButton);
		replayCheckbox.Button.SetOverrideNavigation(inputFieldContainer.Button.GetSelectable());
		submitButton.SetOverrideNavigation(inputFieldContainer.Button.GetSelectable());
		cancelButton.SetOverrideNavigation(inputFieldContainer.Button.GetSelectable());
		inputFieldContainer.Initialize(input);
	}

	protected override void OnDestroyInternal()
	{
		KillCoroutine();
	}

	private void KillCoroutine()
	{
		if (onActivateCoroutine != null)
		{
			StopCoroutine(onActivateCoroutine);
		}
		onActivateCoroutine = null;
	}

	public override void SetVisible(bool nextScreenVisible)
	{
		base.SetVisible(nextScreenVisible);
		// Only a change of visibility counts, so repeated SetVisible(true) calls do not restart
		// the focus coroutine.
		if (lastScreenVisible != nextScreenVisible)
		{
			lastScreenVisible = nextScreenVisible;
			if (nextScreenVisible)
			{
				// Stopping the earlier coroutine keeps a single pending focus request.
				KillCoroutine();
				onActivateCoroutine = StartCoroutine(ActivateInputFieldCoroutine());
			}
		}
	}

	private IEnumerator ActivateInputFieldCoroutine()
	{
		// The focus is applied two frames after the form becomes visible, not during SetVisible
		// itself.
		yield return null;
		yield return null;
		inputFieldContainer.ActivateInputField();
	}

	public void Clear()
	{
		replayCheckbox.Set(setIsChecked: false);
		inputFieldContainer.Text = string.Empty;
	}

	public override bool ApplyScreenInput(InputSignal inputSignal, EcsComponents comps)
	{
		// Cancel returns here, so the same signal is not checked against the checkbox and
		// submit below.
		if (cancelButton.TryTrigger(inputSignal) || inputSignal.InputName == GameInputName.EscapeScreen || inputSignal.InputName == GameInputName.BGeneric)
		{
			OnCancelCallback?.Invoke();
			return true;
		}
		// A checkbox toggle consumes the signal, so submit is not also tested.
		if (replayCheckbox.TryTrigger(inputSignal))
		{
			return true;
		}
		if (submitButton.TryTrigger(inputSignal))
		{
			// Vertical tabs become newlines and the ends are trimmed. Example: " hi\vthere "
			// becomes "hi\nthere". Text that is empty after trimming submits nothing, but the
			// signal still counts as handled.
			string text = inputFieldContainer.Text.Replace('\v', '\n').Trim();
			if (text.Length > 0)
			{
				OnSubmitCallback?.Invoke(text, replayCheckbox.IsChecked);
			}
			return true;
		}
		// Reached only when no control on this form took the signal.
		return false;
	}
}
