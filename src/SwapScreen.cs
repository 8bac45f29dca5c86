/*
 * Drives the swap screen for the local player: it fills and shows its visual when an open-swap
 * event carries ability or equipment data, or when a vestige modification starts, and hides it on
 * a close event. Input from the visual comes in through delegates, which are queued with
 * AddCallback and turned into hover, unhover, cancel and close events. The open, close, pickup and
 * vestige handlers share the pending item handle, the last vestige hash and the IsClosing and
 * RequiresModificationTaken flags. Handlers are subscribed in InitializeInternal. The visual's
 * delegates are wired in OnRegisterVisual before the visual is initialized.
 */
using System;
using LansaLix.Ares;
using LansaLix.Ares.SharedSOs;
using LansaLix.EcsEventSystem;
using LansaLix.Logging;
using LansaLix.SharedDataLoader;
using UnityEngine;
using UnityEngine.Localization.Settings;
using WorldHandle = LansaLix.Ares.WorldHandle;

namespace LansaLix
{
    [ScreenName(ScreenName.Swap)]
    public sealed class SwapScreen : BaseScreen<SwapScreenVisual, SwapScreen.Components>
    {
        // --------------------------------------------------------------
        // Nested types
        // --------------------------------------------------------------

        public enum SwapScreenType
        {
            /// <summary>
            /// None is set on close, Ability when the open event carries ability data, Consumable
            /// for WorldItem equipment, and Vestige for any other equipment type.
            /// </summary>
            None,
            Ability,
            Consumable,
            Vestige,
        }

        /// <summary>
        /// Read-only world, inventory, equipment and status effect views, plus asset sources, taken
        /// from the application state when the screen's components are initialized.
        /// </summary>
        public sealed class Components : BaseScreen<SwapScreenVisual, SwapScreen.Components>.Components
        {
            public ClientAssetDB clientAssetDb;
            public WorldEngine.IReadonly worldEngineRo;
            public WorldState.IReadonly worldStateRo;
            public InventoryDB.IReadonly inventoryDbRo;
            public EquipmentDB.IReadonly equipmentDbRo;
            public StatusEffectDB.IReadonly statusEffectDbRo;
            public AssetLibrary assetLibrary;

            /// <summary>
            /// The inventory, equipment and status effect views are read from the world state view,
            /// so that view must be fetched before them.
            /// </summary>
            public override void InitInternal(ClientApplicationState appState, GameState gameState)
            {
                this.clientAssetDb = appState.ClientAssetDB;
                this.worldEngineRo = appState.WorldClient.GetWorldEngineRo();
                this.worldStateRo = appState.WorldClient.GetWorldStateRo();
                this.inventoryDbRo = this.worldStateRo.GetInventoryDBRo();
                this.equipmentDbRo = this.worldStateRo.GetEquipmentDBRo();
                this.statusEffectDbRo = this.worldStateRo.GetStatusEffectDBRo();
                this.assetLibrary = appState.AssetLibrary;
            }

            /// <summary>
            /// Clears the world state and its derived views; the asset DB, world engine view and
            /// asset library references are kept.
            /// </summary>
            public override void DeinitInternal()
            {
                this.worldStateRo = null;
                this.inventoryDbRo = null;
                this.equipmentDbRo = null;
                this.statusEffectDbRo = null;
            }
        }

        // --------------------------------------------------------------
        // Fields
        // --------------------------------------------------------------

        public SwapScreenType SwapType;

        /// <summary>
        /// Hash of the last vestige modification change that opened the screen; -1 means none, so
        /// any new event opens it.
        /// </summary>
        int lastVestigeActionHash = -1;
        /// <summary>
        /// Loot entity whose swap is pending; invalid when there is none. It is cancelled on close
        /// and matched against completed pickups.
        /// </summary>
        EntityHandle itemToSwapHandle = EntityHandle.InvalidEntity;

        // --------------------------------------------------------------
        // Abstract overrides
        // --------------------------------------------------------------

        protected override SystemId EventSystemId => SystemId.EquipmentSwapScreen;

        public override ScreenName GetScreenName()
        {
            return ScreenName.Swap;
        }

        public override string GetVisualResourceName()
        {
            return "SwapScreenVisual";
        }

        // --------------------------------------------------------------
        // Public methods
        // --------------------------------------------------------------

        public override bool DoesBlockInteractions()
        {
            // Blocks only while open and the visual is tweening, playing a video or opening, and
            // not while the outro video plays. For example, open with IsVideoPlaying and
            // IsOutroVideoPlaying both true gives false.
            SwapScreenVisual screen = GetVisualSpecific();
            if (this.IsOpen() && screen != null && (screen.IsTweenableActive || screen.IsVideoPlaying || screen.IsScreenOpening))
            {
                return !screen.IsOutroVideoPlaying;
            }

            return false;
        }

        /// <summary>
        /// Set false by each open handler and true by the close handler.
        /// </summary>
        public bool IsClosing { get; private set; }

        /// <summary>
        /// Copied from the vestige modification change; a normal swap open resets it to false.
        /// </summary>
        public bool RequiresModificationTaken { get; private set; }

        // --------------------------------------------------------------
        // Private methods
        // --------------------------------------------------------------

        protected override void InitializeInternal(Components comps, IScreenOpenParams screenParams = null)
        {
            // The handlers receive the Components passed by the event system, so they read world
            // state from comps and not from fields.
            EventHandlers.Subscribe(comps.events, new EventHandlers<Components>.HandlerDelegate<EventOpenSwapScreen>(this.HandleEventOpenSwapScreen));
            EventHandlers.Subscribe(comps.events, new EventHandlers<Components>.HandlerDelegate<EventCloseSwapScreen>(this.HandleEventCloseSwapScreen));
            EventHandlers.Subscribe(comps.events, new EventHandlers<Components>.HandlerDelegate<EventOnPickUpLootCompleted>(this.HandleEventOnPickUpLootCompleted));
            EventHandlers.Subscribe(comps.events, new EventHandlers<Components>.HandlerDelegate<EventOnVestigeModificationStarted>(this.HandleEventOnVestigeModificationStarted));
            EventHandlers.Subscribe(comps.events, new EventHandlers<Components>.HandlerDelegate<EventOnCurrentLanguageChanged>(this.HandleEventOnCurrentLanguageChanged));
            screenStateHelper.SetMustClose();
        }

        protected override void OnRegisterVisual(SwapScreenVisual visual, Components comps)
        {
            // Sends the cancel here, then closes with SwapCanceled false. The close handler then
            // skips its own cancel branch, so the pending swap is cancelled once.
            visual.OnCloseScreenInput = delegate
            {
                this.AddCallback(delegate(Components a)
                {
                    if (this.itemToSwapHandle.IsValid)
                    {
                        a.events.AddEvent(EventCancelSwap.Create(a.networkRo.LocalEntityHandleInWorld, this.itemToSwapHandle));
                    }
                    a.events.AddEvent(EventCloseSwapScreen.Create(a.networkRo.LocalEntityHandleInWorld, false));
                });
            };

            // Tooltip for a vestige set, placed at the card's left or right tooltip position and
            // anchored top-right.
            visual.OnVestigeIconHovered = delegate(VestigeSetState set, CardUI card)
            {
                this.AddCallback(delegate(Components b)
                {
                    b.events.AddEvent(EventHoverUI.Create(b.networkRo.LocalEntityHandleInWorld, set, card.LeftTooltipPos, card.RightTooltipPos, TooltipAnchor.RightTop));
                });
            };

            // Unhovers only when no card screen exists or nothing on it is hovered, so a tooltip
            // stays while the pointer is over the card screen.
            visual.OnVestigeIconUnhovered = delegate
            {
                this.AddCallback(delegate(Components c)
                {
                    CardScreen screen = c.screens.FindScreen(ScreenName.Card, false) as CardScreen;
                    if (screen != null)
                    {
                        if (!screen.IsAnyElementHovered)
                        {
                            c.events.AddEvent(EventUnhoverUI.Create());
                        }
                    }
                    else
                    {
                        c.events.AddEvent(EventUnhoverUI.Create());
                    }
                });
            };

            // The helper hover event can be null, so it is added only when present; equipment
            // cards also raise a vestige card hover.
            visual.OnCardHovered = delegate(CardUI card)
            {
                this.AddCallback(delegate(Components d)
                {
                    EventHoverUI element = card.CreateHelperHoverEvent(d.networkRo.LocalEntityHandleInWorld, d.statusEffectDbRo);
                    if (element != null)
                    {
                        d.events.AddEvent(element);
                    }

                    EquipmentData eData = card.ItemData as EquipmentData;
                    if (eData != null)
                    {
                        d.events.AddEvent(EventHoverVestigeCard.Create(eData));
                    }
                });
            };

            // Same rule as the vestige icon unhover: keep the tooltip while any card screen
            // element is hovered.
            visual.OnCardUnhovered = delegate
            {
                this.AddCallback(delegate(Components e)
                {
                    CardScreen screen = e.screens.FindScreen(ScreenName.Card, false) as CardScreen;
                    if (screen != null)
                    {
                        if (!screen.IsAnyElementHovered)
                        {
                            e.events.AddEvent(EventUnhoverUI.Create());
                        }
                    }
                    else
                    {
                        e.events.AddEvent(EventUnhoverUI.Create());
                    }
                });
            };
            // Runs after every delegate is assigned, and clears the vestige hash so the first
            // modification event after registration always opens.
            visual.Initialize(comps.clientAssetDb, comps.events.GetEventDB(), comps.localizationRo);
            this.lastVestigeActionHash = -1;
        }

        protected override bool UseStandardUpdateWithVisual { get { return true; } }

        /// <summary>
        /// Returns null when no visual is registered; GetItemCard below works the same way.
        /// </summary>
        public CardUI GetAbilityCard()
        {
            SwapScreenVisual screen = GetVisualSpecific();
            CardUI card = null;
            if (screen != null)
            {
                card = screen.GetAbilityCardUI();
            }
            return card;
        }

        public CardUI GetItemCard()
        {
            SwapScreenVisual screen = GetVisualSpecific();
            CardUI card = null;
            if (screen != null)
            {
                card = screen.GetItemCardUI();
            }
            return card;
        }

        /// <summary>
        /// Opens only for the local player: events with an invalid local handle or another player's
        /// handle are dropped. Ability data is checked first, so it wins when both kinds are
        /// present.
        /// </summary>
        void HandleEventOpenSwapScreen(EventOpenSwapScreen ev, bool wasQueued, Components comps)
        {
            SwapScreenVisual screen = GetVisualSpecific();
            if (screen != null)
            {
                EntityHandle playerHandle = comps.networkRo.LocalEntityHandleInWorld;
                if (playerHandle.IsInvalid)
                {
                    return;
                }

                // ignore trying to open the swap screen on another player whilst in a coop game!
                if (ev.PlayerEntityHandle != playerHandle)
                {
                    return;
                }

                this.IsClosing = false;
                this.RequiresModificationTaken = false;

                this.itemToSwapHandle = ev.ItemEntityHandle;

                AbilityData abilityData = ev.AbilityData;
                EquipmentData equipmentData = ev.EquipmentData;

                if (abilityData != null)
                {
                    SwapType = SwapScreenType.Ability;
                    // The pooled localization context is returned when the using block ends, so
                    // Set has to use it within the block.
                    using (AbilityDataLocalizationContext.GetFromPool(abilityData, WorldHandle.Handle<WorldHandle.AbilityInUse>.Invalid, playerHandle, playerHandle, DamagePreviewType.AbilityData, comps.worldStateRo, comps.localizationRo, comps.assetLibrary, out AbilityDataLocalizationContext abilityDataContext))
                    {
                        screen.Set(playerHandle, abilityData, abilityDataContext);
                    }
                }
                else if (equipmentData != null)
                {
                    // Example: an EquipmentType of WorldItem gives Consumable; any other type
                    // gives Vestige.
                    SwapType = (equipmentData.EquipmentType != EquipmentType.WorldItem) ? SwapScreenType.Vestige : SwapScreenType.Consumable;

                    using (EquipmentDataLocalizationContext.GetFromPool(playerHandle, equipmentData, ev.ItemEntityHandle, DamagePreviewType.EquipmentData, comps.worldStateRo, comps.assetLibrary, out EquipmentDataLocalizationContext equipmentDataContext))
                    {
                        screen.Set(playerHandle, equipmentData, ev.ItemEntityHandle, comps.worldEngineRo, comps.worldStateRo, comps.assetLibrary, equipmentDataContext);
                    }
                }

                comps.events.AddEvent(EventPlaySound.Create(screen.OnOpenScreenSfx));
                screen.SetVisible(true);
            }

            // Sent even when no visual is registered.
            comps.events.AddEvent(EventGamepadRequestDefaultLayerAdded.Create());
        }

        /// <summary>
        /// The player check runs only when a visual exists. Without one, the hash reset and the
        /// trailing events below still happen.
        /// </summary>
        void HandleEventCloseSwapScreen(EventCloseSwapScreen ev, bool wasQueued, Components comps)
        {
            SwapScreenVisual screen = GetVisualSpecific();
            if (screen != null)
            {
                if (comps.networkRo.LocalEntityHandleInWorld != ev.PlayerEntityHandle)
                {
                    return;
                }

                this.SwapType = SwapScreenType.None;

                // only cancel the pending swap if the swap has been canceled
                if (ev.SwapCanceled && this.itemToSwapHandle.IsValid)
                {
                    comps.events.AddEvent(EventCancelSwap.Create(comps.networkRo.LocalEntityHandleInWorld, this.itemToSwapHandle));
                }
                this.itemToSwapHandle = EntityHandle.InvalidEntity;
                this.IsClosing = true;
                screen.Clear();

                // Locked only after Clear, so the visual is emptied before the lock.
                screenStateHelper.Lock(screen);
                comps.events.AddEvent(EventPlaySound.Create(screen.OnCloseScreenSfx));
            }

            // Reset so the next vestige modification opens the screen even if its hash matches the
            // last one.
            this.lastVestigeActionHash = -1;

            // Removes the gamepad layer, clears any tooltip and closes the card screen whichever
            // path closed the swap screen.
            comps.events.AddEvent(EventGamepadUILayerRemoved.Create());
            comps.events.AddEvent(EventUnhoverUI.Create());
            comps.events.AddEvent(EventCloseCardScreen.Create());
        }

        /// <summary>
        /// Closes the screen once the local player's pending item is actually picked up. Only real,
        /// not predicted, flow types count, and other loot handles are ignored.
        /// </summary>
        void HandleEventOnPickUpLootCompleted(EventOnPickUpLootCompleted ev, bool wasQueued, Components comps)
        {
            if (ev.WorldStateChange.PlayerEntHandle != comps.networkRo.LocalEntityHandleInWorld)
            {
                return;
            }

            if (!ev.PredictionFlowType.IsRealAny())
            {
                return;
            }

            if (ev.WorldStateChange.LootEntHandle != this.itemToSwapHandle)
            {
                return;
            }

            SwapScreenVisual screen = GetVisualSpecific();
            // A missing visual does not stop the close event; only an existing but hidden visual
            // does.
            if (screen != null && screen.IsVisible() == false)
            {
                return;
            }

            comps.events.AddEvent(EventCloseSwapScreen.Create(comps.networkRo.LocalEntityHandleInWorld, false));
        }

        /// <summary>
        /// Opens the screen for a vestige add or remove started by the local player. Any pending
        /// item swap is dropped first.
        /// </summary>
        void HandleEventOnVestigeModificationStarted(EventOnVestigeModificationStarted ev, bool wasQueued, Components comps)
        {
            SwapScreenVisual screen = GetVisualSpecific();
            if (screen == null)
            {
                return;
            }

            EntityHandle playerHandle = comps.networkRo.LocalEntityHandleInWorld;
            if (playerHandle.IsInvalid)
            {
                return;
            }

            WorldStateChangeVestigeModificationStarted worldStateChange = ev.WorldStateChange;
            if (worldStateChange.EntityHandle != playerHandle)
            {
                return;
            }

            // remove any pending on item swap if we are getting a vestige modification started event
            this.itemToSwapHandle = EntityHandle.InvalidEntity;

            // some events can be sent twice!
            VerifyHash settingsHash = new VerifyHash(null, null);
            // The hash covers the whole world state change, so a repeated change gives the same
            // value and is ignored below.
            settingsHash.Advance(ev.WorldStateChange);
            int gainReliefSettingsHash = settingsHash.hash;

            // Do not open a second time during vestige adding or removal
            if (this.lastVestigeActionHash == gainReliefSettingsHash)
            {
                return;
            }
            // Stored before the screen is shown, so a repeat arriving later in the same flow
            // returns early.
            this.lastVestigeActionHash = gainReliefSettingsHash;

            this.IsClosing = false;
            this.RequiresModificationTaken = worldStateChange.RequireModificationTaken;

            // Given the currently selected locale, so its text is in the active language.
            screen.Set(worldStateChange.VestigeModificationType, worldStateChange.RequireModificationTaken, LocalizationSettings.SelectedLocale);

            comps.events.AddEvent(EventPlaySound.Create(screen.OnOpenScreenSfx));
            screen.SetVisible(true);
        }

        /// <summary>
        /// Passes the new selected locale to the visual, if any, so shown text can be refreshed
        /// while it stays open.
        /// </summary>
        private void HandleEventOnCurrentLanguageChanged(EventOnCurrentLanguageChanged ev, bool wasQueued, Components comps)
        {
            SwapScreenVisual screen = GetVisualSpecific();
            if (screen != null)
            {
                screen.SetCurrentLanguage(LocalizationSettings.SelectedLocale);
            }
        }
    }
}
