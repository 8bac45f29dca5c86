/*
 * Runs the in-world hand HUD that shows the local player's equipped accessory and world-slot
 * items. OnRegisterVisual wires each visual callback through AddCallback, and those callbacks turn
 * player input into events or buffered world commands. Each update first drains the subscribed
 * events, then clears an expired lock, then rebuilds the item area only when a combined hash of
 * its inputs has changed. screenStateHelper locks the visual when a use or modify request is sent.
 * The removal, modification and swap-screen handlers unlock it again, and the lock can also expire
 * on its timer. Components caches read-only views taken from the application state.
 */
using System;
using FixedPointy;
using LansaLix;
using LansaLix.Ares;
using LansaLix.Ares.SharedSOs;
using LansaLix.EcsEventSystem;
using LansaLix.Logging;
using LansaLix.SharedDataLoader;
using UnityEngine;

namespace LansaLix
{
    [ScreenName(ScreenName.InventoryHand)]
    public sealed class InventoryHandScreen : BaseScreen<InventoryHandScreenVisual, InventoryHandScreen.Components>
    {
        /// <summary>
        /// Hash of the inputs last used to build the item area. UpdateInventoryArea rebuilds only
        /// when a newly computed hash differs from it. It starts at -1 and is set back to -1
        /// whenever a visual registers.
        /// </summary>
        private int lastInventoryHash = -1;
        
        protected override SystemId EventSystemId => SystemId.InventoryHandScreen;

        public override ScreenName GetScreenName()
        {
            return ScreenName.InventoryHand;
        }

        public override string GetVisualResourceName()
        {
            return "InventoryHandScreenVisual";
        }

        public override bool DoesBlockInteractions()
        {
            return false;
        }

        /// <summary>
        /// These subscriptions only record the handlers. The handlers actually run when
        /// UpdateInternalWithVisual calls HandleEvents, and they receive the same Components
        /// instance.
        /// </summary>
        protected override void InitializeInternal(Components comps, IScreenOpenParams screenParams = null)
        {
            EventHandlers.Subscribe<EventOpenSwapScreen>(comps.events, HandleEventOpenSwapScreen);
            EventHandlers.Subscribe<EventCloseSwapScreen>(comps.events, HandleEventCloseSwapScreen);
            EventHandlers.Subscribe<EventOnVestigeModificationStarted>(comps.events, HandleEventOnVestigeModificationStarted);
            EventHandlers.Subscribe<EventOnVestigeModificationContinued>(comps.events, HandleEventOnVestigeModificationContinued);
            EventHandlers.Subscribe<EventOnInventoryUpdatedAfterItemRemoval>(comps.events, HandleEventOnInventoryUpdatedAfterItemRemoval);
            EventHandlers.Subscribe<EventOnVestigeModificationEnded>(comps.events, HandleEventOnVestigeModificationEnded);
            EventHandlers.Subscribe<EventOnPlayerClassChanged>(comps.events, HandleEventOnPlayerClassChanged);
        }

        protected override void OnRegisterVisual(InventoryHandScreenVisual visual, Components comps)
        {
            lastInventoryHash = -1; //Force update inventory to refresh on new visual
            
            // Guards run in this order: active targeting, game state not World, slot not a world
            // slot, and local player dead. Any one of them drops the selection without a sound or
            // a notification.
            visual.OnItemSelected = (item) => { AddCallback(a =>
            {
                if (a.targetingRo.GetIsTargeting())
                    return;
                
                var player = a.networkRo.LocalEntityHandleInWorld;
                
                if (a.gameRo.GetGameState() != GameState.World)
                    return;
                
                // The item's inventory location index is mapped to a paperdoll type. Accessory
                // slots appear in the area but cannot be selected here; only world slots pass.
                if (!PaperdollLocationTypeHelper.IsWorldSlot(PaperdollLocationTypeHelper.LocationIndexToPaperdollType(item.InventoryLocation.Index)))
                    return;
                
                if (a.worldStateRo.GetUnitCombatDBRo().GetIsDead(player))
                    return;

                // Non-equipment item data skips the combat-state check and plays no consume sound.
                // It goes straight to locking and starting the interaction.
                if (item.ItemData is EquipmentData equipmentData) 
                { 
                    // When the item cannot be consumed in the current combat state, a localized
                    // warning and the fail sound are sent. The method then returns before locking,
                    // so the screen stays usable.
                    if (!LootFilterHelper.CanConsumeLootInCurrentCombatState(player, equipmentData, a.worldStateRo.GetUnitCombatDBRo())) 
                    { 
                        a.events.AddEvent(EventFireUnusableCombatOnlyConsumableNotification.Create(player, a.localizationRo.Localize(visual.CombatOnlyConsumableWarningNotifTextKey))); 
                        a.events.AddEvent(EventPlaySound.Create(visual.UseFailSound)); 
                        return; 
                    } 
                    a.events.AddEvent(EventPlaySound.Create(equipmentData.ConsumeSfx));
                }

                // Locking comes after every early return, so rejected selections never leave the
                // visual locked. The lock is released by the removal or modification handlers
                // below, or by the timer checked in UpdateInternalWithVisual.
                screenStateHelper.Lock(visual);
                
                a.events.AddEvent(EventCloseCardScreen.Create());
                a.events.AddEvent(EventOnInteractInventoryItemStart.Create(item));
            });};
            
            // A swap only happens while a Swap screen exists and holds a card whose item entity
            // handle is valid. It requests moving that card's item into this slot. With no Swap
            // screen the request does nothing.
            visual.OnItemSwapRequested = (item) => { AddCallback(e =>
            {
                if (e.gameRo.GetGameState() != GameState.World)
                    return;
                
                var inventoryHandle = item.InventoryHandle;
                if (inventoryHandle.IsInvalid)
                    return;

                var swapScreen = e.screens.FindScreen(ScreenName.Swap, false) as SwapScreen;
                if (swapScreen != null)
                {
                    CardUI cardUI = swapScreen.GetItemCard();
                    if (cardUI == null)
                        return;

                    var cardHandle = cardUI.ItemEntityHandle;
                    if (cardHandle.IsInvalid)
                        return;
                
                    e.events.AddEvent(EventOnEquipmentSwapStart.Create(e.networkRo.LocalEntityHandleInWorld,
                        cardHandle, inventoryHandle));
                }
            });};
            
            // Requires an item in the slot, meaning a valid handle for which the local player
            // holds an inventory state. Only then is the screen locked and a
            // modify-from-interactable command buffered for the world client.
            visual.OnItemActionRequested = (item, interactableHandle) => { AddCallback(f =>
            {
                if (f.gameRo.GetGameState() != GameState.World)
                    return;
                
                //No item equipped in this location
                var inventoryHandle = item.InventoryHandle;
                if (inventoryHandle.IsInvalid || !f.inventoryDbRo.HasInventoryState(f.networkRo.LocalEntityHandleInWorld, inventoryHandle))
                    return;
                
                screenStateHelper.Lock(visual);
                f.worldClient.BufferWorldCommand(new WorldCommandModifyEquippedItemFromInteractable(f.networkRo.LocalEntityHandleInWorld, inventoryHandle, interactableHandle));
            });};
            
            visual.OnItemActionFailedFilter = (canDrop) => { AddCallback(g =>
            {
                // When canDrop is false the inventory cannot drop the item; when it is true the
                // action would leave the slot empty. The two cases show different messages.
                var key = canDrop ? MsgLocKey.ImpossibleVestigeAction_SlotWouldBeEmpty : MsgLocKey.CannotBeDropped;
                g.events.AddEvent(EventGenericNotification.Create(g.networkRo.LocalEntityHandleInWorld, g.localizationRo.Localize(key.GetKey()), true));
            });};
            
            // The unhover event is sent before the card opens, so any hover display is cleared
            // first. When ItemData is null, only the unhover is sent.
            visual.OnItemDetailsRequested = (item) => { AddCallback(h =>
            {
                h.events.AddEvent(EventUnhoverUI.Create());
                var itemable = item.ItemData;
                if (itemable != null)
                    h.events.AddEvent(EventOpenCardScreen.Create(h.networkRo.LocalEntityHandleInWorld, itemable, item.ItemEntityHandle));
            });};
            
            visual.OnItemHovered = (itemData, itemHandle) => { AddCallback(i =>
            {
                // Any gamepad mode other than NoGamepad counts as gamepad input for the hover
                // event.
                bool isGamepad = i.gamepadUIContextSystem.Mode != GamepadUIContextSystem.Mode.NoGamepad;

                i.events.AddEvent(EventHoverVestige.Create(itemData, itemHandle, isGamepad));
            });};
            visual.OnItemUnhovered = () => { AddCallback(j => { j.events.AddEvent(EventUnhoverVestige.Create()); });};

            visual.OnItemDragStarted = (item) => { AddCallback(l =>
            {
                if (l.gameRo.GetGameState() != GameState.World)
                    return;
                
                l.events.AddEvent(EventDragBeginUI.Create(item));
            });};
            // The drag-end event is always sent while in World state. If the drop lands on a
            // different slot of the same kind (both world items or both not), the two inventory
            // slots are swapped. Otherwise a swap start is sent with an invalid card handle.
            // Example: dragging one hand slot onto another hand slot buffers
            // WorldCommandSwapInventorySlots. Dropping it on empty space, or back on itself, sends
            // EventOnEquipmentSwapStart instead.
            visual.OnItemDragEnded = (item, isWorldItem) => { AddCallback(m =>
            {
                if (m.gameRo.GetGameState() != GameState.World)
                    return;
                
                m.events.AddEvent(EventDragEndUI.Create(item));

                if (visual.TryGetHoveredInventoryItemUI(out InventoryItemUI interactingItemUI, out bool interactingItemIsWorldItem))
                {
                    if (interactingItemUI != item && isWorldItem == interactingItemIsWorldItem)
                    {
                        m.worldClient.BufferWorldCommand(new WorldCommandSwapInventorySlots(m.networkRo.LocalEntityHandleInWorld, item.InventoryHandle, interactingItemUI.InventoryHandle));
                        return;
                    }
                }
                
                m.events.AddEvent(EventOnEquipmentSwapStart.Create(m.networkRo.LocalEntityHandleInWorld, EntityHandle.InvalidEntity, item.InventoryHandle));
            });};
            // Follows the same path as the drag-end fallback: a swap start for this slot's handle
            // with no card item.
            visual.OnItemGamepadDropped = (item) => { AddCallback(o =>
            {
                if (o.gameRo.GetGameState() != GameState.World)
                    return;
                
                o.events.AddEvent(EventOnEquipmentSwapStart.Create(o.networkRo.LocalEntityHandleInWorld, EntityHandle.InvalidEntity, item.InventoryHandle));
            });};
            visual.OnItemPinged = (itemData, itemHandle) => { AddCallback(p =>
            {
                p.events.AddEvent(EventInputPingInventoryHotbar.Create(p.networkRo.LocalEntityHandle, itemHandle, true));
            });};
            // Both hold thresholds are stored as fixed-point values in the client-only global data
            // and are converted to float for the visual.
            visual.Initialize(
                comps.clientAssetDb,
                comps.events.GetEventDB(), 
                comps.assetLibrary.GetOrLoadGlobalGameData().GetClientOnlyPropertiesData().DropItemHoldThreshold.ToFloat(),
                comps.assetLibrary.GetOrLoadGlobalGameData().GetClientOnlyPropertiesData().DropItemMinimumHoldThreshold.ToFloat());
            
            // Sets the initial gamepad icon state for the new visual. Later changes arrive through
            // HandleEventOnPlayerClassChanged.
            UpdateGamepadIconAvailabilityFromCharacterClass(comps);
        }

        /// <summary>
        /// Returns before handling events while there is no valid in-world local player. Events are
        /// handled before the lock timer and the area rebuild, so unlocks and swap modes raised
        /// this frame take effect before the area is drawn.
        /// </summary>
        protected override void UpdateInternalWithVisual(InventoryHandScreenVisual visual, Components comps)
        {
            var player = comps.networkRo.LocalEntityHandleInWorld;
            if (player.IsInvalid)
                return;

            EventHandlers.HandleEvents(comps.events, comps);
            screenStateHelper.UnlockIfTimerExpired(visual);
            
            UpdateInventoryArea(visual, player, comps);
        }

        /// <summary>
        /// Filters on UnitEntityHandle of the world state change, whereas the two modification
        /// handlers below filter on PlayerUnitHandle.
        /// </summary>
        void HandleEventOnInventoryUpdatedAfterItemRemoval(EventOnInventoryUpdatedAfterItemRemoval ev, bool wasQueued, Components comps)
        {
            //Unlock and close the card screen
            if (ev.WorldStateChange.UnitEntityHandle == comps.networkRo.LocalEntityHandleInWorld)
            {
                // With no registered visual, neither the unlock nor the card-screen close happens.
                var visual = GetVisualSpecific();
                if (visual != null)
                {
                    screenStateHelper.Unlock(visual);
                    comps.events.AddEvent(EventCloseCardScreen.Create());
                }
            }
        }

        void HandleEventOnVestigeModificationEnded(EventOnVestigeModificationEnded ev, bool wasQueued, Components comps)
        {
            //Unlock and close the card screen
            if (ev.WorldStateChange.PlayerUnitHandle == comps.networkRo.LocalEntityHandleInWorld)
            {
                var visual = GetVisualSpecific();
                if (visual != null)
                {
                    screenStateHelper.Unlock(visual);
                    comps.events.AddEvent(EventCloseCardScreen.Create());
                }
            }
        }
        
        void HandleEventOnVestigeModificationContinued(EventOnVestigeModificationContinued ev, bool wasQueued, Components comps)
        {
            //Unlock and close the card screen
            if (ev.WorldStateChange.PlayerUnitHandle == comps.networkRo.LocalEntityHandleInWorld)
            {
                var visual = GetVisualSpecific();
                if (visual != null)
                {
                    screenStateHelper.Unlock(visual);
                    comps.events.AddEvent(EventCloseCardScreen.Create());
                }
            }
        }

        /// <summary>
        /// The visual is checked before the player filter, so events for other players are also
        /// ignored when no visual exists. The allowed rarity range, the untouchable flag and the
        /// interactable handle are passed to the visual before unlocking, so the visual is set for
        /// the modification before it accepts input again.
        /// </summary>
        void HandleEventOnVestigeModificationStarted(EventOnVestigeModificationStarted ev, bool wasQueued, Components comps)
        {
            var visual = GetVisualSpecific();
            if (visual == null)
                return;
            
            var stateChange = ev.WorldStateChange;
            var playerHandle = stateChange.EntityHandle;
            
            if (playerHandle != comps.networkRo.LocalEntityHandleInWorld)
                return;
            
            RarityType minRarityType = stateChange.MinRarity;
            RarityType maxRarityType = stateChange.MaxRarity;
            bool allowUntouchableModification = stateChange.AllowUntouchableModification;
            var vestigeTargetTransformHandle = stateChange.InteractableHandle;
            
            visual.SetForVestigeAction(minRarityType, maxRarityType, allowUntouchableModification, vestigeTargetTransformHandle);
            screenStateHelper.Unlock(visual);
        }

        void HandleEventOpenSwapScreen(EventOpenSwapScreen ev, bool wasQueued, Components comps)
        {
            var visual = GetVisualSpecific();
            if (visual == null)
                return;

            if (ev.PlayerEntityHandle != comps.networkRo.LocalEntityHandleInWorld)
                return;

            // Null EquipmentData selects SwappingOther and leaves the lock as it is. Non-null data
            // selects ActivelySwapping and also unlocks the visual.
            bool isEquipment = ev.EquipmentData != null;

            SwapInteractionType swapInteractionType = isEquipment ? SwapInteractionType.ActivelySwapping : SwapInteractionType.SwappingOther;
            visual.SetSwapInteractionType(swapInteractionType, ev.EquipmentData);

            if (isEquipment)
                screenStateHelper.Unlock(visual);
        }

        void HandleEventCloseSwapScreen(EventCloseSwapScreen ev, bool wasQueued, Components comps)
        {
            var visual = GetVisualSpecific();
            if (visual == null)
                return;
            
            if (ev.PlayerEntityHandle != comps.networkRo.LocalEntityHandleInWorld)
                return;

            // Closing the Swap screen always returns the visual to Default with no equipment data,
            // whichever mode was set when it opened.
            visual.SetSwapInteractionType(SwapInteractionType.Default, null);
        }

        /// <summary>
        /// Rebuilds the item area only when the combined hash changes. Example: moving the gamepad
        /// bottom HUD location from Vestige1 to Consumable1 changes the first input, so the area is
        /// rebuilt even though the inventory is unchanged. A player with no inventory entity leaves
        /// the area as it is.
        /// </summary>
        void UpdateInventoryArea(InventoryHandScreenVisual visual, EntityHandle playerHandle, Components comps)
        {
            if (!comps.inventoryDbRo.GetHasEntity(playerHandle))
                return;
            
            var bottomHudLocation = comps.gamepadUIContextSystem.GetCurrentBottomHudLocation(comps.screens);
            
            VerifyHash hash = new VerifyHash(null);
            // The method name is passed with the location, and then the inventory and
            // status-effect context hashes are folded in. A change in any of the three triggers a
            // rebuild.
            hash.Advance( (int)bottomHudLocation, nameof(UpdateInventoryArea));
            hash.Advance( comps.inventoryDbRo.GetContextVerifyHash(playerHandle) );
            hash.Advance( comps.worldStateRo.GetStatusEffectDBRo().GetContextVerifyHash(playerHandle));
            var newInventoryHash = hash.hash;

            if (this.lastInventoryHash == newInventoryHash)
                return;
            
            this.lastInventoryHash = newInventoryHash;


            // The area is cleared and then refilled from scratch, so slots that no longer pass the
            // filters below disappear.
            visual.ResetInventoryArea();
            
            // An item is shown only if its location is an active equipment location, its paperdoll
            // type is an accessory or world slot, and its item data can be resolved. Failing any
            // one of these skips it.
            foreach (var inventoryState in comps.inventoryDbRo.GetInventoryStates(playerHandle))
            {
                InventoryLocation inventoryLocation = comps.inventoryDbRo.GetInventoryLocation(playerHandle, inventoryState);
                if (!InventoryLocationTypeHelper.IsActiveEquipmentLocation(inventoryLocation.Type))
                    continue;

                PaperdollLocationType paperdollLocationType = PaperdollLocationTypeHelper.LocationIndexToPaperdollType(inventoryLocation.Index);
                if (!PaperdollLocationTypeHelper.IsAccessorySlot(paperdollLocationType) && !PaperdollLocationTypeHelper.IsWorldSlot(paperdollLocationType))
                    continue;
                
                EntityHandle equipmentHandle = comps.inventoryDbRo.GetItemEntityHandle(playerHandle, inventoryState);
                if (!InventoryDBHelper.TryGetItemData(equipmentHandle, comps.worldStateRo, comps.assetLibrary, out IItemable itemData))
                    continue;

                visual.SetItem(playerHandle, inventoryState, equipmentHandle, itemData, paperdollLocationType, bottomHudLocation, comps.worldEngineRo, comps.worldStateRo, comps.assetLibrary);
            }

            // After the rebuild, if no hand slot holds the gamepad highlight but the remembered
            // bottom HUD location is a consumable or inventory item, the remembered location is
            // moved to Ability1.
            if (!visual.IsGamepadHighlighted())
            {
                if (BottomHudLocationHelper.IsConsumable(bottomHudLocation, out _) || BottomHudLocationHelper.IsInventoryItem(bottomHudLocation, out _))
                    comps.gamepadUIContextSystem.lastBottomHudLocation = BottomHudLocation.Ability1;
            }
        }
        
        void HandleEventOnPlayerClassChanged(EventOnPlayerClassChanged ev, bool wasQueued, Components comps)
        {
            if (ev.WorldStateChange.PlayerUnitHandle == comps.networkRo.LocalEntityHandleInWorld)
                UpdateGamepadIconAvailabilityFromCharacterClass(comps);
        }
        
        /// <summary>
        /// Icons are enabled for every class except NONE and the starter class. Nothing changes
        /// while no visual is registered.
        /// </summary>
        void UpdateGamepadIconAvailabilityFromCharacterClass(Components comps)
        {
            var visual = GetVisualSpecific();
            if (visual != null)
            {
                CharacterClassType characterClass = CharacterClassDBHelper.GetCharacterClassType(comps.networkRo.LocalEntityHandleInWorld, comps.characterClassDbRo, comps.assetLibrary);
                visual.SetGamepadIconAvailabilityFromCharacterClass(characterClass != CharacterClassType.NONE && characterClass != CharacterClassType.C06_StarterClass);
            }
        }
        
        /// <summary>
        /// Falls back to Vestige1 when no visual is registered. Otherwise the visual chooses the
        /// location.
        /// </summary>
        public BottomHudLocation GetFirstValidSwappableVestigeLocation()
        {
            var defaultSwappableLocation = BottomHudLocation.Vestige1;
            var visual = GetVisualSpecific();
            if (visual != null)
            {
                defaultSwappableLocation = visual.GetFirstValidSwappableVestigeLocation();
            }

            return defaultSwappableLocation;
        }
        
        /// <summary>
        /// Falls back to Consumable1 when no visual is registered. Otherwise the visual chooses the
        /// location.
        /// </summary>
        public BottomHudLocation GetFirstValidSwappableConsumableLocation()
        {
            var defaultSwappableLocation = BottomHudLocation.Consumable1;
            var visual = GetVisualSpecific();
            if (visual != null)
            {
                defaultSwappableLocation = visual.GetFirstValidSwappableConsumableLocation();
            }

            return defaultSwappableLocation;
        }

        
        /// <summary>
        /// Holds the references that the update, the handlers and the callbacks read. They are
        /// filled by InitInternal from the application state.
        /// </summary>
        public sealed class Components : BaseScreen<InventoryHandScreenVisual, Components>.Components
        {
            public ClientAssetDB clientAssetDb;
            public AssetLibrary assetLibrary;
            public WorldClient worldClient;
            public WorldEngine.IReadonly worldEngineRo;
            public WorldState.IReadonly worldStateRo;
            public InventoryDB.IReadonly inventoryDbRo;
            public CharacterClassDB.IReadonly characterClassDbRo;
            public GameFsmSystem.State.IReadonly gameRo;
            public TargetingSystem.State.IReadonly targetingRo;
            
            public override void InitInternal(ClientApplicationState appState, GameState gameState)
            {
                clientAssetDb = appState.ClientAssetDB;
                assetLibrary = appState.AssetLibrary;
                worldClient = appState.WorldClient;
                worldEngineRo = appState.WorldClient.GetWorldEngineRo();
                worldStateRo = appState.WorldClient.GetWorldStateRo();
                // The inventory and character-class views come from worldStateRo, so they must be
                // assigned after it.
                inventoryDbRo = worldStateRo.GetInventoryDBRo();
                characterClassDbRo = worldStateRo.GetCharacterClassDBRo();
                gameRo = appState.GetGameFsmRo();
                targetingRo = appState.GetTargetingRo();
            }
            
            public override void DeinitInternal()
            {
                worldStateRo = null;
            }
        }
    }
}
