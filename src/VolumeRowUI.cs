/*
 * Holds one volume row: a slider, a label showing the volume as a whole percentage, and a mute
 * button whose sprites follow the enabled flag. UpdateVolumeSlider is polled to detect slider
 * movement by comparing the slider against the last recorded Volume.
 */
using UnityEngine;
using UnityEngine.UI;

namespace LansaLix
{
	public sealed class VolumeRowUI : MonoBehaviour
	{
		[SerializeField]
		private GameUISlider gameSlider;

		[SerializeField]
		private UnityEngine.Localization.Components.LocalizeStringEvent locStringEvent;

		[SerializeField]
		private GameUIButton muteButton;

		[SerializeField]
		private Sprite volumeOnSprite;

		[SerializeField]
		private SpriteState volumeOnSpriteState;

		[SerializeField]
		private Sprite volumeOffSprite;

		[SerializeField]
		private SpriteState volumeOffSpriteState;

		/// <summary>
		/// Starts at -1 so the first UpdateVolumeSlider call always records the slider value and
		/// updates the label.
		/// </summary>
		public float Volume { get; private set; } = -1f;

		public GameUISlider Slider => gameSlider;

		public GameUIButton MuteButton => muteButton;

		public bool UpdateVolumeSlider()
		{
			float sliderValue = gameSlider.Slider.value;
			if (!Mathf.Approximately(Volume, sliderValue))
			{
				// The label shows the slider value times 100, rounded to a whole number. For
				// example, 0.756 shows 76.
				LocalizationHelper.SetIntVariable(locStringEvent, "count", Mathf.RoundToInt(sliderValue * 100f));
				Volume = sliderValue;
				return true;
			}
			return false;
		}

		public void Refresh(float rawVolume, bool isEnabled)
		{
			gameSlider.Slider.value = rawVolume;
			// Syncing Volume here means the next poll sees no change, so values loaded from
			// preferences are not reported as edits.
			UpdateVolumeSlider();
			muteButton.Button.image.sprite = (isEnabled ? volumeOnSprite : volumeOffSprite);
			muteButton.Button.spriteState = (isEnabled ? volumeOnSpriteState : volumeOffSpriteState);
		}

		public bool TryTriggerMuteButton(InputSignal inputSignal)
		{
			return muteButton.TryTrigger(inputSignal);
		}
	}
}
