/*
 * Runs the audio settings page: four volume rows and a mute-in-background checkbox. Refresh loads
 * preference values into the rows. Update polls the sliders each frame and reports all four
 * volumes together when any one moved. ApplyScreenInput hands input to each slider and mute button
 * in row order and raises OnToggleMute for the row whose mute button fired.
 */
using System;
using System.Collections.Generic;
using LansaLix;
using UnityEngine;
using UnityEngine.UI;

namespace LansaLix
{
	public sealed class VolumeSettingsPage : BaseSettingsPage
	{
		/// <summary>
		/// Same order as the four volume arguments of OnVolumeChanged.
		/// </summary>
		public enum VolumeType
		{
			Master,
			Bgm,
			Sfx,
			Voice
		}

		[SerializeField]
		private VolumeRowUI masterVolumeUI;

		[SerializeField]
		private VolumeRowUI bgmVolumeUI;

		[SerializeField]
		private VolumeRowUI sfxVolumeUI;

		[SerializeField]
		private VolumeRowUI voiceVolumeUI;

		[SerializeField]
		private CheckboxUI muteInBackgroundCheckbox;

		public Action<float, float, float, float> OnVolumeChanged;

		public Action<VolumeType> OnToggleMute;

		public Action<bool> OnMutedInBackgroundChanged;

		private bool isInitialized;

		public override Selectable FirstGamepadSelectable => masterVolumeUI.Slider.GetSelectable();

		private void Update()
		{
			bool anyVolumeChanged = false;
			if (isInitialized)
			{
				// The non-short-circuit | makes every row poll each frame. With || a change in an
				// earlier row would leave the later rows unpolled until a following frame.
				anyVolumeChanged = (masterVolumeUI.UpdateVolumeSlider() | bgmVolumeUI.UpdateVolumeSlider() | sfxVolumeUI.UpdateVolumeSlider() | voiceVolumeUI.UpdateVolumeSlider());
				if (anyVolumeChanged)
				{
					OnVolumeChanged?.Invoke(masterVolumeUI.Volume, bgmVolumeUI.Volume, sfxVolumeUI.Volume, voiceVolumeUI.Volume);
				}
			}
		}

		/// <summary>
		/// Refresh runs before isInitialized is set, so Update starts polling only once the rows
		/// already match the preferences.
		/// </summary>
		public override void Initialize(SettingsScreen.Components comps)
		{
			Refresh(comps);
			isInitialized = true;
			using (GenericPools.GetList<GameUIButton>(out List<GameUIButton> buttons))
			{
				buttons.Add(masterVolumeUI.Slider);
				buttons.Add(masterVolumeUI.MuteButton);
				buttons.Add(bgmVolumeUI.Slider);
				buttons.Add(bgmVolumeUI.MuteButton);
				buttons.Add(sfxVolumeUI.Slider);
				buttons.Add(sfxVolumeUI.MuteButton);
				buttons.Add(voiceVolumeUI.Slider);
				buttons.Add(voiceVolumeUI.MuteButton);
				buttons.Add(muteInBackgroundCheckbox.Button);
				// The null pads the nine buttons to ten, which makes the second argument 5. The
				// voice mute button then gets an override made of null and the checkbox's
				// selectable.
				buttons.Add(null);
				NavigationHelper.SetGridButtonNavigationRowFirst(buttons, Mathf.CeilToInt((float)buttons.Count / 2f));
				voiceVolumeUI.MuteButton.SetOverrideNavigation(null, muteInBackgroundCheckbox.Button.GetSelectable());
			}
		}

		public override void Refresh(SettingsScreen.Components comps)
		{
			masterVolumeUI.Refresh(comps.preferences.GlobalVolumeRaw, comps.preferences.GlobalVolumeEnabled);
			bgmVolumeUI.Refresh(comps.preferences.BgmVolumeRaw, comps.preferences.BgmVolumeEnabled);
			sfxVolumeUI.Refresh(comps.preferences.SfxVolumeRaw, comps.preferences.SfxVolumeEnabled);
			voiceVolumeUI.Refresh(comps.preferences.VoiceVolumeRaw, comps.preferences.VoiceVolumeEnabled);
			// The checkbox callback is copied from OnMutedInBackgroundChanged on each refresh. A
			// value assigned after Initialize therefore takes effect at the next Refresh, such as
			// when the page is selected.
			muteInBackgroundCheckbox.OnToggled = OnMutedInBackgroundChanged;
			muteInBackgroundCheckbox.Set(comps.preferences.MutedInBackground);
		}

		/// <summary>
		/// Returns false when no control on the page used the signal, which lets the settings
		/// screen offer it to the next entry.
		/// </summary>
		public override bool ApplyScreenInput(InputSignal inputSignal)
		{
			if (masterVolumeUI.Slider.ApplyScreenInput(inputSignal))
			{
				return true;
			}
			if (masterVolumeUI.TryTriggerMuteButton(inputSignal))
			{
				OnToggleMute?.Invoke(VolumeType.Master);
				return true;
			}
			if (bgmVolumeUI.Slider.ApplyScreenInput(inputSignal))
			{
				return true;
			}
			if (bgmVolumeUI.TryTriggerMuteButton(inputSignal))
			{
				OnToggleMute?.Invoke(VolumeType.Bgm);
				return true;
			}
			if (sfxVolumeUI.Slider.ApplyScreenInput(inputSignal))
			{
				return true;
			}
			if (sfxVolumeUI.TryTriggerMuteButton(inputSignal))
			{
				OnToggleMute?.Invoke(VolumeType.Sfx);
				return true;
			}
			if (voiceVolumeUI.Slider.ApplyScreenInput(inputSignal))
			{
				return true;
			}
			if (voiceVolumeUI.TryTriggerMuteButton(inputSignal))
			{
				OnToggleMute?.Invoke(VolumeType.Voice);
				return true;
			}
			if (muteInBackgroundCheckbox.TryTrigger(inputSignal))
			{
				return true;
			}
			return false;
		}
	}
}
