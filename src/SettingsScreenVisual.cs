/*
 * Draws the settings screen: a row of tab buttons, each paired with one settings page, plus a
 * close button and a build version label. Initialize hands each page its share of the public
 * callbacks according to the page's type, then opens the first tab. After that, SelectButtonPage
 * shows one page at a time and RefreshCurrentPage reloads values into whichever page is active.
 * ApplyScreenInput sends shoulder buttons to tab stepping, then offers the signal to each tab
 * button and page in list order, and finally to the close path. The isRemappingInput flag stops
 * RefreshCurrentPage from doing anything until SelectButtonPage clears it.
 */
using System;
using System.Collections.Generic;
using LansaLix;
using LansaLix.Ares;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace LansaLix
{
	public sealed class SettingsScreenVisual : BaseScreenVisual
	{
		/// <summary>
		/// Pairs one tab button with the page it opens. The list order of these entries sets the
		/// first tab, the order of shoulder-button stepping and the order of input routing.
		/// </summary>
		[Serializable]
		public sealed class ButtonToPageEntry
		{
			[SerializeField]
			private GameUIButton button;

			[SerializeField]
			private BaseSettingsPage page;

			public GameUIButton Button => button;

			public BaseSettingsPage Page => page;
		}

		public const string ResourceName = "SettingsScreenVisual";

		[SerializeField]
		private UnityEngine.Localization.Components.LocalizeStringEvent versionLocStringEvent;

		[SerializeField]
		private GameUIButton xButton;

		[SerializeField]
		private List<ButtonToPageEntry> buttonToPageEntries = new List<ButtonToPageEntry>();

		public Action OnXButtonSelected;

		public Action<ButtonToPageEntry> OnButtonToPageEntrySelected;

		/// <summary>
		/// Initialize copies the Display_, Volume_, KeyBindings_ and Other_ callbacks into the
		/// matching page. They must be assigned before it runs, because assigning one of these
		/// fields later does not reach the page.
		/// </summary>
		public Action<LansaLix.FullscreenOptions> Display_OnWindowModeOptionChanged;

		public Action<ResolutionSetting> Display_OnWindowResolutionChanged;

		public Action<bool> Display_OnVSyncChanged;

		public Action<int> Display_OnFramerateChanged;

		public Action<MsaaType> Display_OnMsaaOptionChanged;

		public Action<float, float, float, float> Volume_OnVolumeChanged;

		public Action<VolumeSettingsPage.VolumeType> Volume_OnToggleMute;

		public Action<bool> Volume_OnMutedInBackgroundChanged;

		public Action KeyBindings_OnResetAllDefaultsSelected;

		public Action<KeybindEntry> KeyBindings_OnResetDefaultsEntrySelected;

		public Action<KeybindEntry> KeyBindings_OnSetInputCaptureOn;

		public Action<bool> Other_OnScreenShakeChanged;

		public Action<bool> Other_OnCombatDetailsModeChanged;

		public Action<bool> Other_OnKeyboardProximityInteractionChanged;

		public Action<bool> Other_OnStatsHudOverlayChanged;

		public Action<bool> Other_OnEndTurnManaWarningChanged;

		public Action Other_OnOnlineModeButtonPressed;

		public Action<string> Other_OnLanguageOptionChanged;

		public Action Other_OnDeleteButtonPressed;

		/// <summary>
		/// It is set through SetIsRemappingInput, which SelectButtonPage also calls with false.
		/// While it is true, RefreshCurrentPage returns at once.
		/// </summary>
		private bool isRemappingInput;

		public override string GetResourceName()
		{
			return "SettingsScreenVisual";
		}

		/// <summary>
		/// Returns the first selectable of the first entry whose page object is active, which after
		/// SelectButtonPage is the selected page. Returns null when no page is active.
		/// </summary>
		public override Selectable FirstGamepadSelectable
		{
			get
			{
				foreach (ButtonToPageEntry buttonToPageEntry in buttonToPageEntries)
				{
					if (buttonToPageEntry.Page.gameObject.activeSelf)
					{
						return buttonToPageEntry.Page.FirstGamepadSelectable;
					}
				}
				return null;
			}
		}

		/// <summary>
		/// Puts the app version and the given build number into the version label, then initializes
		/// every page and wires its callbacks by runtime type. A page that matches none of the four
		/// types is only initialized.
		/// </summary>
		public void Initialize(string clientBuildNumber, SettingsScreen.Components comps)
		{
			LocalizationHelper.SetStringVariable(versionLocStringEvent, "gameVersion", Application.version);
			LocalizationHelper.SetStringVariable(versionLocStringEvent, "buildNumber", clientBuildNumber);
			Log.Assert(LogGroups.UI, buttonToPageEntries.Count > 0);
			foreach (ButtonToPageEntry buttonToPageEntry in buttonToPageEntries)
			{
				// Each page is initialized before its callbacks are assigned below. Anything a
				// page's Initialize copies from its own callback fields therefore sees their
				// earlier values.
				buttonToPageEntry.Page.Initialize(comps);
				DisplaySettingsPage displaySettingsPage = buttonToPageEntry.Page as DisplaySettingsPage;
				if (displaySettingsPage != null)
				{
					displaySettingsPage.OnWindowModeOptionChanged = Display_OnWindowModeOptionChanged;
					displaySettingsPage.OnWindowResolutionChanged = Display_OnWindowResolutionChanged;
					displaySettingsPage.OnVSyncChanged = Display_OnVSyncChanged;
					displaySettingsPage.OnFramerateChanged = Display_OnFramerateChanged;
					displaySettingsPage.OnMsaaOptionChanged = Display_OnMsaaOptionChanged;
					continue;
				}
				VolumeSettingsPage volumeSettingsPage = buttonToPageEntry.Page as VolumeSettingsPage;
				if (volumeSettingsPage != null)
				{
					volumeSettingsPage.OnVolumeChanged = Volume_OnVolumeChanged;
					volumeSettingsPage.OnToggleMute = Volume_OnToggleMute;
					volumeSettingsPage.OnMutedInBackgroundChanged = Volume_OnMutedInBackgroundChanged;
					continue;
				}
				KeyBindingsSettingsPage keyBindingsSettingsPage = buttonToPageEntry.Page as KeyBindingsSettingsPage;
				if (keyBindingsSettingsPage != null)
				{
					keyBindingsSettingsPage.OnSetInputCaptureOn = KeyBindings_OnSetInputCaptureOn;
					keyBindingsSettingsPage.OnResetDefaultsEntrySelected = KeyBindings_OnResetDefaultsEntrySelected;
					keyBindingsSettingsPage.OnResetAllDefaultsSelected = KeyBindings_OnResetAllDefaultsSelected;
					continue;
				}
				OtherSettingsPage otherSettingsPage = buttonToPageEntry.Page as OtherSettingsPage;
				if (otherSettingsPage != null)
				{
					otherSettingsPage.OnScreenShakeChanged = Other_OnScreenShakeChanged;
					otherSettingsPage.OnCombatDetailsModeChanged = Other_OnCombatDetailsModeChanged;
					otherSettingsPage.OnKeyboardProximityEnabledChanged = Other_OnKeyboardProximityInteractionChanged;
					otherSettingsPage.OnStatsHudOverlayChanged = Other_OnStatsHudOverlayChanged;
					otherSettingsPage.OnEndTurnManaWarningChanged = Other_OnEndTurnManaWarningChanged;
					otherSettingsPage.OnOnlineModeButtonPressed = Other_OnOnlineModeButtonPressed;
					otherSettingsPage.OnLanguageOptionChanged = Other_OnLanguageOptionChanged;
					otherSettingsPage.OnDeleteButtonPressed = Other_OnDeleteButtonPressed;
				}
			}
			// Indexing entry 0 needs a non-empty list, which is the condition the assertion above
			// checks.
			SelectButtonPage(buttonToPageEntries[0], comps);
		}

		/// <summary>
		/// Applies the preference values to every active page, then moves gamepad focus to that
		/// page's first selectable.
		/// </summary>
		public void RefreshCurrentPage(SettingsScreen.Components comps)
		{
			if (isRemappingInput)
			{
				return;
			}
			foreach (ButtonToPageEntry buttonToPageEntry in buttonToPageEntries)
			{
				if (buttonToPageEntry.Page.gameObject.activeSelf)
				{
					buttonToPageEntry.Page.Refresh(comps);
				}
			}
			NavigationHelper.SetNavigationSelectable(FirstGamepadSelectable);
		}

		/// <summary>
		/// Shows and refreshes the chosen page and marks its tab button Activated. Every other page
		/// is hidden and its button set to Enabled. Entries are matched by reference. Clearing the
		/// remapping flag first lets refreshes resume for the new page.
		/// </summary>
		public void SelectButtonPage(ButtonToPageEntry selectedEntry, SettingsScreen.Components comps)
		{
			SetIsRemappingInput(setIsRemappingInput: false);
			foreach (ButtonToPageEntry buttonToPageEntry in buttonToPageEntries)
			{
				if (buttonToPageEntry == selectedEntry)
				{
					buttonToPageEntry.Page.gameObject.SetActive(true);
					buttonToPageEntry.Page.Refresh(comps);
					buttonToPageEntry.Button.SetState(GameUIButton.StateType.Activated);
				}
				else
				{
					buttonToPageEntry.Page.gameObject.SetActive(false);
					buttonToPageEntry.Button.SetState(GameUIButton.StateType.Enabled);
				}
			}
			NavigationHelper.SetNavigationSelectable(FirstGamepadSelectable);
		}

		public void SetIsRemappingInput(bool setIsRemappingInput)
		{
			isRemappingInput = setIsRemappingInput;
		}

		/// <summary>
		/// Steps one tab left or right from the active page without wrapping, skipping tabs whose
		/// button object is hidden. It only raises OnButtonToPageEntrySelected and does not switch
		/// pages itself. Example: four entries, page 1 active, entry 2 hidden by SetUsingGamepad.
		/// Stepping right tries index 2, skips it, and raises the event for entry 3. At either end
		/// the index leaves the range and nothing happens.
		/// </summary>
		private void NavigateTopBar(bool isIncreasingSelection)
		{
			int entryIndex = -1;
			for (int i = 0; i < buttonToPageEntries.Count; i++)
			{
				if (buttonToPageEntries[i].Page.gameObject.activeSelf)
				{
					// If no page is active entryIndex stays -1 and the loop below never runs.
					entryIndex = (isIncreasingSelection ? (i + 1) : (i - 1));
					break;
				}
			}
			while (entryIndex >= 0 && entryIndex < buttonToPageEntries.Count)
			{
				ButtonToPageEntry buttonToPageEntry = buttonToPageEntries[entryIndex];
				if (buttonToPageEntry.Button.gameObject.activeSelf)
				{
					OnButtonToPageEntrySelected?.Invoke(buttonToPageEntry);
					break;
				}
				entryIndex += (isIncreasingSelection ? 1 : (-1));
			}
		}

		/// <summary>
		/// Hides the tab button of any key-bindings page while a gamepad is in use and shows it
		/// otherwise. The page itself is left as it is, and NavigateTopBar skips the hidden tab.
		/// </summary>
		public void SetUsingGamepad(bool isUsingGamepad)
		{
			foreach (ButtonToPageEntry buttonToPageEntry in buttonToPageEntries)
			{
				if (buttonToPageEntry.Page is KeyBindingsSettingsPage)
				{
					buttonToPageEntry.Button.gameObject.SetActive(!isUsingGamepad);
				}
			}
		}

		/// <summary>
		/// Returns false only when the screen is hidden. Every other signal ends in true, including
		/// one that nothing below matched.
		/// </summary>
		public override bool ApplyScreenInput(InputSignal inputSignal, EcsComponents comps)
		{
			if (!IsVisible())
			{
				return false;
			}
			// Shoulder buttons step through tabs before any button or page sees the signal.
			if (inputSignal.InputName == GameInputName.LBGeneric)
			{
				NavigateTopBar(isIncreasingSelection: false);
				return true;
			}
			if (inputSignal.InputName == GameInputName.RBGeneric)
			{
				NavigateTopBar(isIncreasingSelection: true);
				return true;
			}
			// Each entry offers the signal to its tab button first and then to its page, so the
			// first match in list order wins. A matching tab button raises
			// OnButtonToPageEntrySelected.
			foreach (ButtonToPageEntry buttonToPageEntry in buttonToPageEntries)
			{
				if (buttonToPageEntry.Button.TryTrigger(inputSignal))
				{
					OnButtonToPageEntrySelected?.Invoke(buttonToPageEntry);
					return true;
				}
				if (buttonToPageEntry.Page.ApplyScreenInput(inputSignal))
				{
					return true;
				}
			}
			// The close button, EscapeScreen and BGeneric all raise OnXButtonSelected, but only
			// when no tab or page took the signal.
			if (xButton.TryTrigger(inputSignal) || inputSignal.InputName == GameInputName.EscapeScreen || inputSignal.InputName == GameInputName.BGeneric)
			{
				OnXButtonSelected?.Invoke();
				return true;
			}
			return true;
		}
	}
}
