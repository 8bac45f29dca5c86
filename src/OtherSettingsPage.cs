/*
 * Settings page for gameplay and accessibility toggles, online mode, display language and
 * deletion. Initialize caches the localization reader, which ApplyScreenInput later needs, and
 * links the controls for vertical gamepad navigation. Refresh copies the current preferences into
 * each control and points each checkbox's OnToggled at the matching public action, so the owner
 * must assign those actions before Refresh for toggles to reach it. ApplyScreenInput offers the
 * input to each control in turn and stops at the first one that consumes it.
 */
using UnityEngine;
using System;
using System.Linq;
using UnityEngine.UI;
using TMPro;
using UnityEngine.Localization.Components;
using UnityEngine.Localization;


namespace LansaLix
{
    public sealed class OtherSettingsPage : BaseSettingsPage
    {
		[SerializeField]
		private CheckboxUI screenShakeCheckbox;

		[SerializeField]
		private CheckboxUI combatDetailsModeCheckbox;

		[SerializeField]
		private LocalizeStringEvent combatDetailsSubLabelLocEvent;

		[SerializeField]
		private CheckboxUI keyboardProximityInteractionsCheckbox;

		[SerializeField]
		private CheckboxUI statsHudOverlayCheckbox;

		[SerializeField]
		private CheckboxUI endTurnManaWarningCheckbox;

		[SerializeField]
		private LocalizeStringEvent onlineModeLocEvent;

		[SerializeField]
		private LocalizedString onlineModeLocString;

		[SerializeField]
		private LocalizedString offlineModeLocString;

		[SerializeField]
		private GameUIButton onlineModeButton;

		[SerializeField]
		private ArtemisDropdown languageDropdown;

		[SerializeField]
		private ArtemisTextButton deleteButton;

		[SerializeField]
		private Transform deleteWhyDisabled;

		public Action<bool> OnScreenShakeChanged;

		public Action<bool> OnCombatDetailsModeChanged;

		public Action<bool> OnStatsHudOverlayChanged;

		public Action<bool> OnEndTurnManaWarningChanged;

		public Action<string> OnLanguageOptionChanged;

		public Action OnDeleteButtonPressed;

		public Action OnOnlineModeButtonPressed;

		public Action<bool> OnKeyboardProximityEnabledChanged;

		private LocalizationSystem.State.IReadonly localizationRo;


		public override Selectable FirstGamepadSelectable => screenShakeCheckbox.Button.GetSelectable();


        public override void Initialize(SettingsScreen.Components comps)
        {
			localizationRo = comps.localizationRo;

			// The argument order sets the up and down navigation order, with
			// FirstGamepadSelectable at the top.
			NavigationHelper.SetButtonNavigation(NavigationHelper.Axis.Vertical, 
			screenShakeCheckbox.Button, 
			combatDetailsModeCheckbox.Button, 
			keyboardProximityInteractionsCheckbox.Button,
			statsHudOverlayCheckbox.Button , 
			endTurnManaWarningCheckbox.Button,
			onlineModeButton,
			languageDropdown,
			deleteButton);
        }

        public override void Refresh(SettingsScreen.Components comps)
		{
			var state = comps.preferences;
			AccessibilitySettings accessibilitySettings = state.AccessibilitySettings;
			// Assigning copies the delegate as it is at this moment, so an action the owner sets
			// or changes later reaches the checkbox only on the next Refresh.
			screenShakeCheckbox.OnToggled = this.OnScreenShakeChanged;
			// The stored flag is inverted: isScreenShakeDisabled false gives a checked box.
			screenShakeCheckbox.Set(setIsChecked: !accessibilitySettings.isScreenShakeDisabled);
			
			// Fills the sub-label's "key" variable with the description of the key bound to
			// DisplayFullInfo, so the hint follows the current input bindings.
			var combatDetailsShowKeyReplacement = LocalizationSystemHelper.GetKeybindingDesc(GameInputName.DisplayFullInfo, comps.localizationRo, comps.input);
			LocalizationHelper.SetStringVariable(combatDetailsSubLabelLocEvent, "key", combatDetailsShowKeyReplacement);
			combatDetailsModeCheckbox.OnToggled = this.OnCombatDetailsModeChanged;
			combatDetailsModeCheckbox.Set(state.CombatDetailsAlwaysOn);

			keyboardProximityInteractionsCheckbox.OnToggled = this.OnKeyboardProximityEnabledChanged;
			keyboardProximityInteractionsCheckbox.Set(state.KeyboardProximityInteractionEnabled);

			statsHudOverlayCheckbox.OnToggled = this.OnStatsHudOverlayChanged;
			statsHudOverlayCheckbox.Set(state.StatsHudOverlayEnabled);

			endTurnManaWarningCheckbox.OnToggled = this.OnEndTurnManaWarningChanged;
			endTurnManaWarningCheckbox.Set(state.EndTurnManaWarningEnabled);

			onlineModeLocEvent.StringReference = comps.offline.IsOfflineMode() ? offlineModeLocString : onlineModeLocString;

			// Deletion is allowed only at the main menu. The visual state, the interactable flag
			// and the explanation object are set together so they stay consistent.
			bool isMainMenu = comps.gameFsmRo.GetGameState() == GameState.MainMenu;
			deleteButton.SetState(isMainMenu ? GameUIButton.StateType.Enabled : GameUIButton.StateType.Disabled);
			deleteButton.Button.interactable = isMainMenu;
			deleteWhyDisabled.gameObject.SetActive(!isMainMenu);

			var currentLocale = comps.localizationRo.GetCurrentLanguage();
			// Options are built in AvailableLanguages order, so the index found there for the
			// current locale matches the dropdown option.
			var languageOptions = comps.localizationRo.AvailableLanguages.Select(a => new TextInLanguage(a.LocaleName, a.Identifier.Code));
			languageDropdown.SetOptions(languageOptions);
			languageDropdown.SetCurrentOption(IEnumerableUtility.IndexOf(comps.localizationRo.AvailableLanguages, option => option == currentLocale));
			// Each Refresh leaves the dropdown collapsed.
			languageDropdown.Close();
		}

		public override bool ApplyScreenInput(InputSignal inputSignal)
		{
			if (screenShakeCheckbox.TryTrigger(inputSignal))
			{
				return true;
			}
			else if (combatDetailsModeCheckbox.TryTrigger(inputSignal))
			{
				return true;
			}
			else if (keyboardProximityInteractionsCheckbox.TryTrigger(inputSignal))
			{
				return true;
			}
			else if (statsHudOverlayCheckbox.TryTrigger(inputSignal))
			{
				return true;
			}
			else if (endTurnManaWarningCheckbox.TryTrigger(inputSignal))
			{
				return true;
			}
			else if (
				languageDropdown.TryClose(inputSignal) ||
				languageDropdown.ApplyScreenInput(
					inputSignal, 
					this.localizationRo.AvailableLanguages,
					(elem) => OnLanguageOptionChanged?.Invoke(elem.Identifier.Code))
					)
			{
				return true;
			}
			else if (deleteButton.TryTrigger(inputSignal))
			{
				OnDeleteButtonPressed?.Invoke();
				return true;
			}
			else if (onlineModeButton.TryTrigger(inputSignal))
			{
				OnOnlineModeButtonPressed?.Invoke();
				return true;
			}

			return false;
		}
	}
}
