/*
 * Builds the hair step of a character editor. It shows a grid of hair style buttons with a bald
 * option first, above two RGB color areas for the main and accent hair colors. Initialize fills
 * and wires the buttons, then builds gamepad navigation from whichever buttons ended up active and
 * enabled, so it must run before EnterPanel, which links the lowest sliders to the caller's
 * confirm button. The chosen style lives in activeHairButton, which only SetHair changes, while
 * the colors live in the two ColorPreviewArea components and are read through their update calls.
 * Screen input is offered to the buttons first, then the hair area, then the accent area.
 */
using LansaLix;
using LansaLix.Ares;
using LansaLix.Ares.SharedSOs;
using LansaLix.EcsEventSystem;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace LansaLix
{
	public sealed class CharacterHairPanel : MonoBehaviour
	{
		[SerializeField] private ColorPreviewArea hairColorPreviewArea = null;
		[SerializeField] private ColorPreviewArea accentColorPreviewArea = null;
		[SerializeField] private Sprite defaultButtonSprite = null;
		[SerializeField] private SpriteState defaultButtonSpriteState = default;
		[SerializeField] private Sprite activeButtonSprite = null;
		[SerializeField] private SpriteState activeButtonSpriteState = default;
		[SerializeField] private Sprite defaultBaldSprite = null;
		[SerializeField] private List<InventoryItemUI> hairButtons = new List<InventoryItemUI>();
		[SerializeField] private ScrollRect scrollRect = null;

		/// <summary>
		/// Records whichever slider either color area last reported through OnSliderEnter;
		/// EnterPanel resets it to the hair red slider on every entry.
		/// </summary>
		private GameUISlider activeColorSlider = null;

		public Selectable FirstGamepadSelectable
		{
			get
			{
				if (activeHairButton != null)
				{
					return activeHairButton.GetGameUIButton().GetSelectable();
				}

				if (hairButtons.Count > 0)
				{
					return hairButtons[0].GetGameUIButton().GetSelectable();
				}

				return null;
			}
		}

		/// <summary>
		/// Initialize copies this delegate into each button's OnSelfSelected, so it must be
		/// assigned before Initialize; a later assignment does not reach the buttons.
		/// </summary>
		public Action<InventoryItemUI> OnHairButtonSelected = null;

		/// <summary>
		/// Only SetHair sets this; it stays null until then, and after a SetHair call whose style
		/// no button holds.
		/// </summary>
		private InventoryItemUI activeHairButton = null;

		public IReadOnlyList<InventoryItemUI> Autoplay_HairButtons => hairButtons;
		public ColorPreviewArea Autoplay_HairColorPreviewArea => hairColorPreviewArea;
		public ColorPreviewArea Autoplay_AccentColorPreviewArea => accentColorPreviewArea;

		public void Initialize(EntityHandle playerEntHandle, IReadOnlyList<EquipmentData> hairStyles, ClientAssetDB setClientAssetDb, EventDB setEventDb)
		{
			hairColorPreviewArea.Initialize();
			hairColorPreviewArea.OnSliderEnter = (slider) =>
			{
				activeColorSlider = slider;
			};
			accentColorPreviewArea.Initialize();
			accentColorPreviewArea.OnSliderEnter = (slider) =>
			{
				activeColorSlider = slider;
			};

			foreach (InventoryItemUI buttonUi in hairButtons)
			{
				buttonUi.Initialize(InventoryLocation.None, setClientAssetDb, setEventDb, 1.0f, 0.2f);
				buttonUi.ResetItem();
				buttonUi.OnSelfSelected = OnHairButtonSelected;
				buttonUi.OnSelfNavEnter = OnHairButtonNavEnter;
				// Every button starts hidden; only the bald slot and the slots that receive a
				// style are shown again below, so surplus buttons stay hidden.
				buttonUi.gameObject.SetActive(false);
			}

			// Slot 0 is always the bald option, so hairButtons needs at least one entry, and style
			// i goes to slot i + 1. With 4 buttons and 5 styles, styles 0 to 2 fill slots 1 to 3
			// and the last two styles get no button.
			hairButtons[0].gameObject.SetActive(true);
			hairButtons[0].SetManualItem(defaultBaldSprite, 0L, null);
			for (int i = 0; i < hairStyles.Count && (i + 1) < hairButtons.Count; ++i)
			{
				InventoryItemUI inventoryItemUI = hairButtons[i + 1];
				inventoryItemUI.SetStatelessItem(playerEntHandle, hairStyles[i], 1L);
				inventoryItemUI.gameObject.SetActive(true);
			}

			InitializeGamepadNavigation();
		}

		public void EnterPanel(GameUIButton confirmButton)
		{
			activeColorSlider = hairColorPreviewArea.RSlider;

			// Both blue sliders lead to the confirm button, while the confirm button leads back
			// only to the accent blue slider.
			hairColorPreviewArea.BSlider.SetOverrideNavigation(null, confirmButton.GetSelectable(), null, null);
			accentColorPreviewArea.BSlider.SetOverrideNavigation(null, confirmButton.GetSelectable(), null, null);

			confirmButton.SetOverrideNavigation(accentColorPreviewArea.BSlider.GetSelectable(), null, null, null);

			// Focus goes to the style chosen by SetHair if there is one, otherwise to the bald
			// slot.
			NavigationHelper.SetNavigationSelectable(FirstGamepadSelectable);
		}

		public bool DoHairColorUpdate(out Color hairColor)
		{
			return hairColorPreviewArea.DoUpdate(out hairColor);
		}

		public Color GetHairMainColor()
		{
			// Returns the color the last DoHairColorUpdate saw, so a SetHairMainColor value only
			// shows up here after the next update.
			return hairColorPreviewArea.GetColor();
		}

		public void SetHairMainColor(Color hairColor)
		{
			hairColorPreviewArea.SetColor(hairColor);
		}

		public bool DoAccentColorUpdate(out Color accentColor)
		{
			return accentColorPreviewArea.DoUpdate(out accentColor);
		}

		public Color GetHairAccentColor()
		{
			return accentColorPreviewArea.GetColor();
		}

		public void SetHairAccentColor(Color accentColor)
		{
			accentColorPreviewArea.SetColor(accentColor);
		}

		public EquipmentData GetHair()
		{
			if (activeHairButton != null)
			{
				// Also null when the active button's item is not EquipmentData.
				return activeHairButton.ItemData as EquipmentData;
			}

			return null;
		}

		public void SetHair(EquipmentData setHairData)
		{
			// Cleared first, so a style that matches no button, or null, leaves nothing active and
			// GetHair then returns null.
			activeHairButton = null;
			foreach (InventoryItemUI buttonUi in hairButtons)
			{
				Button button = buttonUi.GetGameUIButton().Button;
				EquipmentData hairData = buttonUi.ItemData as EquipmentData;
				// Buttons whose ItemData is not EquipmentData never match and always get the
				// default sprites.
				if (hairData != null && hairData == setHairData)
				{
					activeHairButton = buttonUi;
					button.image.sprite = activeButtonSprite;
					button.spriteState = activeButtonSpriteState;
				}
				else
				{
					button.image.sprite = defaultButtonSprite;
					button.spriteState = defaultButtonSpriteState;
				}
			}
		}

		private void OnHairButtonNavEnter(InventoryItemUI button)
		{
			// Keeps the button reached by gamepad inside the scroll view; skipped when no
			// ScrollRect is assigned.
			if (scrollRect != null && button.transform is RectTransform rt)
			{
				scrollRect.FrameElementInViewportForGamepad(rt);
			}
		}

		private void InitializeGamepadNavigation()
		{
			// Hidden or non-enabled buttons are left out, so navigation never lands on them.
			using var _ = GenericPools.GetList(out List<GameUIButton> activeButtons);

			foreach (InventoryItemUI buttonUi in hairButtons)
			{
				if (buttonUi.gameObject.activeSelf)
				{
					if (buttonUi.GetGameUIButton().State == GameUIButton.StateType.Enabled)
					{
						activeButtons.Add(buttonUi.GetGameUIButton());
					}
				}
			}

			// Find last button to link with color sliders

			int buttonIndex = activeButtons.Count - 1;
			// Taken before the grid call pads the list. With no active, enabled button the index
			// is -1 and the list indexer throws.
			GameUIButton lastButton = activeButtons[buttonIndex];

			// Setup regular item navigation

			const int maxItemsPerRow = 6;
			const int cols = maxItemsPerRow + 1;
			NavigationHelper.SetGridButtonAlternatingRows(activeButtons, maxItemsPerRow, cols);

			// Setup Color Preview navigation

			// The grid call above padded the list to whole rows of 7, which can end in a row of
			// nulls; the last row that starts with a button is the real last row.
			int lastRowStart = activeButtons.Count - cols;
			// Each step moves back one row of 7. For 21 entries whose last 7 are null, the search
			// starts at 14, finds a null there and settles on 7.
			while (lastRowStart > 0 && activeButtons[lastRowStart] == null)
			{
				lastRowStart -= cols;
			}
			List<GameUIButton> lastRow = activeButtons.GetRange(lastRowStart, cols);
			// Only that row is linked to the hair red slider, so the sliders are reached from the
			// grid's last row rather than from every row.
			NavigationHelper.SetNavigationOverrideForList(lastRow, null, hairColorPreviewArea.RSlider.GetSelectable(), null, null);

			using var __ = GenericPools.GetList(out List<GameUIButton> sliders);
			// Ordered channel by channel, hair before accent, so each hair slider sits beside its
			// accent counterpart in the slider grid.
			sliders.Add(hairColorPreviewArea.RSlider);
			sliders.Add(accentColorPreviewArea.RSlider);
			sliders.Add(hairColorPreviewArea.GSlider);
			sliders.Add(accentColorPreviewArea.GSlider);
			sliders.Add(hairColorPreviewArea.BSlider);
			sliders.Add(accentColorPreviewArea.BSlider);

			NavigationHelper.SetGridButtonNavigationRowFirst(sliders, 3, false);

			if (lastButton != null)
			{
				// Both red sliders lead back to the last real button, not to a padded null entry.
				hairColorPreviewArea.RSlider.SetOverrideNavigation(lastButton.GetSelectable(), null, null, null);
				accentColorPreviewArea.RSlider.SetOverrideNavigation(lastButton.GetSelectable(), null, null, null);
			}
		}

		public bool ApplyScreenInput(InputSignal inputSignal)
		{
			foreach (InventoryItemUI inventoryItemUI in hairButtons)
			{
				// The first handler that consumes the signal ends the search, so the buttons take
				// precedence over both color areas.
				if (inventoryItemUI.ApplyScreenInput(inputSignal))
				{
					return true;
				}
			}
			if (hairColorPreviewArea.ApplyScreenInput(inputSignal))
			{
				return true;
			}
			if (accentColorPreviewArea.ApplyScreenInput(inputSignal))
			{
				return true;
			}
			return false;
		}
	}
}
