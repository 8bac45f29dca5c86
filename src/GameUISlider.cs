/*
 * Wraps a Slider with a gamepad editing mode. NavEnter shows the gamepad highlight and saves the
 * button's navigation. Submit then toggles an activated state in which navigation is set to None
 * and horizontal Navigate input moves the value at a per-second rate. BGeneric or NavExit leaves
 * that mode and restores the saved navigation. Update plays a one-shot sound each time the
 * normalized value has moved at least 0.05 since the last sound.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using FMODUnity;
using LansaLix;

namespace LansaLix
{
	public class GameUISlider : GameUIButton
	{
		[AssertNotNull]
		[SerializeField]
		private Slider slider;
		
		[AssertNotNull]
		[SerializeField]
		private Image handleImage;

		[AssertNotNull]
		[SerializeField]
		private Image gamepadHighlight;

		[SerializeField]
		private float gamepadSliderIncrementPerSecond = 60f;
		
		[SerializeField]
		private EventReference sliderIncrementOneshot;

		public Action<GameUISlider> OnSliderSelected;

		private bool isActivated;
		private Navigation cachedNavigation;
		/// <summary>
		/// -1 lies outside the normalized 0 to 1 range and marks that no baseline has been recorded
		/// yet.
		/// </summary>
		private float lastNormalizedValue = -1F;
		private bool isCurrentNavigationSelectable;
		private Sprite unactivatedSprite;
		
		private const float NormalizedIncrementCutoff = 0.05f;
		
		public Slider Slider => slider;

		protected override Type GetDriverType()
		{
			return typeof(GameUIDriverSlider);
		}

		protected override void Start()
		{
			base.Start();
			unactivatedSprite = handleImage.sprite;
			gamepadHighlight.gameObject.SetActive(false);
		}

		/// <summary>
		/// Leaving focus is forced when the slider is disabled while focused, so its highlight,
		/// activation and disabled navigation do not persist.
		/// </summary>
		protected override void OnDisable()
		{
			if (isCurrentNavigationSelectable)
			{
				HandleNavExit();
			}
		}

		private void Update()
		{
			if (_appBinding == null)
			{
				return;
			}
			
			var normalizedValue = slider.normalizedValue;
			if (Mathf.Approximately(lastNormalizedValue, normalizedValue))
			{
				return;
			}

			// The first observed value only sets the baseline and plays no sound.
			if (lastNormalizedValue == -1F)
			{
				lastNormalizedValue = normalizedValue;
				return;
			}

			// For example, with a last value of 0.50, a value of 0.53 differs by 0.03 and plays
			// nothing, leaving the baseline unchanged. The sound plays once the value reaches 0.55
			// or more.
			if (Mathf.Abs(lastNormalizedValue - normalizedValue) < NormalizedIncrementCutoff)
			{
				return;
			}
			
			lastNormalizedValue = normalizedValue;

			if (_appBinding == null)
			{
				return;
			}
				
			_appBinding.SendEvent(EcsEventSystem.EventPlaySound.Create(sliderIncrementOneshot));
		}

		public bool ApplyScreenInput(InputSignal inputSignal)
		{
			if (isActivated && inputSignal.InputName == GameInputName.Navigate)
			{
				var inputValue = inputSignal.ValueVector2.x;
				// This is frame-rate independent: at 60 per second, full stick deflection and a
				// 1/60 s frame add 1 value unit per frame. Slider clamps the result to its min and
				// max.
				slider.value += Time.deltaTime * gamepadSliderIncrementPerSecond * inputValue;
				return true;
			}

			if (isActivated && inputSignal.InputName == GameInputName.BGeneric)
			{
				isActivated = false;
				handleImage.sprite = unactivatedSprite;
				// Leaving activation restores the links saved at NavEnter.
				Button.navigation = cachedNavigation;
				return true;
			}

			if (IsGameUIComponent(inputSignal.GameUI))
			{
				if (inputSignal.InputName == GameInputName.NavEnter)
				{
					isCurrentNavigationSelectable = true;
					gamepadHighlight.gameObject.SetActive(true);
					// Saved here so activation and exit can restore the button's links after
					// setting them to None.
					cachedNavigation = Button.navigation;
					OnSliderSelected?.Invoke(this);
					return true;
				}
				
				if (inputSignal.InputName == GameInputName.NavExit)
				{
					// Falls through without returning. With the flag now cleared, the Submit check
					// below fails and the method reports false.
					HandleNavExit();
				}
				
				if (isCurrentNavigationSelectable && inputSignal.InputName == GameInputName.Submit)
				{
					isActivated = !isActivated;
					handleImage.sprite = isActivated ? slider.spriteState.highlightedSprite : unactivatedSprite;
					// While activated, navigation is off, so left and right change the value
					// instead of moving focus.
					Button.navigation = isActivated ? new Navigation { mode = Navigation.Mode.None } : cachedNavigation;
					return true;
				}
			}
			return false;
		}

		private void HandleNavExit()
		{
			isCurrentNavigationSelectable = false;
			gamepadHighlight.gameObject.SetActive(false);
			isActivated = false;
			handleImage.sprite = unactivatedSprite;
			Button.navigation = cachedNavigation;
		}
	}
}
