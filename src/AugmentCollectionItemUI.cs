/*
 * Shows one ability together with its augments: a CollectionItemUI for the ability and a fixed
 * list of augment entries. Initialize forwards the item callbacks to the ability item and clears
 * every entry, so entries stay hidden until Set fills them. Set refreshes the ability item, hands
 * augment wrappers to entries by index and clears the rest. ApplyScreenInput lets the ability item
 * try a signal first, then checks each entry and raises OnAugmentSelected with the ability and
 * augment data.
 */
using LansaLix.Ares.SharedSOs;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace LansaLix
{
    public sealed class AugmentCollectionItemUI : MonoBehaviour
    {
        [SerializeField] private List<AugmentCollectionEntryUI> augmentEntries = new List<AugmentCollectionEntryUI>();
        [SerializeField] private CollectionItemUI abilityItemUI = null;

        public Action<AbilityData, AbilityUpgradeData> OnAugmentSelected;
        public Action<InventoryItemUI> OnItemNavEntered;
        public Action<InventoryItemUI> OnItemSelected;
        public Action<InventoryItemUI> OnItemHovered;
        public Action OnItemUnhovered;

        public Selectable FirstGamepadSelectable => abilityItemUI.FirstGamepadSelectable;
        public CollectionItemUI AbilityItem => abilityItemUI;
        /// <summary>
        /// These are lazy LINQ views that are re-evaluated on each enumeration, so they follow the
        /// entries' current state; cleared entries yield null in AbilityUpgradeDatas.
        /// </summary>
        public IEnumerable<GameUIButton> AugmentItems => augmentEntries.Select(ui => ui.Button);
        public IEnumerable<AbilityUpgradeData> AbilityUpgradeDatas => augmentEntries.Select(ui => ui.AbilityUpgradeData);

        public void Initialize(Ares.EntityHandle playerEntHandle, ClientAssetDB setClientAssetDb, EcsEventSystem.EventDB setEventDb)
        {
            // This copies the current delegate values, so the callbacks must be assigned before
            // Initialize.
            abilityItemUI.OnItemNavEntered = OnItemNavEntered;
            abilityItemUI.OnItemSelected = OnItemSelected;
            abilityItemUI.OnItemHovered = OnItemHovered;
            abilityItemUI.OnItemUnhovered = OnItemUnhovered;
            abilityItemUI.Initialize(playerEntHandle, setClientAssetDb, setEventDb);

            foreach (AugmentCollectionEntryUI entry in augmentEntries)
            {
                entry.Clear();
            }
        }

        public void Set(PlayerCollectionsWrapper.AbilityWrapper abilityWrapper)
        {
            abilityItemUI.Set(abilityWrapper);

            for (int i = 0; i < augmentEntries.Count; ++i)
            {
                AugmentCollectionEntryUI entry = augmentEntries[i];
                // Entries beyond the wrapper count are cleared so that augments from a previously
                // shown ability do not linger. For example, with 4 entries and 2 wrappers, entries
                // 2 and 3 are cleared.
                if (i < abilityWrapper.augmentWrappers.Count)
                {
                    entry.Set(abilityWrapper.augmentWrappers[i]);
                }
                else
                {
                    entry.Clear();
                }
            }
        }

        public bool ApplyScreenInput(InputSignal inputSignal)
        {
            if (abilityItemUI.ApplyScreenInput(inputSignal))
            {
                return true;
            }

            foreach (AugmentCollectionEntryUI entry in augmentEntries)
            {
                // A triggered button consumes the signal even when no selection event is raised.
                if(entry.Button.TryTrigger(inputSignal))
                {
                    // This skips the event for a cleared entry (null data) or an ability item
                    // without AbilityData, but the signal still counts as handled.
                    if(abilityItemUI.AbilityData != null && entry.AbilityUpgradeData != null)
                    {
                        OnAugmentSelected?.Invoke(abilityItemUI.AbilityData, entry.AbilityUpgradeData);
					}
                    return true;
				}

                // Nav-entering an entry's button selects it too, so moving onto an augment is
                // enough to raise OnAugmentSelected and consume the signal.
                if (inputSignal.InputName == GameInputName.NavEnter && entry.Button.IsGameUIComponent(inputSignal.GameUI))
                {
                    if (abilityItemUI.AbilityData != null && entry.AbilityUpgradeData != null)
                    {
                        OnAugmentSelected?.Invoke(abilityItemUI.AbilityData, entry.AbilityUpgradeData);
                    }
                    return true;
                }
            }

            return false;
        }
    }
}
