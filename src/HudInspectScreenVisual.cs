/*
 * Draws the HUD-inspect radial menu, one InspectEntry per HUD screen, and turns gamepad input into
 * a choice. Set marks each entry's availability from the owner's flags (AbilityHand is always
 * available), enables or disables its button, swaps the arrow sprites and then shows itself. While
 * allowInputs is set, close inputs invoke OnCloseScreen and stick input highlights an entry. Any
 * other input is offered to the available entries, and a triggered entry reports its screen
 * through OnScreenSelected. Both paths clear allowInputs first, so input stays ignored until the
 * owning screen opens the menu again.
 */
using LansaLix.UI;
using QFSW.QC;
using LansaLix.EcsEventSystem;

using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Localization;
using UnityEngine.Localization.Components;
using UnityEngine.Localization.SmartFormat.PersistentVariables;
using UnityEngine.UI;

namespace LansaLix
{
	public sealed class HudInspectScreenVisual : BaseScreenVisual
	{
		[Serializable]
		public sealed class InspectEntry
		{
			[SerializeField]
			public GameUIButton button;
			/// <summary>
			/// Stored as a symbol hash and converted with SymbolHashToScreenName, using None when
			/// the hash is not recognised.
			/// </summary>
			[SerializeField]
			[CoreSymbolEnum(typeof(ScreenName), typeof(ScreenNameExtensions))]
			public int screenName;
			[SerializeField]
			public GamepadUILayerLocation layerLocation = GamepadUILayerLocation.NONE;
			[SerializeField]
			public LocalizedString locString;
			/// <summary>
			/// Runtime state only, reset by Initialize and Set.
			/// </summary>
			[NonSerialized]
			public bool available;
			[NonSerialized]
			public bool selected;

		};

		public const string ResourceName = "HudInspectScreenVisual";

		[SerializeField]
		private List<InspectEntry> inspectEntries = new List<InspectEntry>();

		[SerializeField]
		private LocalizeStringEvent screenLocEvent;

		[Header("Editor-only")]
		[SerializeField]
		[Range(0, 500)]
		private float radius = 200.0f;

		[SerializeField]
		private Sprite availableArrowSprite;
		[SerializeField]
		private Sprite unavailableArrowSprite;
		[SerializeField]
		private Sprite selectedArrowSprite;

		[Header("Gamepad Navigation")]
		[SerializeField]
		private RectTransform innerIndicator;

		[SerializeField]
		[Range(0, 500)]
		private float innerRadius = 128.0f;

		public Action OnCloseScreen;
		public Action<ScreenName, GamepadUILayerLocation> OnScreenSelected;

		private bool allowInputs;

		public override string GetResourceName() => ResourceName;

		private void Update()
		{
			// Rechecked every frame, so the inner indicator follows input-device changes while the
			// menu is open.
			innerIndicator.gameObject.SetActive(NavigationHelper.IsUsingGamepad);
		}

		public void Initialize()
		{
			foreach (InspectEntry inspectEntry in inspectEntries)
			{
				inspectEntry.selected = false;
				inspectEntry.available = false;
			}
			SetSelectedEntry(null);
		}
		
		public void Set(bool isBossAvailable, bool isHudRunInfoAvailable, bool isVestigeSetAvailable, bool isPlayerStatusEffectAvailable, bool isPartyAvailable)
		{
			foreach (InspectEntry inspectEntry in inspectEntries)
			{
				inspectEntry.selected = false;
				var screenName = inspectEntry.screenName.SymbolHashToScreenName(ScreenName.None);
				// An unrecognised hash yields None, which hits the default case; such an entry is
				// unavailable and its button disabled.
				var isOpen = screenName != ScreenName.None;
				switch (screenName) 
				{
					case ScreenName.AbilityHand:
					{
						inspectEntry.available = true;
						break;
					}
					case ScreenName.BossProgress:
					{
						inspectEntry.available = isBossAvailable;
						break;
					}
					case ScreenName.PlayerStatusEffectsDisplay:
					{
						inspectEntry.available = isPlayerStatusEffectAvailable;
						break;
					}
					case ScreenName.HudRunInfo:
					{
						inspectEntry.available = isHudRunInfoAvailable;
						break;
					}
					case ScreenName.VestigeSet:
					{
						inspectEntry.available = isVestigeSetAvailable;
						break;
					}
					case ScreenName.Party:
					{
						inspectEntry.available = isPartyAvailable;
						break;
					}
					default:
					{
						inspectEntry.available = false;
						break;
					}
				}

				// Entry is on/off depending on whether it is open/closed and available
				inspectEntry.button.SetState(isOpen && inspectEntry.available ? GameUIButton.StateType.Enabled : GameUIButton.StateType.Disabled, false);
				// We don't want highlight unless it is interactable
				inspectEntry.button.Button.interactable = inspectEntry.button.State == GameUIButton.StateType.Enabled;

				// Renabling causes animator to mess up the colors, just set it to sane defaults on its button
				inspectEntry.button.Button.image.sprite = inspectEntry.available ? availableArrowSprite : unavailableArrowSprite;
				
				// Change the selected sprite based on availability
				var colorBlock = inspectEntry.button.Button.spriteState;
				// The selected and highlighted sprites both use the availability sprite.
				// SpriteState is a struct copy, so it must be assigned back to the button.
				Sprite newSelectedSprite = colorBlock.selectedSprite = inspectEntry.available ? selectedArrowSprite : unavailableArrowSprite;
				colorBlock.highlightedSprite = newSelectedSprite;
				inspectEntry.button.Button.spriteState = colorBlock;
			}
			SetVisible(true);
		}

		public void SetAllowInputs(bool setAllowInputs)
		{
			allowInputs = setAllowInputs;
		}

		private void SetSelectedEntry(InspectEntry setInspectEntry)
		{
			// Runs before the early return, so the label's visibility updates even when the
			// selection is unchanged.
			screenLocEvent.gameObject.SetActive(setInspectEntry != null);

			InspectEntry currentEntry = null;
			foreach(InspectEntry entry in inspectEntries)
			{
				if(entry.selected)
				{
					currentEntry = entry;
					break;
				}
			}

			// Passing the current selection does nothing further. For example, Initialize passes
			// null while nothing is selected, so ClearNavigationSelectable is not called.
			if(currentEntry == setInspectEntry)
				return;

			foreach(InspectEntry entry in inspectEntries)
			{
				entry.selected = entry == setInspectEntry;
				if(entry.selected)
				{
					NavigationHelper.SetNavigationSelectable(entry.button.GetSelectable());
					screenLocEvent.StringReference = entry.locString;
				}
			}

			if(setInspectEntry == null)
			{
				NavigationHelper.ClearNavigationSelectable();
			}
		}

		public override bool ApplyScreenInput(InputSignal inputSignal, EcsComponents comps)
		{	
			if(!allowInputs)
				return false;

			if(inputSignal.InputName == GameInputName.SelectHUD 
			    || inputSignal.InputName == GameInputName.BGeneric)
			{
				SetAllowInputs(false);
				this.OnCloseScreen?.Invoke();
				return true;
			}

			if(inputSignal.InputName == GameInputName.LeftStickGeneric
				|| inputSignal.InputName == GameInputName.RightStickGeneric)
			{
				// The stick vector, indicator and innerRadius pick an entry. A null result keeps
				// the current selection, while pointing at a disabled entry clears it; stick input
				// is consumed either way.
				var selectedEntry = RadialDisplayHelper.GetSelectedStickInput<InspectEntry>(inspectEntries, inputSignal.ValueVector2, innerIndicator, innerRadius);
				if(selectedEntry != null)
				{
					if(selectedEntry.button.State == GameUIButton.StateType.Enabled)
					{
						SetSelectedEntry(selectedEntry);
					}
					else
					{
						SetSelectedEntry(null);
					}
				}
				return true;
			}

			foreach(InspectEntry entry in inspectEntries)
			{
				// Only available entries can trigger, and the first match in list order wins.
				if(entry.available && entry.button.TryTrigger(inputSignal))
				{
					///Turn off inputs so the use doesn't mash around to many screens;
					SetAllowInputs(false);
					OnScreenSelected?.Invoke(entry.screenName.SymbolHashToScreenName(ScreenName.None), entry.layerLocation);
					return true;
				}
			}
			// Reports the input as unhandled by this menu.
			return false;
		}
	}
}
