/*
 * Lets the local player pick a cosmetic from the character's attached cosmetic slots and play it.
 * When opened, it reads the character class and attached cosmetics and fills the visual. Selecting
 * a slot plays the cosmetic found there and then closes the screen. Hovering shows a tooltip, and
 * closing clears the visual and removes the gamepad UI layer. The visual's callbacks wrap their
 * work in AddCallback, so the lookups through CosmeticsHelper and the raised events run with the
 * screen's components. Initialization subscribes to the open and close events.
 */
using UnityEngine;
using System.Collections.Generic;
using LansaLix.Ares;
using LansaLix.Ares.SharedSOs;
using LansaLix.EcsEventSystem;
using LansaLix.SharedDataLoader;

namespace LansaLix
{
    [ScreenName(ScreenName.EmotePlay)]
    public sealed class EmotePlayScreen : BaseScreen<EmotePlayScreenVisual, EmotePlayScreen.Components>
    {
        public sealed class Components : BaseScreen<EmotePlayScreenVisual, Components>.Components
        {
            /// <summary>
            /// Read-only world-state views, fetched at init and dropped in DeinitInternal.
            /// </summary>
            public InventoryDB.IReadonly inventoryDbRo;
            public CharacterClassDB.IReadonly characterClassDbRo;
            
            public ClientAssetDB clientAssetDb;
            
            public AssetLibrary assetLibrary;
            
            public override void InitInternal(ClientApplicationState appState, GameState gameState)
            {
                this.inventoryDbRo = appState.WorldClient.GetWorldStateRo().GetInventoryDBRo();
                this.characterClassDbRo = appState.WorldClient.GetWorldStateRo().GetCharacterClassDBRo();
                this.clientAssetDb = appState.ClientAssetDB;
                this.assetLibrary = appState.AssetLibrary;
            }

            public override void DeinitInternal()
            {
                // Only the world-state views are released; the asset database and asset library
                // references stay set.
                this.inventoryDbRo = null;
                this.characterClassDbRo = null;
            }
        }

        protected override SystemId EventSystemId => SystemId.EmotePlayScreen;

        public override ScreenName GetScreenName()
        {
            return ScreenName.EmotePlay;
        }

        public override string GetVisualResourceName()
        {
            return "EmotePlayScreenVisual";
        }

        protected override void InitializeInternal(Components comps, IScreenOpenParams screenParams = null)
        {
            EventHandlers.Subscribe<EventOpenEmotePlayScreen>(comps.events, HandleEventOpenEmotePlayScreen, queueable: true);
            EventHandlers.Subscribe<EventCloseEmotePlayScreen>(comps.events, HandleEventCloseEmotePlayScreen, queueable: true);
            
            this.screenStateHelper.SetMustClose();
        }

        protected override void OnRegisterVisual(EmotePlayScreenVisual visual, Components comps)
        {
            // The close button does not close directly but raises the close event, so every close
            // runs through HandleEventCloseEmotePlayScreen.
            visual.OnCloseScreen = () =>
            {
                this.AddCallback((comps) =>
                {
                    comps.events.AddEvent(EventCloseEmotePlayScreen.Create());
                });
            };
            
            visual.OnEmoteButtonSelected = (cosmeticSlot) =>
            {
                // The visual is locked as soon as the button is selected, outside the callback
                // that does the lookup.
                screenStateHelper.Lock(visual);
                
                this.AddCallback((comps) =>
                {
                    // A None slot still leads to closing through the close event below; only
                    // this early return skips it.
                    if (cosmeticSlot == CosmeticSlotType.None)
                    {
                        return;
                    }
                    
                    // When the slot holds no cosmetic, nothing is played, but the close event
                    // below is still raised.
                    if(CosmeticsHelper.TryGetCosmeticInSlot(comps.networkRo.LocalEntityHandle, cosmeticSlot, comps.inventoryDbRo, 
                        comps.characterClassDbRo, comps.assetLibrary, out CosmeticData cosmeticData))
                    {
                        comps.events.AddEvent(EventOnPlayCosmetic.Create(comps.networkRo.LocalEntityHandle, cosmeticData.Guid, false));
                    }

                    comps.events.AddEvent(EventCloseEmotePlayScreen.Create());
                });
            };
            
            visual.OnEmoteButtonHovered = (cosmeticSlot, pos) =>
            {
                this.AddCallback((comps) =>
                {
                    if (cosmeticSlot == CosmeticSlotType.None)
                    {
                        return;
                    }

                    EntityHandle localEntHandle = comps.networkRo.LocalEntityHandle;
                    if(CosmeticsHelper.TryGetCosmeticInSlot(localEntHandle, cosmeticSlot, comps.inventoryDbRo, 
                        comps.characterClassDbRo, comps.assetLibrary, out CosmeticData cosmeticData))
                    {
                        // The hover position is passed as both tooltip positions, with the tooltip
                        // anchored at middle top.
                        comps.events.AddEvent(EventHoverUI.Create(localEntHandle, cosmeticData, pos, pos, TooltipAnchor.MiddleTop));
                    }
                });
            };
            
            visual.OnEmoteButtonUnhovered = () =>
            {
                // Unhover is raised for any slot, with no None check, so a tooltip from an earlier
                // hover is always cleared.
                this.AddCallback((comps) =>
                {
                    comps.events.AddEvent(EventUnhoverUI.Create());
                });
            };
            
            // Initialize runs only after every callback above has been assigned.
            visual.Initialize(comps.clientAssetDb, comps.events.GetEventDB());
        }
        
        protected override bool UseStandardUpdateWithVisual => true;
        
        private void HandleEventOpenEmotePlayScreen(EventOpenEmotePlayScreen ev, bool wasQueued, Components comps)
        {
            EmotePlayScreenVisual visual = this.GetVisualSpecific();
            if(visual == null)
            {
                return;
            }
            
            // Uses the in-world handle, so an open event that arrives before the local entity is
            // in the world fills nothing.
            EntityHandle localEntHandle = comps.networkRo.LocalEntityHandleInWorld;
            if (localEntHandle.IsInvalid)
            {
                return;
            }

            CharacterClassType characterClassType = CharacterClassDBHelper.GetCharacterClassType(localEntHandle, comps.characterClassDbRo, comps.assetLibrary);
            // The list is borrowed from GenericPools for the using block only; the lists built
            // from it are used only inside the block.
            using (GenericPools.GetList(out List<CosmeticState> cosmeticStatesList))
            {
                List<CosmeticState> cosmeticStates = CosmeticsHelper.GetAttachedCosmetics(
                    cosmeticStatesList, localEntHandle, comps.inventoryDbRo, comps.characterClassDbRo, comps.assetLibrary);
                visual.Set(localEntHandle, characterClassType, cosmeticStates, comps.assetLibrary);
                // The gamepad layer is added only after the visual is filled; it is paired with
                // the removal in the close handler.
                comps.events.AddEvent(EventGamepadUILayerAdded.Create(GetScreenName()));
            }
        }

        private void HandleEventCloseEmotePlayScreen(EventCloseEmotePlayScreen ev, bool wasQueued, Components comps)
        {
            EmotePlayScreenVisual visual = this.GetVisualSpecific();
            if (visual != null)
            {
                // Locks the visual before clearing it.
                this.screenStateHelper.Lock(visual);
                visual.Clear();
            }

            // Unhover and layer removal are raised even when no visual is registered, so a tooltip
            // or gamepad layer from an open screen does not outlive it.
            comps.events.AddEvent(EventUnhoverUI.Create());
            comps.events.AddEvent(EventGamepadUILayerRemoved.Create());
        }
    }
}
