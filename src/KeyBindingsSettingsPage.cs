/*
 * Shows one key binding row per remappable input, reusing the KeyBindRow children under this page
 * and cloning more when needed. Rows report reset and remap clicks back here. This class keeps at
 * most one row in remap state and forwards the matching entry through the public callbacks. The
 * reset-all button or the Y input raises OnResetAllDefaultsSelected.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace LansaLix {
public sealed class KeyBindingsSettingsPage : BaseSettingsPage {
	[SerializeField] private GameUIButton resetDefaultsButton;
	public Action OnResetAllDefaultsSelected;
	public Action<KeybindEntry> OnResetDefaultsEntrySelected;
	public Action<KeybindEntry> OnSetInputCaptureOn;

	private readonly List<KeyBindRow> keyBindRows = new List<KeyBindRow>();

	public override Selectable FirstGamepadSelectable {
		get {
			if (keyBindRows.Count > 0) {
				return keyBindRows[0].GetSelectable();
			}
			// With no rows there is no gamepad start target.
			return null;
		}
	}

	public override void Initialize(SettingsScreen.Components comps) {
		keyBindRows.Clear();
		keyBindRows.AddRange(GetComponentsInChildren<KeyBindRow>());
		// Rows beyond the number of inputs are hidden and dropped from the list, starting from the
		// last one.
		while (keyBindRows.Count > comps.input.RemappableInputs.Count) {
			keyBindRows[^1].gameObject.SetActive(false);
			keyBindRows.RemoveAt(keyBindRows.Count - 1);
		}
		for (var i = 0; i < comps.input.RemappableInputs.Count; i++) {
			if (i >= keyBindRows.Count) {
				// Missing rows are cloned from the first row under the same parent, so at least
				// one KeyBindRow child must exist.
				keyBindRows.Add(Object.Instantiate(keyBindRows[0], keyBindRows[0].transform.parent));
			}
			keyBindRows[i].gameObject.SetActive(true);
			keyBindRows[i].Initialize(comps.input.RemappableInputs[i], OnResetRowSelected, OnToggleRemapRowSelected);
		}
		using var _ = GenericPools.GetList<GameUIButton>(out var buttons);
		foreach (var row in keyBindRows) {
			buttons.Add(row.RemapButton);
			buttons.Add(row.ResetButton);
		}
		// Each row adds its remap and reset buttons as a pair, so half the count is the number of
		// rows: 5 rows give 10 buttons and pass 5.
		NavigationHelper.SetGridButtonNavigationRowFirst(buttons, buttons.Count / 2, false);
	}

	public override void Refresh(SettingsScreen.Components comps) {
		foreach (var row in keyBindRows) {
			row.Refresh(LocalizationSystemHelper.GetKeybindingDesc(row.KeybindEntry, comps.localizationRo, comps.input), comps.localizationRo);
		}
	}

	private void OnResetRowSelected(KeyBindRow selectedRow) {
		foreach (var row in keyBindRows) {
			row.ClearState();
		}
		OnResetDefaultsEntrySelected?.Invoke(selectedRow.KeybindEntry);
	}

	private void OnToggleRemapRowSelected(KeyBindRow selectedRow) {
		foreach (var row in keyBindRows) {
			// The selected row toggles and every other row clears, so only the selected row can
			// end up in remap state.
			if (row == selectedRow) {
				row.ToggleState();
			} else {
				row.ClearState();
			}
		}
		// Input capture starts only when the toggle left the row active; toggling an active row
		// off raises nothing.
		if (selectedRow.CurrentState == KeyBindRow.State.RemapActive) {
			OnSetInputCaptureOn?.Invoke(selectedRow.KeybindEntry);
		}
	}

	public override bool ApplyScreenInput(InputSignal inputSignal) {
		if (resetDefaultsButton.TryTrigger(inputSignal) || inputSignal.GetDidPressThisFrame(GameInputName.YGeneric)) {
			OnResetAllDefaultsSelected?.Invoke();
			return true;
		}
		// Rows are tried in order, and the first row that consumes the input ends the search.
		foreach (var row in keyBindRows) {
			if (row.ApplyScreenInput(inputSignal)) {
				return true;
			}
		}
		return false;
	}
}
}
