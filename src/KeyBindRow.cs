/*
 * Shows one rebindable input as a row with a name label, the current mapping text, a remap button
 * and a reset button, and tracks whether the row is waiting for a new binding. Initialize stores
 * the entry and the owner's callbacks, and it must run before Refresh, which reads KeybindEntry
 * and resets the row to ClickToRemap. ToggleState and ClearState change CurrentState, and both
 * repaint through RefreshState. ApplyScreenInput lets the row consume input and hands button
 * presses back to the owner through the stored callbacks.
 */
using UnityEngine;
using System;
using TMPro;
using UnityEngine.Localization;
using UnityEngine.UI;


namespace LansaLix
{
	public sealed class KeyBindRow : MonoBehaviour
	{
		[SerializeField]
		private TextMeshProUGUI label;

		[SerializeField]
		private GameUIButton remapButton;

		[SerializeField]
		private GameUIButton resetButton;

		[SerializeField]
		private TextMeshProUGUI currentMappingLabel;

		[SerializeField]
		private LocalizedString clickToRemapLocString;

		[SerializeField]
		private LocalizedString remapActiveLocString;

		[SerializeField]
		private LocalizedString remappingRemapLocString;

		[SerializeField]
		private Color defaultColor = Color.white;

		[SerializeField]
		private Color remapColor = Color.white;

		[SerializeField]
		private ScrollRect scrollRect;

		/// <summary>
		/// Last mapping text written by Refresh, kept so RefreshState can put it back when the row
		/// leaves RemapActive; it stays empty until the first Refresh.
		/// </summary>
		private string lastKeybindStr = string.Empty;

		public enum State
		{
			ClickToRemap,
			RemapActive
		}

		public KeybindEntry KeybindEntry { get; private set; }

		public GameUIButton RemapButton { get => remapButton; }

		public GameUIButton ResetButton { get => resetButton; }

		public State CurrentState { get; private set; }

		public Action<KeyBindRow> OnResetButtonSelected;
		public Action<KeyBindRow> OnToggleRemapRowSelected;

		public UnityEngine.UI.Selectable GetSelectable()
		{
			return remapButton.GetSelectable();
		}

		public void Initialize(
			KeybindEntry setKeybindEntry,
			Action<KeyBindRow> setOnResetButtonSelected,
			Action<KeyBindRow> setOnToggleRemapRowSelected)
		{
			this.KeybindEntry = setKeybindEntry;
			this.OnResetButtonSelected = setOnResetButtonSelected;
			this.OnToggleRemapRowSelected = setOnToggleRemapRowSelected;
		}
		
		public void Refresh(string keybindStr, LocalizationSystem.State.IReadonly localizationRo)
		{
			gameObject.SetActive(true);
			label.SetText(localizationRo.ApplyParameters(KeybindEntry.NameReplacementText));
			CurrentState = State.ClickToRemap;

			// RefreshState runs before lastKeybindStr is updated, so for a moment it shows the
			// previous text; the SetText at the end then writes the new one.
			RefreshState();

			// Removes every "Press" substring and then trims, so "Press LMB" becomes "LMB" and is
			// mapped below to the localized left mouse button name.
			keybindStr = keybindStr.Replace("Press", string.Empty).Trim();

			// Only exact matches after trimming are localized; any other text is shown unchanged.
			keybindStr = keybindStr switch
			{
				"LS" => localizationRo.Localize("UI_Settings_LeftStick"),
				"LMB" => localizationRo.Localize("UI_Settings_LeftMouseButton"),
				"RMB" => localizationRo.Localize("UI_Settings_RightMouseButton"),
				_ => keybindStr,
			};

			lastKeybindStr = keybindStr;

			currentMappingLabel.SetText(keybindStr);
		}

		private void RefreshState()
		{
			bool isClicktoRemap = CurrentState == State.ClickToRemap;
			LocalizedString locStr = isClicktoRemap ? clickToRemapLocString : remapActiveLocString;

			if (remapButton.TryGetLabel(out _, out var localizedText))
			{
				localizedText.StringReference = locStr;
			}

			remapButton.SetState(isClicktoRemap ? GameUIButton.StateType.Enabled : GameUIButton.StateType.Activated);

			// While remapping, the mapping label shows the remapping prompt instead of the stored
			// binding, and both labels switch to remapColor.
			currentMappingLabel.SetText(isClicktoRemap ? lastKeybindStr : remappingRemapLocString.GetLocalizedString());
			label.color = currentMappingLabel.color = isClicktoRemap ? defaultColor : remapColor;
		}

		public void ClearState()
		{
			CurrentState = State.ClickToRemap;
			RefreshState();
		}

		public void ToggleState()
		{
			CurrentState = CurrentState switch
			{
				State.ClickToRemap => State.RemapActive,
				State.RemapActive => State.ClickToRemap,
				_ => State.ClickToRemap,
			};

			RefreshState();
		}

		public bool ApplyScreenInput(InputSignal inputSignal)
		{
			// Checked first so Escape during a remap cancels it instead of reaching either button.
			// A true return means the row consumed the input.
			if (CurrentState == State.RemapActive && inputSignal.InputName == GameInputName.EscapeScreen)
			{
				ClearState();
				return true;
			}
			if (resetButton.TryTrigger(inputSignal))
			{
				this.OnResetButtonSelected?.Invoke(this);
				return true;
			}
			else if (remapButton.TryTrigger(inputSignal))
			{
				this.OnToggleRemapRowSelected?.Invoke(this);
				return true;
			}
			else if (resetButton.IsGameUIComponent(inputSignal.GameUI))
			{
				if (inputSignal.InputName == GameInputName.NavEnter)
				{
					// Nav Enter on a focused button scrolls it into view; if the transform is not
					// a RectTransform, the input falls through to false.
					if (resetButton.transform is RectTransform rectTransform)
					{
						scrollRect.FrameElementInViewportForGamepad(rectTransform, yPositionOffset: 0f);
						return true;
					}
				}
			}
			else if (remapButton.IsGameUIComponent(inputSignal.GameUI))
			{
				if (inputSignal.InputName == GameInputName.NavEnter)
				{
					if (remapButton.transform is RectTransform rectTransform)
					{
						scrollRect.FrameElementInViewportForGamepad(rectTransform, yPositionOffset: 0f);
						return true;
					}
				}
			}
			return false;
		}
	}
}
