/*
 * Sets a character's skin color, either from a grid of preset skin tone buttons or from an RGB
 * color area. Initialize paints the buttons with the natural tones followed by the unnatural ones,
 * then builds navigation that links the grid's top row with the sliders. EnterPanel links the
 * bottom row with the confirm button. Pressing a tone button copies its color onto the sliders,
 * and the color area's update then reports it.
 */
using LansaLix.EcsEventSystem;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace LansaLix
{
	public sealed class CharacterSkinPanel : MonoBehaviour
	{
		[SerializeField] private SkinToneVisualData skinToneVisualData = null;
		[SerializeField] private List<SkinToneButton> skinToneButtons = new List<SkinToneButton>();
		[SerializeField] private ColorPreviewArea colorPreviewArea = null;

		/// <summary>
		/// Set to the first button on each EnterPanel and to any button entered with NavEnter;
		/// FirstGamepadSelectable prefers it.
		/// </summary>
		private SkinToneButton activeSkinToneButton = null;

		public Selectable FirstGamepadSelectable
		{
			get
			{
				if (activeSkinToneButton != null)
				{
					return activeSkinToneButton.GetButton().GetSelectable();
				}

				if (skinToneButtons.Count > 0)
				{
					return skinToneButtons[0].GetButton().GetSelectable();
				}

				return null;
			}
		}

		public IReadOnlyList<SkinToneButton> Autoplay_SkinToneButtons => skinToneButtons;

		public void Initialize()
		{
			// Skin Tone Colors
			colorPreviewArea.Initialize();
			int counter = 0;
			// One counter runs across both loops, so the unnatural tones follow the natural ones.
			// With 8 natural and 6 unnatural tones on 12 buttons, buttons 0 to 7 get natural tones
			// and buttons 8 to 11 get the first four unnatural ones; extra buttons keep their
			// color.
			for (int i = 0; i < skinToneVisualData.NaturalSkinTones.Count && counter < skinToneButtons.Count; ++i, ++counter)
			{
				skinToneButtons[counter].SetColor(skinToneVisualData.NaturalSkinTones[i]);
			}
			for (int i = 0; i < skinToneVisualData.UnnaturalSkinTones.Count && counter < skinToneButtons.Count; ++i, ++counter)
			{
				skinToneButtons[counter].SetColor(skinToneVisualData.UnnaturalSkinTones[i]);
			}

			InitializeGamepadNavigation();
		}

		public bool DoSkinColorUpdate(out Color hairColor)
		{
			return colorPreviewArea.DoUpdate(out hairColor);
		}

		public Color GetSkinColor()
		{
			return colorPreviewArea.GetColor();
		}

		public void SetSkinColor(Color color)
		{
			colorPreviewArea.SetColor(color);
		}

		public void EnterPanel(GameUIButton confirmButton)
		{
			// Requires at least one button. Focus itself goes to the red slider, not to this
			// button.
			activeSkinToneButton = skinToneButtons[0];

			// The last 10 buttons, one row of the 10-wide grid, lead to the confirm button.
			foreach (GameUIButton skinToneUi in skinToneButtons.TakeLast(10).Select(ui => ui.GetButton()))
			{
				skinToneUi.SetOverrideNavigation(null, confirmButton.GetSelectable(), null, null);
			}

			confirmButton.SetOverrideNavigation(skinToneButtons.Last().GetButton().GetSelectable(), null, null, null);

			NavigationHelper.SetNavigationSelectable(colorPreviewArea.RSlider.GetSelectable());
		}

		private void InitializeGamepadNavigation()
		{
			using var _ = GenericPools.GetList(out List<GameUIButton> activeButtons);
			foreach (SkinToneButton skinToneButton in skinToneButtons)
			{
				if (skinToneButton.gameObject.activeSelf)
				{
					if (skinToneButton.GetButton().State == GameUIButton.StateType.Enabled)
					{
						activeButtons.Add(skinToneButton.GetButton());
					}
				}
			}

			// Setup regular item navigation
			const int maxItemsPerRow = 10;
			const int cols = maxItemsPerRow + 1;
			NavigationHelper.SetGridButtonAlternatingRows(activeButtons, maxItemsPerRow, cols);
			// The first 10 entries of the list, its top row, are linked to the blue slider;
			// GetRange throws if the list holds fewer than 10 entries at this point.
			NavigationHelper.SetNavigationOverrideForList(activeButtons.GetRange(0, maxItemsPerRow), colorPreviewArea.BSlider.GetSelectable(), null, null, null);

			// Setup Color Preview navigation
			NavigationHelper.SetButtonNavigation(NavigationHelper.Axis.Vertical, colorPreviewArea.RSlider, colorPreviewArea.GSlider, colorPreviewArea.BSlider);

			if (activeButtons.Count > 0)
			{
				GameUIButton firstButton = activeButtons[0];
				if (firstButton != null)
				{
					// The blue slider leads to the first active button, closing the loop between
					// the sliders and the grid.
					colorPreviewArea.BSlider.SetOverrideNavigation(null, firstButton.GetSelectable(), null, null);
				}
			}
		}

		public bool ApplyScreenInput(InputSignal inputSignal)
		{
			foreach (SkinToneButton skinToneButton in skinToneButtons)
			{
				// NavEnter on a button only records it as active and consumes the signal. Any
				// other signal that triggers the button copies its color onto the sliders.
				if (inputSignal.InputName == GameInputName.NavEnter && skinToneButton.GetButton().IsGameUIComponent(inputSignal.GameUI))
				{
					activeSkinToneButton = activeSkinToneButton = skinToneButton;
					return true;
				}
				else if (skinToneButton.GetButton().TryTrigger(inputSignal))
				{
					// Only the sliders change here; the preview and GetSkinColor follow on the
					// next DoSkinColorUpdate.
					SetSkinColor(skinToneButton.GetColor());
					return true;
				}
			}
			if (colorPreviewArea.ApplyScreenInput(inputSignal))
			{
				return true;
			}
			return false;
		}
	}
}
