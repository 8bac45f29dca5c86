/*
 * Draws the party details screen from a fixed, serialized list of entry widgets. `Initialize` runs
 * once: it copies the screen's callback delegates into every entry, collects their buttons into
 * one gamepad navigation grid and hides the screen. The two `Set` overloads fill one entry by
 * index, either with full unit details or with a name only, and activate it. `Clear` deactivates
 * every entry before a refill. `ApplyScreenInput` offers input to each entry in order, then treats
 * the X button, escape, back and the alternate party button as close requests.
 */
using System;
using System.Collections.Generic;
using FixedPointy;
using LansaLix.Ares;
using LansaLix.Ares.SharedSOs;
using LansaLix.EcsEventSystem;
using UnityEngine;
using UnityEngine.UI;
using WorldHandle = LansaLix.Ares.WorldHandle;

namespace LansaLix
{
    public sealed class PartyDetailsScreenVisual : BaseScreenVisual
    {
        public override string GetResourceName() => ResourceName;

        /// <summary>
        /// Gamepad focus starts on the first entry's class button, or nowhere when the list is
        /// empty.
        /// </summary>
        public override Selectable FirstGamepadSelectable
        {
            get
            {
                if (partyDetailEntryUIs.Count > 0)
                {
                    return partyDetailEntryUIs[0].GetClassButton().GetSelectable();
                }
                return null;
            }
        }

        public const string ResourceName = "PartyDetailsScreenVisual";

        /// <summary>
        /// The serialized count caps how many party members can be shown; Set asserts its index
        /// against it.
        /// </summary>
        [SerializeField] private List<PartyDetailEntryUI> partyDetailEntryUIs = new();
        [SerializeField] private GameUIButton xButton;
        [SerializeField] private GameUIButton altPartyButton;
        public Action OnXButtonPressed;
        public Action<AbilityUI, EntityHandle> OnAbilityDetailsRequested;
        public Action<AbilityUI, EntityHandle> OnAbilityHovered;
        public Action OnAbilityUnhovered;
        public Action<InventoryItemUI, EntityHandle> OnItemDetailsRequested;
        public Action<InventoryItemUI, EntityHandle> OnItemHovered;
        public Action OnItemUnhovered;
        public Action<VestigeSetState, EntityHandle, Transform> OnVestigeSetHovered;
        public Action OnVestigeSetUnhovered;
        public Action<CharacterClassData, EntityHandle, Transform> OnClassHovered;
        public Action OnClassUnhovered;
        public Action<TrinketData, EntityHandle, Transform> OnTrinketHovered;
        public Action OnTrinketUnhovered;
        public Action<StatusEffectData, WorldHandle.Handle<WorldHandle.StatusEffect>, EntityHandle, Transform> OnPassiveHovered;
        public Action OnPassiveUnhovered;

        public void Initialize(ClientAssetDB setClientAssetDb, EventDB setEventDb)
        {
            // The pooled list is returned when the using block ends, after navigation has been
            // built from it.
            using (GenericPools.GetList(out List<GameUIButton> buttonsForNavigation))
            {
                foreach (PartyDetailEntryUI ui in partyDetailEntryUIs)
                {
                    // Delegates are copied by value, so the screen must assign its callbacks
                    // before calling Initialize.
                    ui.OnAbilityDetailsRequested = OnAbilityDetailsRequested;
                    ui.OnAbilityHovered = OnAbilityHovered;
                    ui.OnAbilityUnhovered = OnAbilityUnhovered;
                    
                    ui.OnItemDetailsRequested = OnItemDetailsRequested;
                    ui.OnItemHovered = OnItemHovered;
                    ui.OnItemUnhovered = OnItemUnhovered;
                    
                    ui.OnVestigeSetHovered = OnVestigeSetHovered;
                    ui.OnVestigeSetUnhovered = OnVestigeSetUnhovered;
                    
                    ui.OnClassHovered = OnClassHovered;
                    ui.OnClassUnhovered = OnClassUnhovered;
                    
                    ui.OnTrinketHovered = OnTrinketHovered;
                    ui.OnTrinketUnhovered = OnTrinketUnhovered;
                    
                    ui.OnPassiveHovered = OnPassiveHovered;
                    ui.OnPassiveUnhovered = OnPassiveUnhovered;
                    
                    ui.Initialize(setClientAssetDb, setEventDb);
                    ui.AppendButtonsToListForGridNavigation(ref buttonsForNavigation);
                }
                // The screen starts hidden until an open event makes it visible.
                SetVisible(false);
                // Navigation is built once over the buttons of all entries, including entries that
                // Clear later hides.
                NavigationHelper.SetGridButtonNavigationRowFirst(buttonsForNavigation, partyDetailEntryUIs.Count, false);
            }
        }

        public void Clear()
        {
            foreach (PartyDetailEntryUI entryUI in partyDetailEntryUIs)
            {
                entryUI.gameObject.SetActive(false);
            }
        }

        public void SetPartyButtonPosition(Vector3 partyButtonPosition)
        {
            altPartyButton.transform.position = partyButtonPosition;
        }

        public void Set(int index, EntityHandle characterHandle, WorldEngine.IReadonly worldEngineRo,
            WorldState.IReadonly worldStateRo, IReadOnlyList<ClientUnitState.ClientUnitStatusEffectStateData> clientUnitStatusEffectStates,
            LocalizationSystem.State.IReadonly localizationRo, SharedDataLoader.AssetLibrary assetLibrary)
        {
            // The index must be within the serialized entries. A party with more other members
            // than entries breaks this.
            Log.Assert(LogGroups.UI, index >= 0 && index < partyDetailEntryUIs.Count);
            PartyDetailEntryUI ui = partyDetailEntryUIs[index];
            ui.Set(characterHandle, worldEngineRo, worldStateRo, clientUnitStatusEffectStates,
                localizationRo, assetLibrary);
            ui.gameObject.SetActive(true);
        }
        
        public void Set(int index, string characterDisplayName)
        {
            Log.Assert(LogGroups.UI, index >= 0 && index < partyDetailEntryUIs.Count);
            PartyDetailEntryUI ui = partyDetailEntryUIs[index];
            // Name-only fallback, used when no unit state is available for the member.
            ui.Set(characterDisplayName);
            ui.gameObject.SetActive(true);
        }

        public override bool ApplyScreenInput(InputSignal inputSignal, EcsComponents comps)
        {
            // Entries see input first, and the first entry that consumes it stops the loop, so an
            // entry's NavEnter or button press never reaches the close checks below.
            foreach (PartyDetailEntryUI ui in partyDetailEntryUIs)
            {
                if (ui.ApplyScreenInput(inputSignal))
                {
                    return true;
                }
            }

            // The X button, escape and back inputs all close the screen through the same callback.
            if (xButton.TryTrigger(inputSignal) || inputSignal.InputName == GameInputName.EscapeScreen ||
                inputSignal.InputName == GameInputName.BGeneric)
            {
                OnXButtonPressed?.Invoke();
                return true;
            }

            // The alternate party button sits where the party screen's own button is, and pressing
            // it also closes this screen.
            if (altPartyButton.TryTrigger(inputSignal))
            {
                OnXButtonPressed?.Invoke();
                return true;
            }

            return false;
        }
    }
}
