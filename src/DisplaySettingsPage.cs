/*
 * Drives the display settings page. Five controls cover window mode, resolution, vsync, framerate
 * and MSAA, and they are filled from preferences and graphics settings. User choices leave through
 * the public Action callbacks; nothing is written back to the settings here. Initialize caches the
 * enum option lists and wires vertical gamepad navigation, and Refresh rebuilds each dropdown's
 * options and selection from current state. ApplyScreenInput offers the input to each control in
 * order and stops at the first one that consumes it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace LansaLix {
public sealed class DisplaySettingsPage : BaseSettingsPage {
	[SerializeField] private ArtemisDropdown windowModeDropdown;
	[SerializeField] private ArtemisDropdown windowResolutionDropdown;
	[SerializeField] private CheckboxUI vsyncCheckbox;
	[SerializeField] private ArtemisDropdown framerateDropdown;
	[SerializeField] private ArtemisDropdown msaaDropdown;

	public Action<FullscreenOptions> OnWindowModeOptionChanged;
	public Action<ResolutionSetting> OnWindowResolutionChanged;
	public Action<bool> OnVSyncChanged;
	public Action<int> OnFramerateChanged;
	public Action<MsaaType> OnMsaaOptionChanged;

	/// <summary>
	/// Empty until Initialize, so building options from it before then yields no entries instead of
	/// a null reference.
	/// </summary>
	private IReadOnlyList<EnumValuesCache<FullscreenOptions>.Elem<FullscreenOptions>> fullscreenOptionsList = Array.Empty<EnumValuesCache<FullscreenOptions>.Elem<FullscreenOptions>>();
	/// <summary>
	/// Null until the first ResetResolutionList; after that the same list is reused and refilled
	/// only when the supported resolutions change.
	/// </summary>
	private List<ResolutionSetting> currentResolutionsList;
	private IReadOnlyList<EnumValuesCache<MsaaType>.Elem<MsaaType>> msaaOptionsList = Array.Empty<EnumValuesCache<MsaaType>.Elem<MsaaType>>();
	/// <summary>
	/// Assigned in Refresh from the graphics settings and null before the first Refresh.
	/// </summary>
	private IReadOnlyList<int> frameratesList;

	public override Selectable FirstGamepadSelectable => windowModeDropdown.GetSelectable();

	public override void Initialize(SettingsScreen.Components comps) {
		fullscreenOptionsList = new EnumValuesCache<FullscreenOptions>().GetListRo();
		msaaOptionsList = MsaaTypeExtensions.ValuesCache.GetListRo();
		ResetResolutionList(comps);
		NavigationHelper.SetButtonNavigation(NavigationHelper.Axis.Vertical, new GameUIButton[] {
			windowModeDropdown,
			windowResolutionDropdown,
			vsyncCheckbox.Button,
			framerateDropdown,
			msaaDropdown
		});
	}

	public override void Refresh(SettingsScreen.Components comps) {
		var windowSettings = comps.preferences.WindowSettings;
		var graphicsQuality = comps.preferences.GraphicsQuality;
		var graphicsSettings = comps.graphicsRo;

		//window mode:
		windowModeDropdown.SetOptions(fullscreenOptionsList.Select(e => comps.localizationRo.Localize(e.value.GetLocKey())));
		// The selected index is valid for the dropdown because its options were built from the
		// same list in the same order.
		windowModeDropdown.SetCurrentOption(IEnumerableUtility.IndexOf(fullscreenOptionsList, e => e.value == windowSettings.FullscreenOption));
		windowModeDropdown.Close();

		//resolution:
		ResetResolutionList(comps);

		//vsync:
		vsyncCheckbox.OnToggled = OnVSyncChanged;
		vsyncCheckbox.Set(windowSettings.IsVSyncOn);

		//framerate:
		frameratesList = graphicsSettings.TargetFramerates;
		framerateDropdown.SetOptions(frameratesList.Select(e => e.ToString()));
		// Options are the plain integer strings, so 60 shows as "60", and the selection is the
		// position of the stored framerate in that same list.
		framerateDropdown.SetCurrentOption(IEnumerableUtility.IndexOf(frameratesList, e => e == windowSettings.framerateForVsyncCount0));
		framerateDropdown.Close();

		//msaa:
		msaaDropdown.SetOptions(msaaOptionsList.Select(e => comps.localizationRo.Localize(e.value.GetLocKey())));
		msaaDropdown.SetCurrentOption(IEnumerableUtility.IndexOf(msaaOptionsList, e => e.value == graphicsQuality.Msaa));
		msaaDropdown.Close();
	}

	private void ResetResolutionList(SettingsScreen.Components comps) {
		var graphicsSettings = comps.graphicsRo;
		// Options are rebuilt only when the supported list differs element by element, so an
		// unchanged list does not repopulate the dropdown; the selection below is still set every
		// time.
		if (currentResolutionsList == null || !AreResolutionListsIdentical(currentResolutionsList, graphicsSettings.SupportedResolutions)) {
			// Capacity 8 is only a starting size, and the list grows as needed.
			currentResolutionsList ??= new List<ResolutionSetting>(8);
			currentResolutionsList.Clear();
			currentResolutionsList.AddRange(graphicsSettings.SupportedResolutions);
			windowResolutionDropdown.SetOptions(currentResolutionsList.Select(r => r.ToString()));
		}
		// Selection is by display text, so it matches only if the current resolution's ToString
		// equals the text used for one of the options.
		windowResolutionDropdown.SetCurrentOption(graphicsSettings.CurrentWindowSettings.resolution.ToString());
		windowResolutionDropdown.Close();
	}

	/// <summary>
	/// Order counts because dropdown indices map to list positions: [1920x1080, 1280x720] and
	/// [1280x720, 1920x1080] compare as different.
	/// </summary>
	private static bool AreResolutionListsIdentical(IReadOnlyList<ResolutionSetting> a, IReadOnlyList<ResolutionSetting> b) {
		if (a.Count != b.Count) {
			return false;
		}
		for (var i = 0; i < a.Count; ++i) {
			if (a[i] != b[i]) {
				return false;
			}
		}
		return true;
	}

	public override bool ApplyScreenInput(InputSignal inputSignal) {
		// TryClose runs before the dropdown's own input handling, so an open dropdown consumes a
		// close signal first; enum elements are unwrapped to their value before the callback.
		if (windowModeDropdown.TryClose(inputSignal) ||
			windowModeDropdown.ApplyScreenInput(inputSignal, fullscreenOptionsList, elem => OnWindowModeOptionChanged?.Invoke(elem.value)))
		{
			return true;
		}
		if (windowResolutionDropdown.TryClose(inputSignal) ||
			windowResolutionDropdown.ApplyScreenInput(inputSignal, currentResolutionsList, OnWindowResolutionChanged)) {
			return true;
		}
		if (vsyncCheckbox.TryTrigger(inputSignal)) {
			return true;
		}
		if (framerateDropdown.TryClose(inputSignal) ||
			framerateDropdown.ApplyScreenInput(inputSignal, frameratesList, OnFramerateChanged)) {
			return true;
		}
		if (msaaDropdown.TryClose(inputSignal) ||
			msaaDropdown.ApplyScreenInput(inputSignal, msaaOptionsList, elem => OnMsaaOptionChanged?.Invoke(elem.value))) {
			return true;
		}
		// False means no control on this page used the input.
		return false;
	}
}
}
