/*
 * Controls the trinket screen. OnRegisterVisual wires every visual callback so that its work is
 * deferred through AddCallback and runs with the screen's components. It also builds one visual
 * entry per non-work-in-progress trinket and initializes the visual. Each update recomputes the
 * favorite, unlocked and equipped flags of those entries from world state. It then hashes the
 * entries together with the player's trinket currency and pushes the list to the visual only when
 * that hash changes. Closing goes through a close event, a fade, and then events that unload the
 * scene and destroy the screen.
 */
using LansaLix.Ares;
using LansaLix.Ares.SharedSOs;
using LansaLix.EcsEventSystem;
using LansaLix.Logging;
using LansaLix.SharedDataLoader;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace LansaLix
{
    [ScreenName(ScreenName.Trinkets)]
    public sealed class TrinketsScreen : BaseScreen<TrinketsScreenVisual, TrinketsScreen.Components>
    {
        /// <summary>
        /// Keeps updates from touching the visual until OnRegisterVisual has built the entries. It
        /// is cleared again on unregister.
        /// </summary>
        private bool isInitialized;
        /// <summary>
        /// Holds -1 before the first push and after unregister, so the next update normally sends
        /// the full list to the new visual.
        /// </summary>
        private int lastHash = -1;
        /// <summary>
        /// Built once per visual registration and then changed in place on every update, so the
        /// visual may hold these same objects.
        /// </summary>
        private readonly List<TrinketVisualEntry> trinketVisualEntries = new List<TrinketVisualEntry>();
        protected override SystemId EventSystemId => SystemId.TrinketsScreen;

        public override ScreenName GetScreenName()
        {
            return ScreenName.Trinkets;
        }
        public override string GetVisualSceneToLoad()
        {
            return "Trinkets";
        }
        public override string GetVisualResourceName()
        {
            return "TrinketsScreenVisual";
        }
        public override bool ShouldDrawWorldBehind()
        {
            return false;
        }
 

        protected override LoadingScreen.DisplayParams GetFadeTransitionParams()
        {
            return DefaultFullScreenFadeTransition;
        }

        protected override void InitializeInternal(Components comps, IScreenOpenParams screenParams = null)
        {
            // Closing is requested through this event, which the screen's own close button also
            // raises.
            EventHandlers.Subscribe<EventCloseTrinketsScreen>(comps.events, HandleEventCloseTrinketsScreen);
            screenStateHelper.CheckCloseScreen();
        }

        protected override void OnRegisterVisual(TrinketsScreenVisual visual, Components comps)
        {
            // Each handler captures its arguments and hands the real work to AddCallback, which
            // receives the components used to send world commands and events.
            visual.OnFavoriteButtonSelected = (TrinketData trinketData) =>
            {
                AddCallback((d) =>
                {
                    EntityHandle playerHandle = d.networkRo.LocalEntityHandleInWorld;
                    // Without a local player entity in the world, the toggle is dropped.
                    if (playerHandle.IsInvalid)
                    {
                        return;
                    }
                    var command = new WorldCommandToggleTrinketFavorited(
                        playerHandle, trinketData);
                    d.worldClient.BufferWorldCommand(command);
                });
            };

            visual.OnActionButtonPressed = (TrinketData trinketData) =>
            {
                AddCallback((f) =>
                {
                    EntityHandle playerHandle = f.networkRo.LocalEntityHandleInWorld;
                    if (playerHandle.IsInvalid)
                    {
                        return;
                    }
                    var inventoryDbRo = f.worldStateRo.GetInventoryDBRo();
                    // Nothing happens when the player's class id cannot be found, because the
                    // equipped lookup below is keyed by class.
                    if (f.worldStateRo.GetCharacterClassDBRo().TryGetCharacterClassDataId(
                        playerHandle,
                        out var classId))
                    {
                        // Three outcomes: a locked trinket opens a purchase dialog, an equipped
                        // one is unequipped, and any other one is equipped.
                        if (!inventoryDbRo.GetTrinketIsUnlocked(playerHandle, trinketData.Guid))
                        {
                            // If the player doesn't have it already, ask if they want to purchase.
                            var simpleDialogParams = new SimpleDialogScreenVisual.OpenParams
                            {
                                titleDialogType = DialogType.Trinkets_PurchaseConfirmation,
                                button1Callback = (() =>
                                {
                                    // Confirmation defers again and fetches the current visual,
                                    // since the captured one may no longer be registered when the
                                    // dialog closes.
                                    AddCallback((a) =>
                                    {
                                        TrinketsScreenVisual currentVisual = GetVisualSpecific();
                                        if (currentVisual != null)
                                        {
                                            currentVisual.OnAudioRequested?.Invoke(currentVisual.UnlockAudio);
                                        }
                                        var command = new WorldCommandPurchaseTrinket(playerHandle, trinketData);
                                        a.worldClient.BufferWorldCommand(command);
                                    });
                                }),
                                button1Option = DialogOptionType.Yes,
                                button2Callback = (() => { }),
                                button2Option = DialogOptionType.No,
                                escapeHotkeyAction = SimpleDialogScreenVisual.EscapeHotkeyAction.Button2
                            };
                            f.events.AddEvent(EventScreenOpen.Create(ScreenName.GeneralDialog, simpleDialogParams));
                        }
                        else if (inventoryDbRo.TryGetTrinketIsEquipped(
                            playerHandle,
                            classId,
                            trinketData.Guid,
                            out var isEquipped) && isEquipped)
                        {
                            // If it's already equipped, we can unequip it.
                            visual.OnAudioRequested?.Invoke(visual.UnequipAudio);
                            // The equipped set is replaced with an empty one, which clears every
                            // trinket equipped for the class, not only this one.
                            var unequipCommand = new WorldCommandSetEquippedTrinkets(
                                    playerHandle,
                                    Array.Empty<TrinketData>());
                            f.worldClient.BufferWorldCommand(unequipCommand);
                        }
                        else
                        {
                            // If it's not equipped already, we can equip it.
                            visual.OnAudioRequested?.Invoke(visual.EquipAudio);
                            // Equipping replaces the whole equipped set with this single trinket,
                            // so through this path one trinket at most is equipped.
                            var equipCommand = new WorldCommandSetEquippedTrinkets(
                                    playerHandle,
                                    new List<TrinketData> { trinketData });
                            f.worldClient.BufferWorldCommand(equipCommand);
                        }
                    }
                });
            };

            visual.OnFilterTypeChanged = (TrinketsScreenVisual.FilterType filterType) =>
            {
                AddCallback((o) =>
                {
                    visual.OnUpdateFilterType(
                        filterType,
                        o.worldStateRo,
                        o.assetLibrary);
                });
            };

            visual.OnKeyTooltipHovered = (string title, string description, Vector3 pos) =>
            {
                AddCallback((p) =>
                {
                    // The hover position is passed for both anchor points, with the tooltip
                    // anchored at its left top.
                    p.events.AddEvent(EventHoverUI.Create(
                        p.networkRo.LocalEntityHandleInWorld,
                        title,
                        description,
                        null,
                        pos,
                        pos,
                        TooltipAnchor.LeftTop));
                });
            };
            visual.OnKeyTooltipUnhovered = () =>
            {
                AddCallback((q) =>
                {
                    q.events.AddEvent(EventUnhoverUI.Create());
                });
            };

            visual.OnCloseButtonPressed = () =>
            {
                AddCallback((r) =>
                {
                    r.events.AddEvent(EventCloseTrinketsScreen.Create());
                });
            };

            visual.OnCardHovered = (CardUI card) =>
            {
                AddCallback((Components s) =>
                {
                    EntityHandle playerHandle = s.networkRo.LocalEntityHandleInWorld;
                    // A card may yield no hover event, in which case no tooltip is raised.
                    EventHoverUI eventHoverUI = card.CreateHelperHoverEvent(playerHandle, s.worldStateRo.GetStatusEffectDBRo());
                    if (eventHoverUI != null)
                    {
                        s.events.AddEvent(eventHoverUI);
                    }
                });
            };
            visual.OnCardUnhovered = () =>
            {
                AddCallback((t) =>
                {
                    t.events.AddEvent(EventUnhoverUI.Create());
                });
            };

            visual.OnTrinketGamepadSelected = (TrinketSelectionUI ui, GameUIButton unlockButton) =>
            {
                AddCallback((u) =>
                {
                    // In gamepad UI mode, with an entry present, selecting acts as the action
                    // button. Without an entry or in another mode, the trinket is only focused,
                    // and that can pass a null entry.
                    if (ui.Entry != null && u.gamepadUIContextSystem.Mode == GamepadUIContextSystem.Mode.UI)
                    {
                        // The action runs only while the unlock button is enabled, so a disabled
                        // button makes the selection do nothing.
                        if (unlockButton.State == GameUIButton.StateType.Enabled)
                        {
                            // This calls the action handler set above, which defers its own work
                            // once more.
                            visual.OnActionButtonPressed?.Invoke(ui.Entry.trinketData);
                        }
                    }
                    else
                    {
                        visual.FocusTrinket(ui.Entry, u.worldStateRo, u.assetLibrary);
                    }
                });
            };

            visual.OnTrinketGamepadNavEnter = (TrinketSelectionUI ui) =>
            {
                AddCallback((v) =>
                {
                    visual.FocusTrinket(ui.Entry, v.worldStateRo, v.assetLibrary);
                });
            };

            visual.OnAudioRequested = (FMODUnity.EventReference audioRef) =>
            {
                AddCallback(w =>
                {
                    w.events.AddEvent(EventPlaySound.Create(audioRef));
                });
            };

            trinketVisualEntries.Clear();
            // Work-in-progress trinkets are left out, so they never get an entry on this screen.
            foreach (TrinketData trinketData in comps.assetLibrary.GetDataList<TrinketData>())
            {
                if (trinketData.IsWorkInProgress)
                {
                    continue;
                }
                trinketVisualEntries.Add(new TrinketVisualEntry(trinketData));
            }

            // The visual is initialized after the entries are built. The list itself reaches the
            // visual only on the first update that passes the hash check.
            visual.Initialize(comps.networkRo.LocalEntityHandle, comps.clientAssetDb, comps.events.GetEventDB(), comps.localizationRo);

            // Set last so no update reads the entries before they are complete.
            isInitialized = true;

            // Registers the screen as a gamepad UI layer. The close handler removes it again.
            comps.events.AddEvent(EventGamepadUILayerAdded.Create(GetScreenName()));
        }
        protected override void OnUnRegisterVisual(Components comps)
        {
            // Resetting both fields makes the next registration rebuild the entries and force a
            // full push.
            this.isInitialized = false;
            lastHash = -1;
        }
        protected override void UpdateInternalWithVisual(TrinketsScreenVisual visual, Components comps)
        {
            // Nothing further happens when the base update reports that it should stop.
            if (!StandardUpdateWithVisual(visual, comps))
            {
                return;
            }

            if (!isInitialized)
            {
                return;
            }

            // Both lists are borrowed from a pool and returned when the using blocks end, so they
            // must not be kept past this update.
            using (var unlockedDisposable = GenericPools.GetList(out List<TrinketData> unlockedTrinketDatas))
            using (var equippedDisposable = GenericPools.GetList(out List<TrinketData> equippedTrinketDatas))
            {
                EntityHandle playerHandle = comps.networkRo.LocalEntityHandleInWorld;
                // The currency amount is hashed below, so a change in balance alone also refreshes
                // the visual.
                long playerPlatinum = comps.worldStateRo.GetInventoryDBRo().GetCurrencyAmount(
                    playerHandle,
                    CurrencyType.Trinket);

                // Cache list of unlocked and equipped trinkets.
                TrinketsHelper.TryGetPlayerUnlockedTrinkets(playerHandle, unlockedTrinketDatas, comps.worldStateRo, comps.assetLibrary);
                TrinketsHelper.TryGetPlayerEquippedTrinketsForCurrentClass(playerHandle, equippedTrinketDatas, comps.worldStateRo, comps.assetLibrary);

                // Recompute the visual entry state.
                foreach (TrinketVisualEntry entry in trinketVisualEntries)
                {
                    // An entry counts as favorited only when the lookup succeeds and reports true.
                    // A failed lookup clears the flag.
                    entry.isFavorite = comps.worldStateRo.GetInventoryDBRo().TryGetTrinketIsFavorited(
                        playerHandle,
                        entry.trinketData.Guid,
                        out var isFavorite) && isFavorite;
                    // Membership is tested with List.Contains, which uses TrinketData's equality
                    // against the lists gathered above.
                    entry.isUnlocked = unlockedTrinketDatas.Contains(entry.trinketData);

                    entry.isEquipped = equippedTrinketDatas.Contains(entry.trinketData);
                }

                // Compute a hash to see if we need to fully update.
                VerifyHash hasher = new VerifyHash(null);
                // Entries and currency are folded into one hash. When it differs from the last
                // pushed value, the list and currency are sent; otherwise the visual is left
                // unchanged.
                hasher.AdvanceList(trinketVisualEntries);
                hasher.Advance(playerPlatinum);
                int newHash = hasher.hash;
                if (lastHash != newHash)
                {
                    lastHash = newHash;

                    // The source list is handed over before Set, which receives only the currency
                    // and lookup sources.
                    visual.SetSrcList(trinketVisualEntries, comps.worldStateRo, comps.assetLibrary);
                    visual.Set(playerPlatinum, comps.worldStateRo, comps.assetLibrary);
                }
            }
        }

        private void HandleEventCloseTrinketsScreen(EventCloseTrinketsScreen ev, bool wasQueued, Components comps)
        {
            // The fade runs first. Once it reaches the closing callback, the scene is unloaded,
            // the screen destroyed, the gamepad layer removed and any open tooltip hidden.
            DoFadeTransitionToCloseScreen(comps, (a) =>
            {
                a.events.AddEvent(EventUnloadScene.Create(GetVisualSceneToLoad()));
                a.events.AddEvent(EventScreenDestroy.Create(GetScreenName()));
                a.events.AddEvent(EventGamepadUILayerRemoved.Create());
                a.events.AddEvent(EventUnhoverUI.Create());
            });
        }

        public sealed class Components : BaseScreen<TrinketsScreenVisual, Components>.Components
        {
            public AssetLibrary assetLibrary;
            public ClientAssetDB clientAssetDb;

            public LansaLix.Ares.WorldState.IReadonly worldStateRo;
            public WorldClient worldClient;
            public override void InitInternal(ClientApplicationState appState, GameState gameState)
            {
                // References are taken from the application state when the components initialize.
                // The callbacks and updates above read them from here.
                assetLibrary = appState.GetAssetLibrary();
                clientAssetDb = appState.ClientAssetDB;
                worldStateRo = appState.GetWorldClientRo().GetWorldStateRo();
                worldClient = appState.WorldClient;
            }
            public override void DeinitInternal()
            {
                // Only the world state reference is cleared on deinit. The other references stay
                // set.
                worldStateRo = null;
            }
        }
    }
}
