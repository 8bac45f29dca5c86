/*
 * Shows a fixed set of character presets, each a button with a display sprite and a JSON
 * description, laid out two per row. Initialize wires each button and builds the grid navigation.
 * Selecting a button parses that preset's JSON into a CharacterPresetWrapper and hands it to
 * OnPresetSelected. EnterPanel links the bottom presets with the confirm button and focuses the
 * first preset.
 */
using LansaLix;
using LansaLix.Ares;
using LansaLix.Ares.Networking;
using LansaLix.Ares.SharedSOs;
using LansaLix.EcsEventSystem;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace LansaLix
{
	public sealed class CharacterPresetsPanel : MonoBehaviour
	{
		[Serializable]
		public sealed class PresetDefinition
		{
			[SerializeField] private InventoryItemUI ui = null;
			[SerializeField] private Sprite displaySprite = null;
			[Description, SerializeField] private string json = string.Empty;

			public InventoryItemUI GetInventoryItemUI()
			{
				return ui;
			}

			public Sprite GetDisplaySprite()
			{
				return displaySprite;
			}

			public string GetJson()
			{
				return json;
			}
		}

		[SerializeField] private List<PresetDefinition> presetDefinitions = new List<PresetDefinition>();

		public Selectable FirstGamepadSelectable
		{
			get
			{
				if (presetDefinitions.Count > 0)
				{
					return presetDefinitions[0].GetInventoryItemUI().GetGameUIButton().GetSelectable();
				}

				return null;
			}
		}

		/// <summary>
		/// The handlers set in Initialize read this field when a button is selected, so it may be
		/// assigned before or after Initialize.
		/// </summary>
		public Action<CharacterPresetWrapper> OnPresetSelected = null;

		public IReadOnlyList<PresetDefinition> Autoplay_PresetDefinitions => presetDefinitions;

		public void Initialize(ClientAssetDB setClientAssetDb, EventDB setEventDb)
		{
			foreach (var presetDefinition in presetDefinitions)
			{
				InventoryItemUI inventoryItemUI = presetDefinition.GetInventoryItemUI();
				inventoryItemUI.Initialize(InventoryLocation.None, setClientAssetDb, setEventDb, 1.0f, 0.2f);
				inventoryItemUI.ResetItem();
				inventoryItemUI.SetManualItem(presetDefinition.GetDisplaySprite(), 0L);
				// The JSON is parsed again on every selection. Each lambda captures its own loop
				// entry, so each button reports its own preset.
				inventoryItemUI.OnSelfSelected = (ui) => OnPresetSelected?.Invoke(JsonSerializerShared.Deserialize<CharacterPresetWrapper>(presetDefinition.GetJson()));
			}

			InitializeGamepadNavigation();
		}

		public void EnterPanel(GameUIButton confirmButton)
		{
			// TakeLast(2) yields every preset when there are fewer than two; Last() and index 0
			// below need at least one preset and throw on an empty list.
			foreach (GameUIButton presetUi in presetDefinitions.TakeLast(2).Select(ui => ui.GetInventoryItemUI().GetGameUIButton()))
			{
				presetUi.SetOverrideNavigation(null, confirmButton.GetSelectable(), null, null);
			}

			confirmButton.SetOverrideNavigation(presetDefinitions.Last().GetInventoryItemUI().GetGameUIButton().GetSelectable(), null, null, null);

			NavigationHelper.SetNavigationSelectable(presetDefinitions[0].GetInventoryItemUI().GetGameUIButton().GetSelectable());
		}

		private void InitializeGamepadNavigation()
		{
			using var _ = GenericPools.GetList(out List<GameUIButton> activeButtons);
			foreach (PresetDefinition presetDefinition in presetDefinitions)
			{
				// Every preset is included, whether or not its button is active or enabled.
				activeButtons.Add(presetDefinition.GetInventoryItemUI().GetGameUIButton());
			}

			// Setup regular item navigation
			const int maxItemsPerRow = 2;
			// With 2 items per row this gives 2 * 2 - 1 = 3.
			const int cols = maxItemsPerRow * 2 - 1;
			NavigationHelper.SetGridButtonAlternatingRows(activeButtons, maxItemsPerRow, cols);
		}

		public bool ApplyScreenInput(InputSignal inputSignal)
		{
			foreach (PresetDefinition presetDefinition in presetDefinitions)
			{
				// Stops at the first preset button that consumes the signal.
				if (presetDefinition.GetInventoryItemUI().ApplyScreenInput(inputSignal))
				{
					return true;
				}
			}
			return false;
		}
	}
}
