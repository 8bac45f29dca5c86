/*
 * Keeps the overhead UI layer (unit, totem, pickup, loot and interactable overhead UIs, chatter
 * bubbles, hover and proximity nameplates) in step with world and app state. InitializeInternal
 * subscribes a handler per event type on comps.events, and UpdateInternalWithVisual dispatches
 * them through EventHandlers.HandleEvents only once the local player has a valid world entity,
 * then asks the visual to poll per-frame visibilities. Most handlers fetch the visual, return if
 * it is missing, and then either find-or-allocate an overhead UI for an entity handle or clear an
 * existing one. Interactables go through UpdateInteractableOverheadComponents, which refreshes six
 * kinds of display when the local player can interact in the current state and clears all six when
 * it cannot. Hover and proximity handlers share GetEntityNameplateInformation to decide whether a
 * nameplate shows and what it says, while isPlayerTurn and releaseAllDisplaysNextTick carry state
 * from handlers to the next update.
 */
using System;
using System.Collections.Generic;
using LansaLix.Ares;
using LansaLix.EcsEventSystem;
using LansaLix.Ares.SharedSOs;
using LansaLix.Ares.SharedSOs.WorldGen;
using LansaLix.Ares.WorldGenRuntime;
using LansaLix.SharedDataLoader;
using UnityEngine.Localization;

namespace LansaLix
{
    /// <summary>
    /// Screen whose logic side owns no UI objects itself; it drives an OverheadScreenVisual that
    /// may not exist yet, which is why nearly every handler calls GetVisualSpecific and returns
    /// early on null.
    /// </summary>
    [ScreenName(ScreenName.Overhead)]
    public sealed class OverheadScreen : BaseScreen<OverheadScreenVisual, OverheadScreen.Components>
    {
        // Is it the player's combat turn?
        bool isPlayerTurn;
        // Whether or not to release all Screen Displays this frame
        bool releaseAllDisplaysNextTick;
		
        /// <summary>
        /// Ties this screen to the OverheadScreen event system id expected by the base screen.
        /// </summary>
        protected override SystemId EventSystemId
        {
            get { return SystemId.OverheadScreen; }
        }

        /// <summary>
        /// Bundle of world, database and app-state handles handed to every handler as its comps
        /// argument; InitInternal fills it from the application state and game state.
        /// </summary>
        public sealed class Components : BaseScreen<OverheadScreenVisual, OverheadScreen.Components>.Components
        {
            /// <summary>
            /// Used by the proximity handler to find an entity's transform viewer, and handed to
            /// the visual in OnRegisterVisual.
            /// </summary>
            public AppViewersDB viewers;
            
            // Totems
            public ClientTotemState.IReadOnly clientTotemStateRo;

            public ClientAssetDB clientAssetDb;
            
            // World
            public WorldState.IReadonly worldStateRo;
            /// <summary>
            /// Resolves guid strings to data assets (UnitData, TotemData, InteractableData, Chunk
            /// and so on); almost every name-key lookup in this class goes through it.
            /// </summary>
            public AssetLibrary assetLibrary;
            public GlobalGameData globalGameData;
            /// <summary>
            /// Supplies the world controllers whose CanInteract flag gates totem, loot, pickup and
            /// interactable nameplates.
            /// </summary>
            public CreateUnityEntitiesSystem.State unityEntities;
            
            // Targeting
            public TargetingSystem.State.IReadonly targetingRo;
            // Intent
            public AIIntentUISystem.State.IReadonly aiIntentUISystem;
            
            // DBs
            public WorldEngine.IReadonly worldEngineRo;
            /// <summary>
            /// Read-only database views, all taken from worldStateRo in InitInternal.
            /// </summary>
            public EntityDB.IReadonly entityDbRo;
            public TotemDB.IReadonly totemDbRo;
            public InteractableDB.IReadonly interactableDbRo;
            public PickupDB.IReadonly pickupDbRo;
            public LootDB.IReadonly lootDbRo;
            public ScriptableObjectDB.IReadonly scriptableObjectDbRo;
            public StatusEffectDB.IReadonly statusEffectDbRo;
            public UnitCombatDB.IReadonly unitCombatDbRo;
            public CombatZoneDB.IReadonly combatZoneDbRo;
            /// <summary>
            /// Passed straight to the visual's per-frame visibility update rather than read by any
            /// handler here.
            /// </summary>
            public CombatPreviewSystem.State.IReadonly combatPredictionSystem;
            
            public ClientUnitState.IReadOnly clientUnitStateRo;
            public PartySystem.State.IReadonly partySystemStateRo;
            public InteractableSystem.State.IReadonly interactableSystemStateRo;

            /// <summary>
            /// Copies references out of the app state. Order matters in two places: assetLibrary
            /// must be assigned before GetOrLoadGlobalGameData is called on it, and worldStateRo
            /// must be assigned before the per-database views are pulled from it.
            /// </summary>
            public override void InitInternal(ClientApplicationState appState, GameState gameState)
            {
                viewers = appState.AppViewersDB;
                clientTotemStateRo = appState.EventOrchestration.ClientTotemStateRo;
                clientAssetDb = appState.ClientAssetDB;
            
                worldStateRo = appState.WorldClient.GetWorldStateRo();
                assetLibrary = appState.AssetLibrary;
                globalGameData = assetLibrary.GetOrLoadGlobalGameData();
                unityEntities = appState.UnityEntities;
                
                targetingRo = appState.GetTargetingRo();
                aiIntentUISystem = appState.GetAIIntentSystemRo();
                
                // The world engine view comes from the world client rather than from worldStateRo;
                // it is only used by the loot visibility filter.
                worldEngineRo = appState.WorldClient.GetWorldEngineRo();
                entityDbRo = worldStateRo.GetEntityDBRo();
                totemDbRo = worldStateRo.GetTotemDBRo();
                interactableDbRo = worldStateRo.GetInteractableDBRo();
                pickupDbRo = worldStateRo.GetPickupDBRo();
                lootDbRo = worldStateRo.GetLootDBRo();
                scriptableObjectDbRo = worldStateRo.GetScriptableObjectDBRo();
                statusEffectDbRo = worldStateRo.GetStatusEffectDBRo();
                unitCombatDbRo = worldStateRo.GetUnitCombatDBRo();
                combatZoneDbRo = worldStateRo.GetCombatZoneDBRo();
                combatPredictionSystem = appState.GetCombatPreviewSystemStateRo();
                clientUnitStateRo = appState.EventOrchestration.ClientUnitStateRo;
                partySystemStateRo = appState.GetPartyRo();
                interactableSystemStateRo = appState.GetInteractablesRo();
            }
            
            /// <summary>
            /// Drops the world state and the databases derived from it; app-level handles such as
            /// viewers, assetLibrary and the system state views keep their references.
            /// </summary>
            public override void DeinitInternal()
            {
                worldStateRo = null;
                entityDbRo = null;
                totemDbRo = null;
                interactableDbRo = null;
                pickupDbRo = null;
                lootDbRo = null;
                scriptableObjectDbRo = null;
                statusEffectDbRo = null;
                unitCombatDbRo = null;
                combatZoneDbRo = null;
            }
        }

        /// <summary>
        /// Matches the ScreenName attribute on the class.
        /// </summary>
        public override ScreenName GetScreenName()
        {
            return ScreenName.Overhead;
        }

        /// <summary>
        /// Name the base screen uses when it resolves the visual resource for this screen.
        /// </summary>
        public override string GetVisualResourceName()
        {
            return "OverheadScreenVisual";
        }

        /// <summary>
        /// Returning false leaves gameplay interaction available while the overhead layer is open.
        /// </summary>
        public override bool DoesBlockInteractions()
        {
            return false;
        }

        /// <summary>
        /// Every handler is registered against comps.events, but none runs until
        /// UpdateInternalWithVisual calls EventHandlers.HandleEvents, which is skipped on frames
        /// where the local entity handle is invalid.
        /// </summary>
        protected override void InitializeInternal(Components comps, IScreenOpenParams screenParams = null)
        {
            // World sync and new stage chunks both trigger a full sweep that creates overhead UIs
            // for every known entity.
            EventHandlers.Subscribe<EventScreenWorldSync>(comps.events, HandleEventScreenWorldSync);
            EventHandlers.Subscribe<EventOnStageChunkAdded>(comps.events, HandleEventOnStageChunkAdded);
            
            // Loot additions are filtered per player; removals and completed pickups clear the
            // loot's UI.
            EventHandlers.Subscribe<EventOnLootAdded>(comps.events, HandleEventOnLootAdded);
            EventHandlers.Subscribe<EventOnLootRemoved>(comps.events, HandleEventOnLootRemoved);
            EventHandlers.Subscribe<EventOnPickUpLootCompleted>(comps.events, HandleEventOnPickUpLootCompleted);

            EventHandlers.Subscribe<EventOnTotemAdded>(comps.events, HandleEventOnTotemAdded);
            EventHandlers.Subscribe<EventOnTotemRemoved>(comps.events, HandleEventOnTotemRemoved);

            // Interactables have no removal subscription here; their displays are refreshed
            // through the interaction-state, player-record and party events below.
            EventHandlers.Subscribe<EventOnInteractableAdded>(comps.events, HandleEventOnInteractableAdded);

            EventHandlers.Subscribe<EventOnEntityInteractionStateChange>(comps.events, HandleEventOnEntityInteractionStateChange);

            EventHandlers.Subscribe<EventOnPlayerRecordUpdated>(comps.events, HandleEventOnPlayerRecordUpdated);
            EventHandlers.Subscribe<EventOnPickupAdded>(comps.events, HandleEventOnPickupAdded);
            EventHandlers.Subscribe<EventOnPickupRemoved>(comps.events, HandleEventOnPickupRemoved);
            EventHandlers.Subscribe<EventOnUnitAdded>(comps.events, HandleEventOnUnitAdded);
            EventHandlers.Subscribe<EventOnUnitRemoved>(comps.events, HandleEventOnUnitRemoved);
            // Pre-spawn completion forces the unit's status effect display on.
            EventHandlers.Subscribe<EventOnUnitPreSpawningDone>(comps.events, HandleUnitPreSpawningDone);
            
            // Chatter handlers drive both the speech bubble and the chatter voice-over channel.
            EventHandlers.Subscribe<EventShowChatter>(comps.events, HandleEventShowChatter);
            EventHandlers.Subscribe<EventHideChatter>(comps.events, HandleEventHideChatter);
            EventHandlers.Subscribe<EventUpdateQuestAndDialogueVisibility>(comps.events, HandleEventUpdateQuestAndDialogueVisibility);
            EventHandlers.Subscribe<EventUnlockAvailabilityUpdated>(comps.events, HandleEventUnlockAvailabilityUpdated);

            // Mouse hover drives the shared nameplate via GetEntityNameplateInformation.
            EventHandlers.Subscribe<EventInputHoverEntity>(comps.events, HandleEventInputHoverEntity);
            
            EventHandlers.Subscribe<EventOpenNpcDialogueScreen>(comps.events, HandleOpenNpcDialogueScreen);
            EventHandlers.Subscribe<EventCloseNpcDialogueScreen>(comps.events, HandleCloseNpcDialogueScreen);

            // These three events are the only writers of isPlayerTurn besides the world sync
            // handler.
            EventHandlers.Subscribe<EventOnTurnPhaseAdvanced>(comps.events, HandleEventOnTurnPhaseAdvanced);
            EventHandlers.Subscribe<EventOnCombatEndSequenceStarted>(comps.events, HandleEventOnCombatEndSequenceStarted);
            EventHandlers.Subscribe<EventOnCombatFinishedDefeatUIStart>(comps.events, HandleEventOnCombatFinishedDefeatUIStart);
            
            EventHandlers.Subscribe<EventTutorialHighlightDisplayUpdated>(comps.events, HandleEventTutorialHighlightDisplayUpdated);
            
            // All three events route to UpdateVotingPlatformInteractables, so daily-challenge and
            // ranked interactables are refreshed when challenges or the party change.
            EventHandlers.Subscribe<EventOnActiveDailyChallengesRefreshed>(comps.events, HandleEventOnActiveDailyChallengesRefreshed);
            EventHandlers.Subscribe<EventPartyRefreshed>(comps.events, HandleEventPartyRefreshed);
            EventHandlers.Subscribe<EventPartyRefresh>(comps.events, HandleEventPartyRefresh);

            // Proximity events drive the proximity and ping nameplates for the local player only.
            EventHandlers.Subscribe<EventOnProximityInteractUnavailable>(comps.events, HandleEventOnProximityInteractUnavailable);
            EventHandlers.Subscribe<EventOnProximityInteractAvailable>(comps.events, HandleEventOnProximityInteractAvailable);

            EventHandlers.Subscribe<EventCharacterRename>(comps.events, HandleEventCharacterRename);
            EventHandlers.Subscribe<EventOnUnitInteractabilityStateChanged>(comps.events, HandleEventOnUnitInteractabilityStateChanged);

            EventHandlers.Subscribe<EventOnUnitHealed>(comps.events, HandleEventOnUnitHealed);
        }

        /// <summary>
        /// Unsubscribes every handler registered on comps.events and schedules the visual to
        /// release its displays; the release itself runs at the start of the next
        /// UpdateInternalWithVisual, which is where the visual is passed in.
        /// </summary>
        protected override void DeinitializeInternal(Components comps)
        {
            EventHandlers.UnsubscribeAll(comps.events);
            
            releaseAllDisplaysNextTick = true;
        }

        /// <summary>
        /// Wires the visual's status hover callbacks to hover and unhover events, then initializes
        /// the visual with the viewers, totem state, asset DB, event DB and localization it reads
        /// from.
        /// </summary>
        protected override void OnRegisterVisual(OverheadScreenVisual visual, Components comps)
        {
            // Captured for the unhover callback, which adds its event immediately; the hover
            // callback instead goes through AddCallback and uses the comps handed to that
            // callback.
            var events = comps.events;
            visual.OnStatusHovered = (ui, posLeft, posRight, anchor) =>
            {
                // Hover emission is deferred through AddCallback, so the hover event is added from
                // inside the callback rather than directly in the visual's hover code.
                AddCallback(comp =>
                {
                    var sed = ui.StatusEffectData;
                    var statusHandle = ui.InstanceHandle;

                    // A status UI may carry a status effect, a totem aura, both or neither; each
                    // present piece adds its own hover event, so one hover can produce two events
                    // and a UI with neither produces none.
                    if (sed != null)
                    {
                        comp.events.AddEvent(EventHoverUI.Create(
                            ui.OwnerEntityHandle,
                            ui.SourceEntityHandle,
                            sed,
                            statusHandle,
                            posLeft,
                            posRight,
                            anchor,
                            false));
                    }

                    // Totem auras use a separate factory that takes no instance handle.
                    var at = ui.TotemAuraData;
                    if (at != null)
                    {
                        comp.events.AddEvent(EventHoverUI.CreateForTotemAura(
                            ui.OwnerEntityHandle,
                            ui.SourceEntityHandle,
                            at,
                            posLeft,
                            posRight,
                            anchor));
                    }
                });
            };
            // Unhover carries no data, so a single unhover event covers both status effects and
            // totem auras.
            visual.OnStatusUnhovered = () =>
            {
                events.AddEvent(EventUnhoverUI.Create());
            };
            visual.Initialize(
                comps.viewers,
                comps.clientTotemStateRo,
                comps.clientAssetDb,
                comps.events.GetEventDB(),
                comps.localizationRo
            );
        }
        
        /// <summary>
        /// Runs each frame with the visual: release pending displays, dispatch queued events, then
        /// poll visibilities.
        /// </summary>
        protected override void UpdateInternalWithVisual(OverheadScreenVisual visual, Components comps)
        {
            // Checked before the local-entity guard so a release scheduled by DeinitializeInternal
            // is not postponed while the player has no world entity.
            if (releaseAllDisplaysNextTick)
            {
                visual.ReleaseAllDisplays();
                releaseAllDisplaysNextTick = false;
            }

            // Until the local player exists in the world, neither events nor visibility polling
            // run; the per-frame update below needs this handle.
            var networkLocalEntHandle = comps.networkRo.LocalEntityHandleInWorld;
            if (networkLocalEntHandle.IsInvalid)
            {
                return;
            }

            // Must run before the visibility update: handlers such as the turn-phase one change
            // isPlayerTurn, which the next call reads in the same frame.
            EventHandlers.HandleEvents(comps.events, comps);

            // Polled attributes (visibility, targeting, intent, previews, gamepad context) are
            // recomputed every frame rather than on events.
            visual.UpdateVisibilitiesAndPolledAttributes(networkLocalEntHandle, isPlayerTurn, comps.aiIntentUISystem, comps.combatPredictionSystem, comps.clientUnitStateRo, comps.clientTotemStateRo, comps.worldStateRo, comps.input, comps.interactableSystemStateRo, comps.targetingRo, comps.gamepadUIContextSystem, comps.assetLibrary);
        }

        /// <summary>
        /// Sweeps units, totems, interactables, pickups and loot contexts and finds or allocates an
        /// overhead UI for each; it runs on world sync, on every stage chunk added and when the
        /// local player spawns, so entities already covered are visited again.
        /// </summary>
        private void TryCreateOverheadUIForAllEntities(
            OverheadScreenVisual visual,
            Components comps)
        {
            foreach (var entity in comps.unitCombatDbRo.GetUnits())
            {
                visual.FindOrGetFreeOverheadUI(entity, comps);
            }
            foreach (var totem in comps.totemDbRo.GetTotems())
            {
                visual.FindOrGetFreeOverheadUI(totem, comps);
            }
            foreach (var interactable in comps.interactableDbRo.GetInteractables())
            {
                visual.FindOrGetFreeOverheadUI(interactable, comps);
                // Interactables also get their detail displays refreshed, since allocation alone
                // leaves cost, villain, node, book, run-start and class-select displays unset.
                UpdateInteractableOverheadComponents(visual, interactable, comps);
            }
            foreach (var pickup in comps.pickupDbRo.GetPickups())
            {
                visual.FindOrGetFreeOverheadUI(pickup, comps);    
            }
            foreach (var loot in comps.lootDbRo.GetLootContexts())
            {
                visual.FindOrGetFreeOverheadUI(loot, comps);
            }
        }

        /// <summary>
        /// On world sync, builds UIs for all entities, re-enables quest and dialogue bubbles and
        /// recomputes isPlayerTurn from the local player's combat zone. If the local entity or its
        /// combat zone is invalid, isPlayerTurn keeps whatever value it had.
        /// </summary>
        private void HandleEventScreenWorldSync(EventScreenWorldSync ev, bool wasQueued, Components comps)
        {
            // Find the visual and return if it's null.
            OverheadScreenVisual visual = GetVisualSpecific();
            if (visual == null)
            {
                return;
            }

            // Busy loop through all units, totems and interactables
            TryCreateOverheadUIForAllEntities(visual, comps);
            // Re-enable all visibilities on scene start.
            visual.EnableAllQuestAndDialogueVisibilities();

            var networkLocalEntHandle = comps.networkRo.LocalEntityHandleInWorld;
            if (networkLocalEntHandle.IsInvalid)
            {
                return;
            }

            // Reads from the world state carried by the event rather than comps.worldStateRo.
            var combatZone = ev.WorldState.GetUnitCombatDBRo()
                .GetCombatZoneEntityHandle(networkLocalEntHandle);
            if (combatZone.IsInvalid)
            {
                return;
            }

            // Example: local player in a zone whose turn phase reports IsPlayerTurn true sets the
            // flag true; outside combat the earlier return leaves it unchanged.
            isPlayerTurn = ev.WorldState.GetCombatZoneDBRo()
                .GetTurnPhase(combatZone)
                .IsPlayerTurn();
        }

        /// <summary>
        /// A new stage chunk can bring new units, totems, interactables, pickups and loot, so the
        /// full sweep runs again.
        /// </summary>
        private void HandleEventOnStageChunkAdded(EventOnStageChunkAdded ev, bool wasQueued, Components comps)
        {
            OverheadScreenVisual visual = GetVisualSpecific();
            if (visual == null)
            {
                return;
            }
            
            TryCreateOverheadUIForAllEntities(visual, comps);
        }

        /// <summary>
        /// Allocates the unit's overhead UI; when the added unit is the local player, every other
        /// entity gets a UI as well.
        /// </summary>
        private void HandleEventOnUnitAdded(EventOnUnitAdded ev, bool wasQueued, Components comps)
        {
            OverheadScreenVisual visual = GetVisualSpecific();
            if (visual == null)
            {
                return;
            }

            var unitEntHandle = ev.WorldStateChange.EntityHandle;
            var overheadUI = visual.FindOrGetFreeOverheadUI(unitEntHandle, comps);
            
            // If the local player spawns, create totem and interactable nameplates as well, which might have not have needed rendered before due to fog of war
            if (unitEntHandle == comps.networkRo.LocalEntityHandleInWorld)
            {
                TryCreateOverheadUIForAllEntities(visual, comps);
            }
        }

        /// <summary>
        /// Removal uses TryFindOverheadUI, so a removed entity that never had a UI does not get one
        /// allocated just to be cleared.
        /// </summary>
        private void HandleEventOnUnitRemoved(EventOnUnitRemoved ev, bool wasQueued, Components comps)
        {
            OverheadScreenVisual visual = GetVisualSpecific();
            if (visual is not null && visual.TryFindOverheadUI(ev.WorldStateChange.EntityHandle, out var overheadUI))
            {
                overheadUI.Clear();
            }
        }

        /// <summary>
        /// Clears the renamed unit's cached identification on its overhead UI; nothing is allocated
        /// if the unit has no UI.
        /// </summary>
        private void HandleEventCharacterRename(EventCharacterRename ev, bool wasQueued, Components comps)
        {
            OverheadScreenVisual visual = GetVisualSpecific();
            if (visual is not null && visual.TryFindOverheadUI(ev.WorldStateChange.unitEntityHandle, out var overheadUI))
            {
                overheadUI.ClearUnitIdentification();
            }
        }

        /// <summary>
        /// Allocates the UI if needed and forces its status effect display on once pre-spawning
        /// finishes.
        /// </summary>
        private void HandleUnitPreSpawningDone(EventOnUnitPreSpawningDone ev, bool wasQueued, Components comps)
        {
            OverheadScreenVisual visual = GetVisualSpecific();
            if (visual == null)
            {
                return;
            }
            
            var overheadUI = visual.FindOrGetFreeOverheadUI(ev.WorldStateChange.UnitHandle, comps);

            overheadUI.ForceStatusEffectDisplayEnabled();
        }

        /// <summary>
        /// Loot gets a UI only when LootFilterHelper says the local player should see it; loot
        /// hidden from this player stays without one.
        /// </summary>
        private void HandleEventOnLootAdded(EventOnLootAdded ev, bool wasQueued, Components comps)
        {
            OverheadScreenVisual visual = GetVisualSpecific();
            if (visual == null)
            {
                return;
            }
            
            var lootEntHandle = ev.WorldStateChange.EntityHandle;

            if (!LootFilterHelper.ShouldLootBeVisibleToPlayer(
                    comps.networkRo.LocalEntityHandleInWorld, lootEntHandle,
                    comps.worldEngineRo, comps.worldStateRo,
                    comps.assetLibrary))
            {
                return;
            }

            // Uses the same handle checked by the filter above.
            visual.FindOrGetFreeOverheadUI(ev.WorldStateChange.EntityHandle, comps);
        }

        /// <summary>
        /// Clears the loot UI if one exists; no allocation on removal.
        /// </summary>
        private void HandleEventOnLootRemoved(EventOnLootRemoved ev, bool wasQueued, Components comps)
        {
            OverheadScreenVisual visual = GetVisualSpecific();
            if (visual is not null
                && visual.TryFindOverheadUI(ev.WorldStateChange.LootHandle, out var overheadUI))
            {
                overheadUI.Clear();
            }
        }

        /// <summary>
        /// Mispredicted pickups are skipped, so a predicted pickup that did not happen leaves the
        /// loot's UI in place.
        /// </summary>
        private void HandleEventOnPickUpLootCompleted(EventOnPickUpLootCompleted ev, bool wasQueued, Components comps)
        {
            var visual = GetVisualSpecific();
            if (visual is not null
                && !ev.PredictionFlowType.IsMisprediction()
                && visual.TryFindOverheadUI(ev.WorldStateChange.LootEntHandle, out var overheadUI))
            {
                overheadUI.Clear();
            }
        }

        /// <summary>
        /// Totems always get a UI when added; unlike loot there is no visibility filter.
        /// </summary>
        private void HandleEventOnTotemAdded(EventOnTotemAdded ev, bool wasQueued, Components comps)
        {
            OverheadScreenVisual visual = GetVisualSpecific();
            if (visual == null)
            {
                return;
            }

            visual.FindOrGetFreeOverheadUI(ev.WorldStateChange.EntityHandle, comps);
        }

        private void HandleEventOnTotemRemoved(EventOnTotemRemoved ev, bool wasQueued, Components comps)
        {
            OverheadScreenVisual visual = GetVisualSpecific();
            if (visual is not null
                && visual.TryFindOverheadUI(ev.WorldStateChange.TotemHandle, out var overheadUI))
            {
                overheadUI.Clear();
            }
        }

        /// <summary>
        /// Pickups always get a UI when added.
        /// </summary>
        private void HandleEventOnPickupAdded(EventOnPickupAdded ev, bool wasQueued, Components comps)
        {
            OverheadScreenVisual visual = GetVisualSpecific();
            if (visual == null)
            {
                return;
            }

            visual.FindOrGetFreeOverheadUI(ev.WorldStateChange.EntityHandle, comps);
        }

        /// <summary>
        /// As with loot pickup, mispredicted removals leave the pickup's UI alone.
        /// </summary>
        private void HandleEventOnPickupRemoved(EventOnPickupRemoved ev, bool wasQueued, Components comps)
        {
            var visual = GetVisualSpecific();
            if (visual is not null
                && !ev.PredictionFlowType.IsMisprediction()
                && visual.TryFindOverheadUI(ev.WorldStateChange.PickupHandle, out var overheadUI))
            {
                overheadUI.Clear();
            }
        }

        /// <summary>
        /// Allocates the interactable's UI and then fills its detail displays for the current
        /// interaction state.
        /// </summary>
        private void HandleEventOnInteractableAdded(EventOnInteractableAdded ev, bool wasQueued, Components comps)
        {
            OverheadScreenVisual visual = GetVisualSpecific();
            if (visual == null)
            {
                return;
            }
            
            var interactableHandle = ev.WorldStateChange.EntityHandle;
            visual.FindOrGetFreeOverheadUI(interactableHandle, comps);

            UpdateInteractableOverheadComponents(visual, interactableHandle, comps);
        }
        
        /// <summary>
        /// Refreshes an interactable's displays when its interaction state changes.
        /// </summary>
        private void HandleEventOnEntityInteractionStateChange(EventOnEntityInteractionStateChange ev, bool wasQueued, Components comps)
        {
            OverheadScreenVisual visual = GetVisualSpecific();
            if (visual == null)
            {
                return;
            }

            // Only flow types that IsRealAny accepts refresh the displays; any other prediction
            // flow is ignored.
            if (!ev.PredictionFlowType.IsRealAny()) return;
            var interactableHandle = ev.WorldStateChange.EntityHandle;
            UpdateInteractableOverheadComponents(visual, interactableHandle, comps);
        }

        /// <summary>
        /// Interactable displays are evaluated against the local player (current state and
        /// can-interact are looked up for that player), so a change to the local player's record
        /// refreshes every interactable; other players' records are ignored.
        /// </summary>
        private void HandleEventOnPlayerRecordUpdated(EventOnPlayerRecordUpdated ev, bool wasQueued, Components comps)
        {
            OverheadScreenVisual visual = GetVisualSpecific();
            if (visual == null)
            {
                return;
            }
            
            if (ev.WorldStateChange.PlayerUnitHandle == comps.networkRo.LocalEntityHandleInWorld)
            {
                foreach (EntityHandle interactableHandle in comps.interactableDbRo.GetInteractables())
                {
                    UpdateInteractableOverheadComponents(visual, interactableHandle, comps);
                }
            }
        }

        /// <summary>
        /// Shows the chatter bubble on the speaking entity, allocating its UI if needed, and
        /// restarts the chatter voice-over.
        /// </summary>
        private void HandleEventShowChatter(EventShowChatter ev, bool wasQueued, Components comps)
        {
            OverheadScreenVisual visual = GetVisualSpecific();
            if (visual == null)
            {
                return;
            }

            visual.FindOrGetFreeOverheadUI(ev.ChatterEntHandle, comps)
                .ShowChatter(ev);
            
            // Clear up another VO if necessary
            comps.audioRequest.StopVo(AudioSystem.VoType.Chatter);
            
            // Start new VO
            if (!string.IsNullOrEmpty(ev.ChatterFmodEvent))
            {
                // The event's world position is converted to a Vector3 so the voice-over plays at
                // the speaker's location.
                comps.audioRequest.PlayVo(ev.ChatterFmodEvent, AudioSystem.VoType.Chatter, ev.WorldPosition.FixVec2ToVector3());
            }
        }

        /// <summary>
        /// Hides the bubble through FindOrGetFreeOverheadUI, so an entity without a UI gets one
        /// allocated before HideChatter runs, and stops the chatter voice-over.
        /// </summary>
        private void HandleEventHideChatter(EventHideChatter ev, bool wasQueued, Components comps)
        {
            OverheadScreenVisual visual = GetVisualSpecific();
            if (visual == null)
            {
                return;
            }
            
            visual.FindOrGetFreeOverheadUI(ev.UnitEntHandle, comps)
                .HideChatter();
            
            // Stop playing any existing VO
            comps.audioRequest.StopVo(AudioSystem.VoType.Chatter);
        }

        /// <summary>
        /// Applies the event's quest and dialogue visibility to the target entity's UI, allocating
        /// it if needed.
        /// </summary>
        private void HandleEventUpdateQuestAndDialogueVisibility(EventUpdateQuestAndDialogueVisibility ev, bool wasQueued, Components comps)
        {
            OverheadScreenVisual visual = GetVisualSpecific();
            if (visual == null)
            {
                return;
            }
            
            visual.FindOrGetFreeOverheadUI(ev.TargetEntityHandle, comps)
                .UpdateQuestAndDialogueVisibility(ev, comps.assetLibrary);
        }
        
        /// <summary>
        /// Hides the quest and dialogue bubble of only the interactable whose dialogue opened.
        /// </summary>
        private void HandleOpenNpcDialogueScreen(EventOpenNpcDialogueScreen ev, bool wasQueued, Components comps)
        {
            // Checked before the visual lookup, so dialogue screens opened without an interactable
            // change nothing here.
            if (ev.InteractableHandle.IsInvalid)
            {
                return;;
            }
            
            OverheadScreenVisual visual = GetVisualSpecific();
            if (visual == null)
            {
                return;
            }
            
            var overheadUI = visual.FindOrGetFreeOverheadUI(ev.InteractableHandle, comps);
            overheadUI.DisableQuestAndDialogueVisibility();
        }
        
		/// <summary>
		/// Closing re-enables quest and dialogue bubbles on every UI, not only the one hidden when
		/// the dialogue opened.
		/// </summary>
		private void HandleCloseNpcDialogueScreen(EventCloseNpcDialogueScreen ev, bool wasQueued, Components comps)
        {
            OverheadScreenVisual visual = GetVisualSpecific();
            if (visual == null)
            {
                return;
            }
            
            // Re-enables any quests or dialogue bubbles that were hidden before
            visual.EnableAllQuestAndDialogueVisibilities();

		}
        
        /// <summary>
        /// Applies unlock availability to the interactable's UI, allocating it if needed.
        /// </summary>
        private void HandleEventUnlockAvailabilityUpdated(EventUnlockAvailabilityUpdated ev, bool wasQueued, Components comps)
        {
            OverheadScreenVisual visual = GetVisualSpecific();
            if (visual == null)
            {
                return;
            }

            visual.FindOrGetFreeOverheadUI(ev.InteractableHandle, comps)
                .UpdateUnlockVisibility(ev);
        }

        /// <summary>
        /// Turns the tutorial highlight on or off for the entity's UI, allocating it if needed.
        /// </summary>
        private void HandleEventTutorialHighlightDisplayUpdated(EventTutorialHighlightDisplayUpdated ev, bool wasQueued, Components comps)
        {
            OverheadScreenVisual visual = GetVisualSpecific();
            if (visual == null)
            {
                return;
            }            
            
            visual.FindOrGetFreeOverheadUI(ev.EntityHandle, comps)
                .UpdateTutorialHighlightVisibility(ev.ShouldBeHighlighted);
        }

        /// <summary>
        /// Allocates a UI for a unit that has become targetable again; the event never clears a UI
        /// here.
        /// </summary>
        private void HandleEventOnUnitInteractabilityStateChanged(EventOnUnitInteractabilityStateChanged ev, bool wasQueued, Components comps)
        {
            OverheadScreenVisual visual = GetVisualSpecific();
            if (visual == null)
            {
                return;
            }
            
            // All four must hold: not invulnerable, still colliding, not dead and not near death.
            // Example: a unit that stops being invulnerable while near death gets no UI from this
            // event.
            if (!ev.WorldStateChange.IsInvulnerable
                && !ev.WorldStateChange.IgnoresCollision
                && !comps.unitCombatDbRo.GetIsDead(ev.WorldStateChange.UnitHandle)
                && !comps.unitCombatDbRo.GetIsNearDeath(ev.WorldStateChange.UnitHandle))
            {
                visual.FindOrGetFreeOverheadUI(ev.WorldStateChange.UnitHandle, comps);
            }
        }

        /// <summary>
        /// Brings back the UI of a unit revived from near death, covering the near-death case the
        /// interactability handler skips.
        /// </summary>
        private void HandleEventOnUnitHealed(EventOnUnitHealed ev, bool wasQueued, Components comps)
        {
            OverheadScreenVisual visual = GetVisualSpecific();
            if (visual == null)
            {
                return;
            }

            // Units missing from the combat DB or still invulnerable are skipped.
            if (!comps.unitCombatDbRo.GetHasEntity(ev.WorldStateChange.UnitEntityHandle) ||
                comps.unitCombatDbRo.GetInvulnerable(ev.WorldStateChange.UnitEntityHandle))
            {
                return;
            }

            // Ordinary heals leave UIs alone; only the ReviveNearDeath context allocates one.
            if (ev.WorldStateChange.GameplayContext == GameplayChangeContext.ReviveNearDeath)
            {
                visual.FindOrGetFreeOverheadUI(ev.WorldStateChange.UnitEntityHandle, comps);
            }
        }

        /// <summary>
        /// Decides per entity type whether a hovered or nearby entity gets a nameplate, and which
        /// name key, rarity and unique interaction prompt it carries. showNameplate is passed by
        /// ref: the caller's hover or proximity state goes in, and each typed case overwrites it
        /// with its own rule. isBigDisplayActive is only set by the interactable case;
        /// isPingInteraction only matters for enemy unit names.
        /// </summary>
        private void GetEntityNameplateInformation(EntityType raycastEntType, EntityHandle interactableEntityHandle, EntityHandle instigatorUnitHandle, OverheadScreenVisual visual, Components comps, ref bool showNameplate, out string nameKey, out RarityType rarityType, out bool isBigDisplayActive, out UniqueInteractionType uniqueInteractionType, bool isPingInteraction = false)
        {
            // Outputs are assigned before the early return so a false input, or any case that
            // breaks early, hands back an empty key, no rarity, no big display and the default
            // prompt.
            nameKey = string.Empty;
            rarityType = RarityType.None;
            isBigDisplayActive = false;
            uniqueInteractionType = UniqueInteractionType.Default;
            CreateUnityEntitiesSystem.State unityEntities = comps.unityEntities;
            
            if (!showNameplate)
            {
                return;
            }
            
            switch (raycastEntType)
            {
                // Only enemy units present in the combat DB qualify; allies, neutrals and unknown
                // handles turn the nameplate off.
                case EntityType.Unit:
                    
                    showNameplate = comps.unitCombatDbRo.GetHasEntity(interactableEntityHandle) && comps.unitCombatDbRo.GetTeam(interactableEntityHandle) == Team.Enemy;
                    if (!showNameplate)
                    {
                        break;
                    }
                    
                    var hpEnergyShieldStats = UnitCombatDBHelper.GetHpEnergyShieldStats(interactableEntityHandle, comps.unitCombatDbRo);
                    var isDying = comps.unitCombatDbRo.GetIsNearDeath(interactableEntityHandle);
                    var isInvulnerable = comps.unitCombatDbRo.GetInvulnerable(interactableEntityHandle);

                    // Example: an enemy at 0 hp, or one near death or invulnerable, ends with
                    // showNameplate false and no UI hover.
                    showNameplate = showNameplate && hpEnergyShieldStats.hp > 0 && !isDying && !isInvulnerable;
                    if (!showNameplate)
                    {
                        break;
                    }
                        
                    // Unit names are resolved only for ping interactions; a plain mouse hover over
                    // an enemy leaves nameKey empty.
                    if (isPingInteraction && comps.scriptableObjectDbRo.TryGetGuid(interactableEntityHandle, out var unitGuid) && !string.IsNullOrEmpty(unitGuid)
                        && comps.assetLibrary.TryGetData<UnitData>(unitGuid, out var unitData))
                    {
                        nameKey = unitData.NameKey;
                    }
                        
                    comps.events.AddEvent(EventUnhoverUI.Create());
                    var unitOverheadUI = visual.FindOrGetFreeOverheadUI(interactableEntityHandle, comps);
                    // showNameplate is always true at this point, since every false case broke out
                    // above.
                    unitOverheadUI.SetUnitHovered(showNameplate);
                    break;
                // Totems need both the gameplay rule (CanUseTotem for the instigator) and a world
                // controller that allows interaction; a missing controller counts as not
                // interactable through the ?? false.
                case EntityType.Totem:
                    showNameplate = TotemHelper.CanUseTotem(instigatorUnitHandle, interactableEntityHandle, comps.totemDbRo, comps.unitCombatDbRo, comps.combatZoneDbRo)
                                    && (unityEntities.GetWorldTotemControllerRo(interactableEntityHandle)?.CanInteract ?? false);
                    if (!showNameplate || !comps.scriptableObjectDbRo.TryGetGuid(interactableEntityHandle, out var totemGuid) || string.IsNullOrEmpty(totemGuid)
                        || !comps.assetLibrary.TryGetData<TotemData>(totemGuid, out var totemData))
                    {
                        break;
                    }

                    nameKey = totemData.NameKey;
                    break;
                // Loot visibility comes only from its world controller; the name and rarity lookup
                // below runs either way, so non-interactable loot still returns a name key.
                case EntityType.Loot:
                    // Check if LootHelper can be used
                    showNameplate = unityEntities.GetWorldLootControllerRo(interactableEntityHandle)
                        ?.CanInteract ?? false;

                    // Loot is named through the item its loot context holds, looked up as
                    // ILootable, which is also the only source of a rarity.
                    var itemGuid = comps.lootDbRo.GetLootContextForOwnerRo(interactableEntityHandle)?.GetItemDataId() ?? string.Empty;

                    if (string.IsNullOrEmpty(itemGuid) || !comps.assetLibrary.TryGetData<ILootable>(itemGuid, out var lootableData))
                    {
                        break;
                    }

                    nameKey = lootableData.NameKey;
                    rarityType = lootableData.Rarity;
                    break;
                // Pickups mirror totems: the gameplay check and the controller check must both
                // pass before the PickupData name key is looked up.
                case EntityType.Pickup:
                    showNameplate = PickupHelper.CanActivatePickup(instigatorUnitHandle, interactableEntityHandle, comps.pickupDbRo, comps.unitCombatDbRo,
                            comps.combatZoneDbRo) && (unityEntities.GetWorldPickupControllerRo(interactableEntityHandle)?.CanInteract ?? false);
                    if (!showNameplate || !comps.scriptableObjectDbRo.TryGetGuid(interactableEntityHandle, out var pickupGuid) || string.IsNullOrEmpty(pickupGuid)
                        || !comps.assetLibrary.TryGetData<PickupData>(pickupGuid, out var pickupData))
                    {
                        break;
                    }
					
                    nameKey = pickupData.NameKey;
                    break;
                // Interactables show a nameplate when their controller allows interaction; the
                // name key is resolved even when it does not.
                case EntityType.Interactable:
                    showNameplate = unityEntities.GetWorldInteractableControllerRo(interactableEntityHandle)?.CanInteract ?? false;

                    var interactableGuid = comps.interactableDbRo.GetInteractableDataGuid(interactableEntityHandle);

                    // Each of the five hover setters runs in turn, because they are separate
                    // statements, so every display on the UI receives the hover; each returns
                    // whether its big display is active and any true sets isBigDisplayActive.
                    if (showNameplate)
                    {
                        var overheadUI = visual.FindOrGetFreeOverheadUI(interactableEntityHandle, comps);
                        var isVillainBigDisplayActive = overheadUI.SetVillainHovered(true);
                        isBigDisplayActive |= isVillainBigDisplayActive;

                        var isNodeBigDisplayActive = overheadUI.SetNodeHovered(true);
                        isBigDisplayActive |= isNodeBigDisplayActive;
                        
                        var isBookBigDisplayActive = overheadUI.SetBookHovered(true);
                        isBigDisplayActive |= isBookBigDisplayActive;

                        var isRunStartBigDisplayActive = overheadUI.SetRunStartHovered(true);
                        isBigDisplayActive |= isRunStartBigDisplayActive;
                        
                        var isClassSelectBigDisplayActive = overheadUI.SetClassSelectHovered(true);
                        isBigDisplayActive |= isClassSelectBigDisplayActive;
                    }

                    // The name key may come from a pending chunk override or stage tag rather than
                    // the interactable's own NameKey, see GetInteractableHoverTextKey.
                    if (!string.IsNullOrEmpty(interactableGuid)
                        && comps.assetLibrary.TryGetData<InteractableData>(interactableGuid, out var interactableData))
                    {
                        nameKey = GetInteractableHoverTextKey(interactableEntityHandle, interactableData, comps.worldStateRo, comps.localizationRo, comps.assetLibrary);
                        uniqueInteractionType = interactableData.UniqueInteractionPrompt;
                        if (interactableData.TryGetInteractionStateMachine(out var fsm))
                        {
                            var localPlayer = comps.networkRo.LocalEntityHandleInWorld;
                            if (InteractableHelper.TryGetCurrentInteractionStateHandle(interactableData, interactableEntityHandle, localPlayer, comps.interactableDbRo, out var currentState))
                            {
                                // Make sure they can actually afford the first transition if it is a node with a cost.
                                if (InteractableHelper.DoesStateTransitionHavePlayerRecordRequirements(localPlayer, interactableData, currentState, comps.worldStateRo)
                                    || InteractableHelper.DoesStateTransitionHaveItemRequirements(localPlayer, interactableData, currentState, comps.worldStateRo)
                                    || fsm.ShouldShowCost(currentState))
                                {
                                    nameKey = GetInteractableHoverTextKey(interactableEntityHandle, interactableData, comps.worldStateRo, comps.localizationRo, comps.assetLibrary);
                                }
                            }
                        }
                    }

                    // When a big display is showing, the shared label gets an empty key.
                    if (isBigDisplayActive)
                    {
                        nameKey = string.Empty;
                    }
                    break;
                // Decorations, and any entity type without a case, keep the incoming showNameplate
                // with an empty name key.
                case EntityType.Decoration:
                    break;
            }
        }

        /// <summary>
        /// Updates the shared nameplate for the local player's mouse hover.
        /// </summary>
        private void HandleEventInputHoverEntity(EventInputHoverEntity ev, bool wasQueued, Components comps)
        {
            OverheadScreenVisual visual = GetVisualSpecific();
            if (visual == null)
            {
                return;
            }

            // Hovers raised for other instigators are ignored.
            if (ev.EntHandleInstigator != comps.networkRo.LocalEntityHandleInWorld)
            {
                return;
            }

            var showNameplate = ev.IsHovered;
            
            GetEntityNameplateInformation(ev.RaycastEntType, ev.EntHandleHovered, ev.EntHandleInstigator, visual, comps, ref showNameplate, out string nameKey, out RarityType rarityType, out bool isBigDisplayActive, out UniqueInteractionType uniqueInteractionType);

            // A hidden nameplate also drops hover state on every UI, including villain, node and
            // other big displays set by the interactable case.
            if (!showNameplate)
            {
                visual.SetAllUnhovered();
            }

            // The label is set even when the nameplate is hidden, which then receives the empty
            // default key.
            visual.SetNameplateLabel(nameKey, rarityType, comps.localizationRo);
            // Example: hovering an interactable whose villain display turns on gives showNameplate
            // true and isBigDisplayActive true, so the label key is empty and the mouse nameplate
            // is off.
            visual.SetNameplateMouseHovered(showNameplate && !isBigDisplayActive);
        }

        /// <summary>
        /// Defeat UI ends the player turn for the per-frame visibility update.
        /// </summary>
        private void HandleEventOnCombatFinishedDefeatUIStart(EventOnCombatFinishedDefeatUIStart ev, bool wasQueued, Components comps)
        {
            isPlayerTurn = false;
        }
        
        /// <summary>
        /// The combat end sequence ends the player turn in the same way.
        /// </summary>
        private void HandleEventOnCombatEndSequenceStarted(EventOnCombatEndSequenceStarted ev, bool wasQueued, Components comps)
        {
            isPlayerTurn = false;
        }

        /// <summary>
        /// Turn-phase changes set the flag directly from the new phase, without checking which
        /// combat zone advanced.
        /// </summary>
        private void HandleEventOnTurnPhaseAdvanced(EventOnTurnPhaseAdvanced ev, bool wasQueued, Components comps)
        {
            isPlayerTurn = ev.WorldStateChange.NewTurnPhase.IsPlayerTurn();
        }
        
        /// <summary>
        /// Positions the proximity or ping nameplate for the entity the local player can interact
        /// with, and chooses the interaction verb shown.
        /// </summary>
        private void HandleEventOnProximityInteractAvailable(EventOnProximityInteractAvailable ev, bool wasQueued, Components comps)
        {
            OverheadScreenVisual visual = GetVisualSpecific();
            if (visual == null)
            {
                return;
            }

            if (ev.InstigatingUnitHandle == comps.networkRo.LocalEntityHandleInWorld)
            {
                // Stays offscreen when the target has no transform viewer; in that case the
                // nameplate information is not computed, showNameplate remains true and the label
                // is not changed.
                var position = FixedPointyUnityExtensions.OffscreenVector;
                
                var showNameplate = true;
                var nameplateType = NameplatePositionType.Default;
                var uniqueInteractionType = UniqueInteractionType.Default;
                if (comps.viewers.TryGetViewer<IDataViewerEntityTransform>(ev.TargetEntityHandle, out var transform))
                {
                    position = transform.GetEntityWorldPosition().ToVector3();
                    nameplateType = transform.GetNameplatePositionType();

                    // Passes IsPingInteraction so enemy unit names resolve for pings; the
                    // big-display flag is discarded here.
                    GetEntityNameplateInformation(ev.TargetEntityType, ev.TargetEntityHandle, ev.InstigatingUnitHandle, visual, comps, ref showNameplate, out string nameKey, out RarityType rarityType, out bool _, out uniqueInteractionType, ev.IsPingInteraction);

                    if (!showNameplate)
                    {
                        visual.SetAllUnhovered();
                    }
                    visual.SetNameplateLabel(nameKey, rarityType, comps.localizationRo);
                }
                  
                // Keybinding descriptions shown by the proximity prompt, resolved through
                // localization against the current input setup.
                var interactKeyDesc = LocalizationSystemHelper.GetKeybindingDesc(GameInputName.InteractClosest, comps.localizationRo, comps.input);
                var interactClosestDesc = LocalizationSystemHelper.GetKeybindingDesc(GameInputName.KeyboardCycleInteractables, comps.localizationRo, comps.input);
                
                // Interactables interact, loot and pickups are collected, and any other type
                // (units, totems, decorations) shows no verb.
                var interactionType = ev.TargetEntityType switch
                {
                    EntityType.Interactable => NameplateInteractionUI.InteractionType.Interact,
                    EntityType.Loot => NameplateInteractionUI.InteractionType.Collect,
                    EntityType.Pickup => NameplateInteractionUI.InteractionType.Collect,
                    _ => NameplateInteractionUI.InteractionType.None
                };
                // Destructible interactables show a destroy prompt instead. Example: an
                // interactable with UniqueInteractionPrompt Destructible gives Destroy.
                if (interactionType == NameplateInteractionUI.InteractionType.Interact && uniqueInteractionType == UniqueInteractionType.Destructible)
                {
                    interactionType = NameplateInteractionUI.InteractionType.Destroy;
                }
                
                // Pings that can be inspected always show Interact, overriding Collect or Destroy;
                // the third argument also needs the target's UI to have a first gamepad
                // selectable.
                if (ev.IsPingInteraction)
                {
                    if (ev.CanInspectPing)
                    {
                        interactionType = NameplateInteractionUI.InteractionType.Interact;
                    }
                    var overheadUI = visual.FindOrGetFreeOverheadUI(ev.TargetEntityHandle, comps);
                    // When the nameplate is hidden the verb becomes None, but the ping is still
                    // positioned.
                    visual.SetNameplatePingActive(position, showNameplate ? interactionType : NameplateInteractionUI.InteractionType.None, ev.CanInspectPing && overheadUI.FirstGamepadSelectable != null);
                }
                else
                {
                    // Non-ping proximity uses the nameplate position type from the transform
                    // viewer, or Default when none was found.
                    visual.SetNameplateProximityActive(position, nameplateType, interactKeyDesc, interactClosestDesc, showNameplate ? interactionType : NameplateInteractionUI.InteractionType.None);
                }
            }
        }

        /// <summary>
        /// Moves both the proximity and ping nameplates offscreen with no verb when the local
        /// player loses a proximity target.
        /// </summary>
        private void HandleEventOnProximityInteractUnavailable(EventOnProximityInteractUnavailable ev, bool wasQueued, Components comps)
        {
            OverheadScreenVisual visual = GetVisualSpecific();
            if (visual == null)
            {
                return;
            }

            if (ev.InstigatingUnitHandle == comps.networkRo.LocalEntityHandleInWorld)
            {
                // Hover state is dropped only in gameplay, no-gamepad or world-ping modes; in any
                // other gamepad mode the hover states are left as they are.
                if (comps.gamepadUIContextSystem.Mode == GamepadUIContextSystem.Mode.Gameplay || comps.gamepadUIContextSystem.Mode == GamepadUIContextSystem.Mode.NoGamepad ||
                    comps.gamepadUIContextSystem.Mode == GamepadUIContextSystem.Mode.WorldPing)
                {
                    visual.SetAllUnhovered();
                }

                visual.SetNameplateProximityActive(FixedPointyUnityExtensions.OffscreenVector, NameplatePositionType.Default,  string.Empty, string.Empty, NameplateInteractionUI.InteractionType.None);
                visual.SetNameplatePingActive(FixedPointyUnityExtensions.OffscreenVector, NameplateInteractionUI.InteractionType.None, false);
            }
        }

        private void HandleEventOnActiveDailyChallengesRefreshed(EventOnActiveDailyChallengesRefreshed ev, bool wasQueued, Components comps)
        {
            UpdateVotingPlatformInteractables(comps);
        }

        private void HandleEventPartyRefreshed(EventPartyRefreshed ev, bool wasQueued, Components comps)
        {
            UpdateVotingPlatformInteractables(comps);
        }

        private void HandleEventPartyRefresh(EventPartyRefresh ev, bool wasQueued, Components comps)
        {
            UpdateVotingPlatformInteractables(comps);
        }

        /// <summary>
        /// Refreshes only interactables whose data RunType is DailyChallenge or Ranked; their
        /// run-start display reads the party state, so party and challenge changes require it.
        /// Interactables without a guid or resolvable data are skipped silently.
        /// </summary>
        private void UpdateVotingPlatformInteractables(Components comps)
        {
            OverheadScreenVisual visual = GetVisualSpecific();
            if (visual == null)
            {
                return;
            }
            foreach (EntityHandle interactableHandle in comps.interactableDbRo.GetInteractables())
            {
                var interactableGuid = comps.interactableDbRo.GetInteractableDataGuid(interactableHandle);
                if (!string.IsNullOrEmpty(interactableGuid)
                    && comps.assetLibrary.TryGetData<InteractableData>(interactableGuid, out var interactableData))
                {
                    if (interactableData.RunType == RunType.DailyChallenge || interactableData.RunType == RunType.Ranked)
                    {
                        UpdateInteractableOverheadComponents(visual, interactableHandle, comps);
                    }
                }
            }
        }
        
        /// <summary>
        /// Returns a localization key, not text. Only for interactables with a chunk-selection tag,
        /// a pending chunk choice and a resolvable chunk is anything other than NameKey considered:
        /// the chunk's override wins if it localizes to non-empty text, otherwise a stage tag
        /// display key is used when the choice has combat rewards and the interactable's own name
        /// localizes to empty.
        /// </summary>
        private static string GetInteractableHoverTextKey(EntityHandle interactableHandle, InteractableData interactableData, WorldState.IReadonly worldStateRo, LocalizationSystem.State.IReadonly localizationRo, AssetLibrary assetLibrary)
        {
            var worldGenDbRo = worldStateRo.GetWorldGenerationDBRo();
            if (!string.IsNullOrEmpty(interactableData.GameplayTagForChunkSelection) && worldGenDbRo.TryGetPendingChunkChoiceForInteractable(interactableHandle, out var pendingChunkChoice)
                                                                                     && assetLibrary.TryGetData<Chunk>(pendingChunkChoice.GetChunkGuid(), out var pendingChunk))
            {
                // The localized result is only tested; the unlocalized override key is what gets
                // returned.
                if (!string.IsNullOrEmpty(localizationRo.Localize(pendingChunk.interactableNameLeadingToChunkOverride)))
                {
                    return pendingChunk.interactableNameLeadingToChunkOverride;
                }

                if (pendingChunkChoice.GetCombatRewardInteractables().Count > 0)
                {
                    var connectionDescriptor = StageGeneratorConnectionDescriptorHelper.ConnectionDescriptorWithGuid(pendingChunkChoice.GetGameplayTag(), assetLibrary);
                    var defaultNameKey = localizationRo.Localize(interactableData.NameKey);
                    // Example: with two combat rewards and an interactable NameKey that localizes
                    // to empty, the descriptor's StageGameplayTagData.DisplayNameKey is returned;
                    // a non-empty default name falls through to NameKey.
                    if (connectionDescriptor != null && connectionDescriptor.StageGameplayTagData != null && string.IsNullOrEmpty(defaultNameKey))
                    {
                        return connectionDescriptor.StageGameplayTagData.DisplayNameKey;
                    }
                }
            }
            return interactableData.NameKey;
        }
        
        /// <summary>
        /// Refreshes the six interactable displays (costed nameplate, villain, node, book, run
        /// start, class select) for the local player. Entities missing from the entity DB are
        /// skipped; if the data asset, state machine or can-interact query cannot be resolved,
        /// existing displays are left untouched.
        /// </summary>
        private static void UpdateInteractableOverheadComponents(OverheadScreenVisual visual, EntityHandle interactableHandle, Components comps)
        {
            if (!comps.entityDbRo.GetHasEntity(interactableHandle))
            {
                return;
            }
            
            var interactableDbRo = comps.interactableDbRo;
            var interactableGuid = interactableDbRo.GetInteractableDataGuid(interactableHandle);
            var localPlayer = comps.networkRo.LocalEntityHandleInWorld;
            
            // The UI is allocated before the guid check, so even the error path below leaves the
            // interactable with a UI.
            var overheadUI = visual.FindOrGetFreeOverheadUI(interactableHandle, comps);

            if (!string.IsNullOrEmpty(interactableGuid))
            {
                if (comps.assetLibrary.TryGetData<InteractableData>(interactableGuid, out var interactableData)
                    && interactableData.TryGetInteractionStateMachine(out var fsm)
                    && InteractableHelper.TryGetCanInteractInCurrentState(interactableData, interactableHandle, localPlayer, interactableDbRo, out var canInteractInCurrentState))
                {
                    // Both the can-interact answer and a current state handle are needed before
                    // any display is set.
                    if (canInteractInCurrentState && InteractableHelper.TryGetCurrentInteractionStateHandle(interactableData, interactableHandle, localPlayer, comps.interactableDbRo, out var currentState))
                    {
                        var wgDb = comps.worldStateRo.GetWorldGenerationDBRo();

                        TryUpdateCostedNameplate(overheadUI, interactableData, fsm, currentState);
                        TryUpdateVillainDisplay(overheadUI, interactableData, comps.worldStateRo, wgDb, comps.assetLibrary);
                        TryUpdateNodeDisplay(overheadUI, interactableData, interactableHandle, wgDb, comps.localizationRo, comps.assetLibrary);
                        TryUpdateBookDisplay(overheadUI, interactableData, interactableHandle, comps.worldStateRo, comps.assetLibrary);
                        TryUpdateRunStartDisplay(overheadUI, interactableData, comps.partySystemStateRo);
                        TryUpdateClassSelectDisplay(overheadUI, interactableData, interactableHandle, comps.worldStateRo, comps.assetLibrary);
                    }
                    else
                    {
                        // The player cannot interact in the current state, or no state handle was
                        // found: every display is cleared so nothing from an earlier state stays
                        // visible.
                        overheadUI.ClearCostedNameplate();
                        overheadUI.ClearVillainDisplay();
                        overheadUI.ClearNodeDisplay();
                        overheadUI.ClearBookDisplay();
                        overheadUI.ClearRunStartDisplay();
                        overheadUI.ClearClassSelectDisplay();
                    }
                }
            }
            else
            {
                // An interactable in the entity DB without a data guid is logged as a UI error and
                // gets no displays.
                Log.Error(LogGroups.UI, $"{interactableHandle} has no guid found in the DB. This is a problem.");
            }
        }
        
        /// <summary>
        /// Shows the cost nameplate only when the data has a currency cost and the state machine
        /// says to show it in the current state; otherwise it is cleared.
        /// </summary>
        private static void TryUpdateCostedNameplate(OverheadUI ui, InteractableData interactableData, InteractionStateMachine fsm, InteractionStateHandle currentState)
        {
            if (interactableData.HasCurrencyCost() && fsm.ShouldShowCost(currentState))
            {
                ui.SetCostedNameplate(interactableData);
            }
            else
            {
                ui.ClearCostedNameplate();
            }
        }

        /// <summary>
        /// The villain display shows only while the villain is still pending in world generation;
        /// once it is no longer found the display is cleared.
        /// </summary>
        private static void TryUpdateVillainDisplay(OverheadUI ui, InteractableData interactableData, WorldState.IReadonly worldStateRo, WorldGenerationDB.IReadonly worldGenerationDbRo,  AssetLibrary assetLibrary)
        {
            if (interactableData.VillainData != null && worldGenerationDbRo.TryFindPendingVillain(interactableData.VillainData.Guid, out _))
            {
                // The return value is ignored; when no boss challenge buff exists villainBuff
                // stays null and the display receives a null status effect.
                DifficultyHelper.TryGetBossChallengeBuffAffix(interactableData.VillainData.VillainUnit, worldStateRo, assetLibrary, out var villainBuff);
                ui.SetVillainDisplay(interactableData.VillainData, villainBuff?.StatusEffectData, worldStateRo, assetLibrary);
            }
            else
            {
                ui.ClearVillainDisplay();
            }
        }
        
        /// <summary>
        /// Sets the node display for interactables leading to a pending chunk choice; when those
        /// conditions fail the display is left as it is, and clearing happens only in the caller's
        /// else branch.
        /// </summary>
        private static void TryUpdateNodeDisplay(OverheadUI ui, InteractableData interactableData, EntityHandle interactableHandle, WorldGenerationDB.IReadonly worldGenerationDbRo, LocalizationSystem.State.IReadonly localizationRo,  AssetLibrary assetLibrary)
        {
            if (!string.IsNullOrEmpty(interactableData.GameplayTagForChunkSelection)
                && worldGenerationDbRo.TryGetPendingChunkChoiceForInteractable(interactableHandle, out var pendingChunkChoice)
                && assetLibrary.TryGetData<Chunk>(pendingChunkChoice.GetChunkGuid(), out var pendingChunk))
            {
                // nameKey is a key, while descriptionKey is assigned localized text here and in
                // the rewards branch; both go to SetNodeDisplay with localizationRo.
                var nameKey = interactableData.NameKey;
                var descriptionKey = localizationRo.Localize(interactableData.DescriptionKey);
                // The chunk override is taken unless it is empty or equals the literal compared
                // here; combat rewards are considered only when the override is not taken.
                if (!string.IsNullOrEmpty(pendingChunk.interactableNameLeadingToChunkOverride) && pendingChunk.interactableNameLeadingToChunkOverride != "EmptyString-00000000-00000000000000000000000000000000")
                {
                    nameKey = pendingChunk.interactableNameLeadingToChunkOverride;
                }
                else if (pendingChunkChoice.GetCombatRewardInteractables().Count > 0)
                {
                    var connectionDescriptor = StageGeneratorConnectionDescriptorHelper.ConnectionDescriptorWithGuid(pendingChunkChoice.GetGameplayTag(), assetLibrary);
                    
                    var defaultNameKey = localizationRo.Localize(nameKey);
                    // The stage tag name replaces the interactable's name only when that name
                    // localizes to empty.
                    if (connectionDescriptor != null && connectionDescriptor.StageGameplayTagData != null && string.IsNullOrEmpty(defaultNameKey))
                    {
                        nameKey = connectionDescriptor.StageGameplayTagData.DisplayNameKey;
                    }

                    // With combat rewards, the description becomes the condensed reward list
                    // instead of the interactable's own description.
                    descriptionKey = GetCondensedLocalizedRewards(pendingChunkChoice, ui.GetMultipleRewardsFormat(), localizationRo, assetLibrary);
                }
                
                ui.SetNodeDisplay(nameKey, descriptionKey, interactableData.AssetAddressIcon, localizationRo);
            }
        }
        
        /// <summary>
        /// Builds a multi-line reward summary: rewards are grouped by localized name, skipping
        /// guids that do not resolve or are hidden from reward display, then each group becomes one
        /// line. Example: rewards A, A, B localizing to "Chest", "Chest", "Shrine" give counts
        /// Chest 2 and Shrine 1, so one formatted line for Chest with amount 2 and a plain "Shrine"
        /// line. Two different interactables with the same display name merge into one count.
        /// </summary>
        private static string GetCondensedLocalizedRewards(PendingChunkChoice.IReadonly chunkChoice, LocalizedString multipleRewardsFormat, LocalizationSystem.State.IReadonly localizationRo, AssetLibrary assetLibrary)
        {
            // Pooled dictionary, returned to the pool when the method exits.
            using var _0 = GenericPools.GetDictionary<string, int>(out var combatRewardDict);
            foreach (string combatReward in chunkChoice.GetCombatRewardInteractables())
            {
                if (!assetLibrary.TryGetData<InteractableData>(combatReward, out var interactableData) || interactableData.HideFromRewardDisplay)
                {
                    continue;
                }

                var interactableName = localizationRo.Localize(interactableData.NameKey);
                if (combatRewardDict.ContainsKey(interactableName))
                {
                    combatRewardDict[interactableName]++;
                }
                else
                {
                    combatRewardDict.Add(interactableName, 1);
                }
            }

            // Pooled builder; ToString runs in the return expression, before the using declaration
            // disposes it.
            using var _1 = GenericPools.GetStringBuilder(out var str);
            foreach (KeyValuePair<string, int> keyValuePair in combatRewardDict)
            {
                var rewardName = keyValuePair.Key;
                var rewardCount = keyValuePair.Value;
                // Single rewards show the bare name; counts above one go through the format
                // string.
                if (rewardCount == 1)
                {
                    str.AppendLine(rewardName);
                }
                else
                {
                    // The same LocalizedString instance is reused, so its variables are
                    // overwritten before each GetLocalizedString call.
                    multipleRewardsFormat.SetStringVariable("rewardName", rewardName);
                    multipleRewardsFormat.SetIntVariable("amount", rewardCount);
                    str.Append(multipleRewardsFormat.GetLocalizedString());
                    str.AppendLine();
                }
            }

            // Trim removes the newline left by the last AppendLine; an empty dictionary yields an
            // empty string.
            return str.ToString().Trim();
        }

        /// <summary>
        /// Shows a book display only for interactables that transition to a stage with a banner
        /// asset; otherwise it returns without changing the display.
        /// </summary>
        private static void TryUpdateBookDisplay(OverheadUI ui, InteractableData interactableData, EntityHandle interactableHandle, WorldState.IReadonly worldStateRo, AssetLibrary assetLibrary)
        {
            InteractableDB.IReadonly interactableDbRo = worldStateRo.GetInteractableDBRo();
            WorldGenerationDB.IReadonly worldGenDbRo = worldStateRo.GetWorldGenerationDBRo();

            var destinationStage = interactableData.StageToTransitionTo;
            if (destinationStage != null)
            {
                if (string.IsNullOrEmpty(destinationStage.AssetAddressBanner))
                {
                    return;
                }
                
                var auxDataGuid = interactableDbRo.GetAuxDataGuid(interactableHandle);
                // Interactables without a stored currency type report CurrencyType.NONE.
                var currencyType = interactableDbRo.TryGetCurrencyType(interactableHandle, out var currency) ? currency : CurrencyType.NONE;
                StageMutatorData? stageMutatorDataInstance = null;
                // A stage mutator is attached only when the aux guid resolves to StageMutatorData
                // that is not hidden from UI; otherwise null is passed.
                if (!string.IsNullOrEmpty(auxDataGuid) && assetLibrary.TryGetData<StageMutatorData>(auxDataGuid, out var sedInstance) && !sedInstance.IsHiddenFromUI)
                {
                    stageMutatorDataInstance = sedInstance;
                }
                
                // The run type comes from world generation, not from the interactable's own
                // RunType.
                RunType runType = WorldGenerationHelper.GetRunType(worldGenDbRo);
                ui.SetBookDisplay(destinationStage, stageMutatorDataInstance, currencyType, runType, worldStateRo, assetLibrary);
            }
        }
        
        /// <summary>
        /// Passes the interactable's run type and whether the party has a challenge run: a
        /// challenge guid that is non-empty and differs from the literal compared here.
        /// </summary>
        private static void TryUpdateRunStartDisplay(OverheadUI ui, InteractableData interactableData, PartySystem.State.IReadonly partyRo)
        {
            var runType = interactableData.RunType;

            var challengeGuid = partyRo.OptionalChallengeRunDataGuid;
            var isChallengeRun = !string.IsNullOrEmpty(challengeGuid) && challengeGuid != "K7Lj5nIH";
            
            ui.SetRunType(runType, isChallengeRun);
        }

        /// <summary>
        /// Runs only for interactables with a daily challenge class; the class is shown together
        /// with the starting trinket found through the aux data guid.
        /// </summary>
        private static void TryUpdateClassSelectDisplay(OverheadUI ui, InteractableData interactableData, EntityHandle interactableHandle, WorldState.IReadonly worldStateRo, AssetLibrary assetLibrary)
        {
            InteractableDB.IReadonly interactableDbRo = worldStateRo.GetInteractableDBRo();
            
            if (interactableData.DailyChallengeClass != null)
            {
                var auxDataGuid = interactableDbRo.GetAuxDataGuid(interactableHandle);
                TrinketData? startingTrinket = null;
                if (auxDataGuid != null && !string.IsNullOrEmpty(auxDataGuid) && assetLibrary.TryGetData<TrinketData>(auxDataGuid, out var trinketData))
                {
                    startingTrinket = trinketData;
                }

                // Without a resolvable trinket the display is not set, and an error with the aux
                // guid is logged instead.
                if (startingTrinket != null)
                {
                    ui.SetClassSelectDisplay(interactableData.DailyChallengeClass, startingTrinket, worldStateRo, assetLibrary);
                }
                else
                {
                    Log.Error(LogGroups.UI, $"No TrinketData specified for class select. This is a data issue. Aux data guid: [DDI]{interactableDbRo.GetAuxDataGuid(interactableHandle)}");
                }
            }
        }
    }
}
