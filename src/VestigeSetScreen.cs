/*
 * A screen that lists the local player's active vestige sets and highlights the sets tied to
 * hovered or gamepad-focused equipment. Once StandardUpdateWithVisual passes, each update rebuilds
 * the active-set list from the player's set bonus stats and refreshes the visual only when the
 * list's hash changes. It then recomputes the gamepad highlights when the bottom HUD location or
 * gamepad use changes. Last, it sets visibility and passes the swap-screen focus flags. Event
 * handlers pass hover and unhover straight to the visual, or store tutorial and sea breach state
 * in fields that later updates and outside callers read.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using LansaLix.Ares;
using LansaLix.Ares.SharedSOs;
using LansaLix.SharedDataLoader;
using LansaLix.Logging;
using LansaLix.EcsEventSystem;
using WorldHandle = LansaLix.Ares.WorldHandle;

namespace LansaLix
{
    [ScreenName(ScreenName.VestigeSet)]
    public sealed class VestigeSetScreen : BaseScreen<VestigeSetScreenVisual, VestigeSetScreen.Components>
    {
        public sealed class Components : BaseScreen<VestigeSetScreenVisual, VestigeSetScreen.Components>.Components
        {
            public WorldState.IReadonly worldStateRo;
            public UnitCombatDB.IReadonly unitCombatDbRo;
            public WorldGenerationDB.IReadonly worldGenerationDbRo;
            public InventoryDB.IReadonly inventoryDbRo;
            public ClientAssetDB clientAssetDb;
            public AssetLibrary assetLibrary;
            public GlobalGameData globalGameData;

            /// <summary>
            /// worldStateRo is fetched first because the three databases below are read from it.
            /// Global game data is loaded here if it isn't loaded yet.
            /// </summary>
            public override void InitInternal(ClientApplicationState appState, GameState gameState)
            {
                worldStateRo = appState.GetWorldClientRo().GetWorldStateRo();
                unitCombatDbRo = worldStateRo.GetUnitCombatDBRo();
                worldGenerationDbRo = worldStateRo.GetWorldGenerationDBRo();
                inventoryDbRo = worldStateRo.GetInventoryDBRo();
                clientAssetDb = appState.ClientAssetDB;
                assetLibrary = appState.AssetLibrary;
                globalGameData = assetLibrary.GetOrLoadGlobalGameData();
            }

            public override void DeinitInternal()
            {
                worldStateRo = null;
            }
        }

        protected override SystemId EventSystemId => SystemId.VestigeSetScreen;

        /// <summary>
        /// The candidate sets that stat entries are matched against. It is filled once, from global
        /// game data, when the visual is first registered.
        /// </summary>
        private readonly List<VestigeSetData> setBonusDatas = new List<VestigeSetData>();
        /// <summary>
        /// Starts at -1 and is compared against the hash of each update's sorted list; the visual
        /// is rebuilt only when the two differ.
        /// </summary>
        private int lastVestigeSetsHash = -1;
        /// <summary>
        /// Set back to -1 whenever the set list changes, so the next highlight pass can't skip the
        /// freshly rebuilt visual.
        /// </summary>
        private int lastGamepadHighlightHash = -1;

        /// <summary>
        /// Reused on every recompute: it is cleared first and then filled from the focused
        /// equipment, if any.
        /// </summary>
        private readonly List<VestigeSetData> gamepadHoveredVestigeSets = new List<VestigeSetData>();

        /// <summary>
        /// Toggled by the sea breach open and close events and read by UpdateVisibility.
        /// </summary>
        private bool isSeaBreachOpen;

        /// <summary>
        /// Chooses the screen name that GetSortScreenName returns. sortOrderChanged latches any
        /// flip until ClearSortOrderChanged is called.
        /// </summary>
        private bool sortAboveTutorialScreen;
        private bool sortOrderChanged;

        public override ScreenName GetScreenName() => ScreenName.VestigeSet;

        public override string GetVisualResourceName() => "VestigeSetScreenVisual";

        public override bool DoesBlockInteractions() => false;

        public override ScreenName GetSortScreenName()
        {
            return sortAboveTutorialScreen ? ScreenName.AboveTutorial : ScreenName.VestigeSet;
        }

        public bool GetSortOrderChanged()
        {
            return sortOrderChanged;
        }

        /// <summary>
        /// Eight event handlers are subscribed: UI and vestige hover and unhover, vestige card
        /// hover, tutorial state, and sea breach open and close.
        /// </summary>
        protected override void InitializeInternal(Components comps, IScreenOpenParams screenParams = null)
        {
            EventHandlers.Subscribe<EventHoverUI>(comps.events, HandleEventHoverUI);
            EventHandlers.Subscribe<EventUnhoverUI>(comps.events, HandleEventUnhoverUI);
            EventHandlers.Subscribe<EventHoverVestige>(comps.events, HandleEventHoverVestige);
            EventHandlers.Subscribe<EventUnhoverVestige>(comps.events, HandleEventUnhoverVestige);
            EventHandlers.Subscribe<EventHoverVestigeCard>(comps.events, HandleEventHoverVestigeCard);
            EventHandlers.Subscribe<EventOnTutorialStateChanged>(comps.events, HandleEventOnTutorialStateChanged);
            EventHandlers.Subscribe<EventOpenSeaBreachScreen>(comps.events, HandleEventOpenSeaBreachScreen);
            EventHandlers.Subscribe<EventCloseSeaBreachScreen>(comps.events, HandleEventCloseSeaBreachScreen);
        }

        protected override void OnRegisterVisual(VestigeSetScreenVisual visual, Components comps)
        {
            // The tooltip event is built inside AddCallback from its components c, using pos as
            // both positions and anchoring at the right center.
            visual.OnVestigeIconHovered = (vestigeSetState, pos) =>
            {
                AddCallback((c) =>
                {
                    var showTooltipEvent = EventHoverUI.Create(c.networkRo.LocalEntityHandleInWorld, vestigeSetState, pos, pos, anchor: TooltipAnchor.RightCenter);

                    c.events.AddEvent(showTooltipEvent);
                });
            };
            visual.OnVestigeIconUnhovered = () =>
            {
                AddCallback((c) =>
                {
                    c.events.AddEvent(EventUnhoverUI.Create());
                });
            };

            visual.Initialize(comps.networkRo.LocalEntityHandleInWorld, comps.clientAssetDb, comps.events.GetEventDB());

            // Populate setBonusDatas on first Register
            if (setBonusDatas.Count <= 0)
            {
                setBonusDatas.AddRange(comps.globalGameData.SetBonuses.SetBonusDatas);
            }
        }

        protected override void UpdateInternalWithVisual(VestigeSetScreenVisual visual, Components comps)
        {
            if (!StandardUpdateWithVisual(visual, comps))
            {
                return;
            }

            // Set updates run before highlight updates, because a changed list resets
            // lastGamepadHighlightHash. That way the highlights are re-applied in the same update.
            UpdateVestigeSetsAndVisibility(visual, comps);
            UpdateGamepadHighlightedSet(visual, comps);
            UpdateVisibility(visual, comps);
        }

        private void UpdateVestigeSetsAndVisibility(VestigeSetScreenVisual visual, Components comps)
        {
            // When the local player has no stats entry, both the list and the visual stay as they
            // were.
            if (comps.unitCombatDbRo.TryGetStatsRo(comps.networkRo.LocalEntityHandleInWorld, out StatEntryListState.IReadonly stats))
            {
                // The pooled list is returned when the method ends, through the using declaration.
                using var _ = GenericPools.GetList(out List<VestigeSetState> vestigeSetStates);

                // Gather the vestige sets that are active from the local player's stats
                foreach (var statEntry in stats.GetSetBonusStatEntriesRo())
                {
                    foreach (var vestigeSetData in setBonusDatas)
                    {
                        // Stat entries with a value of 0 or less are skipped. The break stops at
                        // the first matching set, so each stat entry adds at most one state.
                        if (statEntry.StatValue > 0 && statEntry.StatDataGuid == vestigeSetData.SetBonusStatGuid)
                        {
                            vestigeSetStates.Add(new VestigeSetState(vestigeSetData, statEntry));
                            break;
                        }
                    }
                }

                // Sorting happens before hashing, so the hash covers the order in which the list
                // is shown.
                visual.GetVestigeSetVisualData().SortVestigeSetStates(vestigeSetStates, comps.localizationRo);

                // Calculate hash for the current list of vestige sets
                var verifyHash = new VerifyHash(null, null);
                verifyHash.AdvanceList(vestigeSetStates);
                var hash = verifyHash.hash;
                if (lastVestigeSetsHash != hash)
                {
                    lastVestigeSetsHash = hash;
                    lastGamepadHighlightHash = -1; // Force update of gamepad highlights to re-set it

                    // Update the visual if the list has changed
                    visual.Set(vestigeSetStates, comps.localizationRo);
                }
            }
        }

        /// <summary>
        /// Only the bottom HUD location and the gamepad flag feed this hash. An unchanged pair
        /// returns early unless the set-list update reset the stored hash.
        /// </summary>
        private void UpdateGamepadHighlightedSet(VestigeSetScreenVisual visual, Components comps)
        {
            var bottomHudLocation = comps.gamepadUIContextSystem.GetCurrentBottomHudLocation(comps.screens);
            bool usingGamepad = comps.input.IsUsingGamepad;

            // Calculate hash to check for changes in the gamepad state
            var verifyHash = new VerifyHash(null, null);
            verifyHash.Advance((int)bottomHudLocation);
            verifyHash.Advance(usingGamepad);
            var hash = verifyHash.hash;
            if (lastGamepadHighlightHash == hash)
            {
                return;
            }

            // Update the last known gamepad highlight state
            lastGamepadHighlightHash = hash;
            gamepadHoveredVestigeSets.Clear();

            // Without a gamepad, or when the location isn't an inventory item, the visual gets an
            // empty list.
            if (usingGamepad)
            {
                if (BottomHudLocationHelper.IsInventoryItem(bottomHudLocation, out PaperdollLocationType typeLocation))
                {
                    // The bottom HUD slot type becomes a paperdoll inventory index, which is used
                    // to find what the local player has equipped there.
                    WorldHandle.Handle<WorldHandle.Inventory> inventoryState = comps.inventoryDbRo.GetInventoryStateAtLocation(comps.networkRo.LocalEntityHandleInWorld, new InventoryLocation(InventoryLocationType.Paperdoll, PaperdollLocationTypeHelper.ToLocationIndex(typeLocation)));

                    if (inventoryState.IsValid)
                    {
                        EntityHandle itemEntHandle = comps.inventoryDbRo.GetItemEntityHandle(comps.networkRo.LocalEntityHandleInWorld, inventoryState);

                        if (itemEntHandle.IsValid && InventoryDBHelper.TryGetItemData(itemEntHandle, comps.worldStateRo, comps.assetLibrary, out IItemable itemData))
                        {
                            // Only equipment contributes its vestige sets. Other item kinds leave
                            // the list empty.
                            if (itemData is EquipmentData equipmentData)
                            {
                                gamepadHoveredVestigeSets.AddRange(equipmentData.GetVestigeSetDatas());
                            }
                        }
                    }
                }
            }

            visual.HighlightGamepadVestigeSets(gamepadHoveredVestigeSets);
        }

        private void UpdateVisibility(VestigeSetScreenVisual visual, Components comps)
        {
            // Example: in a non-hub world with sea breach open and a window no larger than the 4:3
            // dimensions, the screen is hidden. Once sea breach closes it shows again.
            bool currentWorldNotHub = !comps.worldGenerationDbRo.IsCurrentWorldHub();
            bool nonConstrictedDimensions = !isSeaBreachOpen || WindowDimensionHelper.AreCurrentDimensionsGreaterThan(WindowDimensionHelper.Dimensions4_3);
            var shouldBeVisible = currentWorldNotHub && nonConstrictedDimensions;
            // SetVisible is called only when the visibility actually changes.
            if (visual.IsVisible() != shouldBeVisible)
            {
                visual.SetVisible(shouldBeVisible);
            }

            bool isSwapScreenOpen = false;
            bool isSwapScreenCardFocused = false;
            if (comps.screens.IsScreenOpenAndVisible(ScreenName.Swap, out IScreen screen))
            {
                isSwapScreenOpen = true;
                if (screen is SwapScreen swapScreen)
                {
                    if (swapScreen.GetVisual() is SwapScreenVisual swapScreenVisual)
                    {
                        Selectable selectableToCheck = swapScreenVisual.FirstGamepadSelectable;
                        // The null check stops an absent first selectable from matching a null
                        // current selection.
                        isSwapScreenCardFocused = (selectableToCheck != null) && selectableToCheck == NavigationHelper.GetCurrentSelectedSelectable();
                    }
                }
            }

            // The third flag reads the bottom HUD location again and tests whether it is an
            // inventory item.
            visual.SetGamepadStateInformation(
                isSwapScreenOpen,
                isSwapScreenCardFocused,
                BottomHudLocationHelper.IsInventoryItem(comps.gamepadUIContextSystem.GetCurrentBottomHudLocation(comps.screens), out PaperdollLocationType _)
            );
        }

        public void ClearSortOrderChanged()
        {
            sortOrderChanged = false;
        }

        private void HandleEventHoverUI(EventHoverUI ev, bool wasQueued, Components comps)
        {
            // Hovers that belong to other entities are ignored.
            if (ev.OwnerEntityHandle != comps.networkRo.LocalEntityHandleInWorld)
            {
                return;
            }

            // Like the handlers below it, this one does nothing while no visual is registered.
            VestigeSetScreenVisual visual = GetVisualSpecific();
            if (visual == null)
            {
                return;
            }

            if (ev.TryGetVestigeSetState(out VestigeSetState data))
            {
                visual.HighlightVestigeSet(data);
            }
        }

        private void HandleEventUnhoverUI(EventUnhoverUI ev, bool wasQueued, Components comps)
        {
            VestigeSetScreenVisual visual = GetVisualSpecific();
            if (visual == null)
            {
                return;
            }

            visual.UnhighlightVestigeSets();
        }

        private void HandleEventHoverVestige(EventHoverVestige ev, bool wasQueued, Components comps)
        {
            VestigeSetScreenVisual visual = GetVisualSpecific();
            if (visual == null)
            {
                return;
            }

            if (ev.ItemData is EquipmentData equipmentData)
            {
                visual.HighlightVestigeSets(equipmentData.GetVestigeSetDatas());
            }
        }

        private void HandleEventUnhoverVestige(EventUnhoverVestige ev, bool wasQueued, Components comps)
        {
            VestigeSetScreenVisual visual = GetVisualSpecific();
            if (visual == null)
            {
                return;
            }

            visual.UnhighlightVestigeSets();
        }

        private void HandleEventHoverVestigeCard(EventHoverVestigeCard ev, bool wasQueued, Components comps)
        {
            VestigeSetScreenVisual visual = GetVisualSpecific();
            if (visual == null)
            {
                return;
            }

            visual.HighlightVestigeSets(ev.EquipmentData.GetVestigeSetDatas());
        }

        private void HandleEventOnTutorialStateChanged(EventOnTutorialStateChanged ev, bool wasQueued, Components comps)
        {
            TutorialState state = ev.CurrentState;

            VestigeSetScreenVisual visual = GetVisualSpecific();
            if (visual == null)
            {
                return;
            }

            // Example: the flag was false and the tutorial now uses a modal dialog that highlights
            // the vestige set area. The visual is locked, the flag becomes true and
            // sortOrderChanged is set. The OR keeps sortOrderChanged true until it is cleared.
            bool lastSortAboveTutorialScreen = sortAboveTutorialScreen;
            if (state.UseModalDialog && state.HighlightVestigeSetArea)
            {
                sortAboveTutorialScreen = true;
                screenStateHelper.Lock(visual);
            }
            else
            {
                sortAboveTutorialScreen = false;
                screenStateHelper.Unlock(visual);
            }

            sortOrderChanged |= sortAboveTutorialScreen != lastSortAboveTutorialScreen;
        }

        private void HandleEventOpenSeaBreachScreen(EventOpenSeaBreachScreen ev, bool wasQueued, Components comps)
        {
            isSeaBreachOpen = true;
        }

        private void HandleEventCloseSeaBreachScreen(EventCloseSeaBreachScreen ev, bool wasQueued, Components comps)
        {
            isSeaBreachOpen = false;
        }
    }
}
