/*
 * Edits one RGB color through three sliders on a 0 to 255 scale, a hex field and three numeric
 * fields kept in step with each other. The sliders hold the color: DoUpdate reads them, compares
 * the result with the cached previousColor and, on a change, rewrites the preview image and all
 * four fields. Field edits are cleaned up first. If the text was not already clean, it is written
 * back to the field; otherwise the value is pushed into the sliders, and it reaches the preview on
 * the next DoUpdate. Initialize must run first to connect the fields and sliders to these
 * handlers.
 */
using System;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace LansaLix
{
	public sealed class ColorPreviewArea : MonoBehaviour
	{
		[Header("Top-Level")]
		[SerializeField] private Image colorPreview = null;
		[SerializeField] private InputFieldContainer hexInputField = null;
		[Header("Individual Components")]
		[SerializeField] private GameUISlider rSlider = null;
		[SerializeField] private InputFieldContainer rInputField = null;
		[SerializeField] private GameUISlider gSlider = null;
		[SerializeField] private InputFieldContainer gInputField = null;
		[SerializeField] private GameUISlider bSlider = null;
		[SerializeField] private InputFieldContainer bInputField = null;

		/// <summary>
		/// The last slider reported through OnSliderSelected; SetGamepadNavigationToColorOptions
		/// returns focus to it, or to the red slider if none was reported.
		/// </summary>
		private GameUISlider activeSlider = null;
		/// <summary>
		/// The last color DoUpdate built from the sliders. It starts as Color.clear, whose alpha is
		/// 0, while DoUpdate builds opaque colors, so the first DoUpdate always reports a change.
		/// </summary>
		private Color previousColor = Color.clear;

		public InputFieldContainer HexInputField => hexInputField;
		public GameUISlider RSlider => rSlider;
		public GameUISlider GSlider => gSlider;
		public GameUISlider BSlider => bSlider;

		public Action<GameUISlider> OnSliderEnter = null;

		/// <summary>
		/// Both patterns match the characters to strip: non-digits, and, after lowercasing, non-hex
		/// characters.
		/// </summary>
		private static readonly Regex numericOnlyRegex = new Regex(@"[^0-9]");
		private static readonly Regex hexCodeRegex = new Regex(@"[^a-f0-9]");

		public void Initialize()
		{
			// Listeners are cleared first, so calling Initialize again does not attach each
			// handler twice.
			hexInputField.OnValueChanged.RemoveAllListeners();
			rInputField.OnValueChanged.RemoveAllListeners();
			gInputField.OnValueChanged.RemoveAllListeners();
			bInputField.OnValueChanged.RemoveAllListeners();

			hexInputField.OnValueChanged.AddListener(OnHexFieldChanged);
			rInputField.OnValueChanged.AddListener(OnRedFieldChanged);
			gInputField.OnValueChanged.AddListener(OnGreenFieldChanged);
			bInputField.OnValueChanged.AddListener(OnBlueFieldChanged);

			rSlider.OnSliderSelected = OnSliderSelected;
			gSlider.OnSliderSelected = OnSliderSelected;
			bSlider.OnSliderSelected = OnSliderSelected;

			hexInputField.OnVirtualKeyboardSubmit = OnHexFieldChanged;
			rInputField.OnVirtualKeyboardSubmit = OnRedFieldChanged;
			gInputField.OnVirtualKeyboardSubmit = OnGreenFieldChanged;
			bInputField.OnVirtualKeyboardSubmit = OnBlueFieldChanged;
		}

		public bool DoUpdate(out Color color)
		{
			// A red slider at 51 gives r = 51 / 255 = 0.2.
			color = new Color(rSlider.Slider.value / 255.0f, gSlider.Slider.value / 255.0f, bSlider.Slider.value / 255.0f);
			if (previousColor != color)
			{
				previousColor = color;
				colorPreview.color = color;
				hexInputField.Text = ColorHelper.ToHtmlStringRGB(color);
				rInputField.Text = Mathf.RoundToInt(rSlider.Slider.value).ToString();
				gInputField.Text = Mathf.RoundToInt(gSlider.Slider.value).ToString();
				bInputField.Text = Mathf.RoundToInt(bSlider.Slider.value).ToString();
				return true;
			}
			return false;
		}

		public bool ApplyScreenInput(InputSignal inputSignal)
		{
			// The first control that consumes the signal wins: the sliders, then the hex field,
			// then the channel fields.
			if (rSlider.ApplyScreenInput(inputSignal))
			{
				return true;
			}
			if (gSlider.ApplyScreenInput(inputSignal))
			{
				return true;
			}
			if (bSlider.ApplyScreenInput(inputSignal))
			{
				return true;
			}

			if (hexInputField.ApplyScreenInput(inputSignal))
			{
				return true;
			}
			if (rInputField.ApplyScreenInput(inputSignal))
			{
				return true;
			}
			if (gInputField.ApplyScreenInput(inputSignal))
			{
				return true;
			}
			if (bInputField.ApplyScreenInput(inputSignal))
			{
				return true;
			}

			return false;
		}

		/// <summary>
		/// Returns the cached color rather than reading the sliders, so after SetColor it still
		/// returns the old color until DoUpdate runs.
		/// </summary>
		public Color GetColor()
		{
			return previousColor;
		}

		public void SetColor(Color color)
		{
			// Rounds each channel to a whole slider step, so 0.2 becomes 51.
			rSlider.Slider.value = Mathf.RoundToInt(color.r * 255.0f);
			gSlider.Slider.value = Mathf.RoundToInt(color.g * 255.0f);
			bSlider.Slider.value = Mathf.RoundToInt(color.b * 255.0f);
		}

		public void SetGamepadNavigationToColorOptions()
		{
			if (activeSlider != null)
			{
				NavigationHelper.SetNavigationSelectable(activeSlider.GetSelectable());
			}
			else
			{
				NavigationHelper.SetNavigationSelectable(rSlider.GetSelectable());
			}
		}

		private bool SanitizeHexInput(string currentText, out string outputText, out Color hexColor)
		{
			// For "#FF8800" this gives "ff8800", which parses. The method still returns false
			// because the text differs from the input, and the caller writes "ff8800" back into
			// the field.
			outputText = hexCodeRegex.Replace(currentText.ToLower(), string.Empty);
			if (outputText.Length > 6)
			{
				outputText = outputText[0..6];
			}

			bool success = false;
			if (outputText.Length == 6)
			{
				success = ColorUtility.TryParseHtmlString($"#{outputText}", out hexColor);
			}
			else
			{
				// Shorter text cannot be parsed, so the preview's color is passed back unchanged.
				hexColor = colorPreview.color;
			}

			// True only when the input was already clean and parsed to a color.
			return success && currentText == outputText;
		}

		private void OnHexFieldChanged(string currentText)
		{
			if (!SanitizeHexInput(currentText, out string outputText, out Color color))
			{
				hexInputField.Text = outputText;
				return;
			}

			// Text that names the color already shown leaves the sliders alone.
			if (colorPreview.color != color)
			{
				SetColor(color);
			}
		}

		private bool SanitizeIntegerInput(string currentText, out string outputText, out int value)
		{
			outputText = numericOnlyRegex.Replace(currentText, string.Empty);
			// Parsing fails on empty text and on digit runs too long for an int; both become "0".
			if (int.TryParse(outputText, out value))
			{
				// "300" clamps to 255 and "007" becomes "7". Either result differs from the input,
				// so the caller rewrites the field instead of moving the slider.
				value = Mathf.Clamp(value, 0, 255);
				outputText = value.ToString();
			}
			else
			{
				outputText = "0";
				value = 0;
			}

			return currentText == outputText;
		}

		private void OnRedFieldChanged(string currentText)
		{
			if (!SanitizeIntegerInput(currentText, out string outputText, out int value))
			{
				rInputField.Text = outputText;
				return;
			}

			// Compared on the same rounded 0 to 255 scale that DoUpdate writes into the field, so
			// text matching the current channel does not move the slider.
			int currentValue = Mathf.RoundToInt(previousColor.r * 255.0f);
			if (value != currentValue)
			{
				rSlider.Slider.value = value;
			}
		}

		private void OnGreenFieldChanged(string currentText)
		{
			if (!SanitizeIntegerInput(currentText, out string outputText, out int value))
			{
				gInputField.Text = outputText;
				return;
			}

			int currentValue = Mathf.RoundToInt(previousColor.g * 255.0f);
			if (value != currentValue)
			{
				gSlider.Slider.value = value;
			}
		}

		private void OnBlueFieldChanged(string currentText)
		{
			if (!SanitizeIntegerInput(currentText, out string outputText, out int value))
			{
				bInputField.Text = outputText;
				return;
			}

			int currentValue = Mathf.RoundToInt(previousColor.b * 255.0f);
			if (value != currentValue)
			{
				bSlider.Slider.value = value;
			}
		}

		private void OnSliderSelected(GameUISlider slider)
		{
			// Listeners are told about the slider before it is recorded as active.
			OnSliderEnter?.Invoke(slider);
			activeSlider = slider;
		}
	}
}
