/*
 * Drives one ability's row in a collection screen, made of a default-ability item and a list of
 * ascension items, all of type CollectionItemUI. Initialize hands this component's callbacks to
 * every child and then initializes it. Set fills the default item from the wrapper and fills the
 * ascension items by index. ApplyScreenInput offers a signal to each child in turn until one
 * consumes it.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace LansaLix
{
    public sealed class AbilityCollectionItemUI : MonoBehaviour
    {
        [SerializeField] private CollectionItemUI defaultAbilityItem;
        [SerializeField] private List<CollectionItemUI> ascensionItems = new List<CollectionItemUI>();

        public CollectionItemUI DefaultAbilityItem => defaultAbilityItem;
        public IReadOnlyList<CollectionItemUI> AscensionItems => ascensionItems;

        /// <summary>
        /// Initialize copies these four delegates into each child, so they must be assigned before
        /// Initialize runs; reassigning them later does not reach the children.
        /// </summary>
        public Action<InventoryItemUI> OnItemNavEntered;
        public Action<InventoryItemUI> OnItemSelected;
        public Action<InventoryItemUI> OnItemHovered;
        public Action OnItemUnhovered;

        public Selectable FirstGamepadSelectable => defaultAbilityItem.FirstGamepadSelectable;

        public void Initialize(Ares.EntityHandle playerEntHandle, ClientAssetDB setClientAssetDb, EcsEventSystem.EventDB setEventDb)
        {
            InnerInitializeUI(defaultAbilityItem, playerEntHandle, setClientAssetDb, setEventDb);

            foreach (CollectionItemUI ui in ascensionItems)
            {
                InnerInitializeUI(ui, playerEntHandle, setClientAssetDb, setEventDb);
            }
        }

        void InnerInitializeUI(CollectionItemUI ui, Ares.EntityHandle playerEntHandle, ClientAssetDB setClientAssetDb, EcsEventSystem.EventDB setEventDb)
        {
            ui.OnItemNavEntered = OnItemNavEntered;
            ui.OnItemSelected = OnItemSelected;
            ui.OnItemHovered = OnItemHovered;
            ui.OnItemUnhovered = OnItemUnhovered;
            ui.Initialize(playerEntHandle, setClientAssetDb, setEventDb);
        }

        public void Set(PlayerCollectionsWrapper.AbilityWrapper abilityWrapper)
        {
            defaultAbilityItem.Set(abilityWrapper);

            // Only pairs up to the shorter of the two lists are set. For example, with 3 items and
            // 2 wrappers, items 0 and 1 are set and item 2 keeps whatever it last showed. Extra
            // wrappers are ignored.
            for (int i = 0; i < ascensionItems.Count && i < abilityWrapper.ascenionAbilityWrappers.Count; ++i)
            {
                ascensionItems[i].Set(abilityWrapper.ascenionAbilityWrappers[i]);
            }
        }

        public bool ApplyScreenInput(InputSignal inputSignal)
        {
            // The default item gets the first chance. The first child that returns true ends the
            // search, so later children never see that signal.
            if (defaultAbilityItem.ApplyScreenInput(inputSignal))
            {
                return true;
            }

            foreach (CollectionItemUI ui in ascensionItems)
            {
                if (ui.ApplyScreenInput(inputSignal))
                {
                    return true;
                }
            }

            return false;
        }
    }
}
