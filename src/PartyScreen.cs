/*
 * Keeps a list of party-member display records in step with the party roster and world state, and
 * passes it to the visual only when something has changed. Events subscribed in InitializeInternal
 * are handled once per frame in UpdateInternalWithVisual. Most handlers find the matching member
 * and call UpdatePartyInformation with a single UpdateType flag, so only that part of the record
 * is read again. UpdatePartyInformation also drops members who left and adds new ones with every
 * field filled. SetPartyMemberData sorts the list, attaches predicted values and hashes the
 * result, so the visual is updated only when the hash differs.
 */
using LansaLix.Ares;
using LansaLix.EcsEventSystem;
using Event = LansaLix.EcsEventSystem.Event;
using LansaLix.SharedDataLoader;
using System;
using System.Collections.Generic;
using UnityEngine;
using LansaLix.Ares.SharedSOs;

namespace LansaLix
{
    /// <summary>
    /// The sort layer depends on the tutorial state, through GetSortScreenName. Callers poll
    /// GetSortOrderChanged and reset it with ClearSortOrderChanged.
    /// </summary>
    [ScreenName(ScreenName.Party)]
    public sealed class PartyScreen : BaseScreen<PartyScreenVisual, PartyScreen.Components>
    {
        /// <summary>
        /// Read-only views and shared services that every handler receives as its Components
        /// argument. They are filled once in InitInternal and read on every update.
        /// </summary>
        public sealed class Components : BaseScreen<PartyScreenVisual, Components>.Components
        {
            public WorldState.IReadonly worldState;
            public PartySystem.State.IReadonly partyRo;
            public UnitCombatDB.IReadonly unitCombatDbRo;
            public CombatZoneDB.IReadonly combatZoneDbRo;
            public WorldGenerationDB.IReadonly worldGenerationDbRo;
            public ClientAssetDB clientAssetDb;
            public AssetLibrary assetLibrary;
            public GlobalGameData globalGameData;
            public VisualEffectsSystem.State.IFxRequest vfxState;
            public PlayerAppearanceCache playerAppearanceCache;
            public ClientUnitState.IReadOnly clientUnitStateRo;
            public CombatPreviewSystem.State.IReadonly combatPreviewSystem;

            /// <summary>
            /// worldState is fetched first because the three database views below come from it.
            /// globalGameData is loaded through assetLibrary, so assetLibrary has to be assigned
            /// before it.
            /// </summary>
            public override void InitInternal(ClientApplicationState appState, GameState gameState)
            {
                worldState = appState.WorldClient.GetWorldStateRo();
                partyRo = appState.GetPartyRo();
                unitCombatDbRo = worldState.GetUnitCombatDBRo();
                combatZoneDbRo = worldState.GetCombatZoneDBRo();
                worldGenerationDbRo = worldState.GetWorldGenerationDBRo();
                clientAssetDb = appState.ClientAssetDB;
                assetLibrary = appState.AssetLibrary;
                globalGameData = assetLibrary.GetOrLoadGlobalGameData();
                vfxState = appState.VisualEffectsState;
                playerAppearanceCache = appState.Party.PlayerAppearanceCache;
                clientUnitStateRo = appState.EventOrchestration.ClientUnitStateRo;
                combatPreviewSystem = appState.GetCombatPreviewSystemStateRo();
            }

            /// <summary>
            /// Drops the world state and the three world database views taken from it. The other
            /// references stay assigned until the next InitInternal overwrites them.
            /// </summary>
            public override void DeinitInternal()
            {
                worldState = null;
                unitCombatDbRo = null;
                combatZoneDbRo = null;
                worldGenerationDbRo = null;
            }
        }

        /// <summary>
        /// Each member is a separate bit, so values can be combined and tested with HasFlag. For
        /// example, Turn | Mana is 32 | 16 = 48. ALL is ~0, which sets every bit, so HasFlag is
        /// true for every member.
        /// </summary>
        [Flags]
        public enum UpdateType
        {
            HpEnergyShield = 1 << 0,
            Currency = 1 << 1,
            Level = 1 << 2,
            Customization = 1 << 3,
            Mana = 1 << 4,
            Turn = 1 << 5,
            Class = 1 << 6,
            ALL = ~0,
        }

        /// <summary>
        /// The working list of party rows, owned by this screen. UpdatePartyInformation adds and
        /// removes entries, and handlers change entries in place. It is cleared when the visual is
        /// unregistered, and the same instance is handed to the visual.
        /// </summary>
        private readonly List<PartyMemberVisualData> toProcessPartyMemberData = new List<PartyMemberVisualData>();

        protected override SystemId EventSystemId => SystemId.PartyScreen;

        public override ScreenName GetScreenName()
        {
            return ScreenName.Party;
        }

        public override string GetVisualResourceName()
        {
            return "PartyScreenVisual";
        }

        public override bool DoesBlockInteractions()
        {
            return false;
        }

        /// <summary>
        /// When false, the next update only copies currency into the existing rows and returns. It
        /// is reset on unregister.
        /// </summary>
        private bool hasShownCurrency;
        /// <summary>
        /// Set from the tutorial state and read by GetSortScreenName.
        /// </summary>
        private bool sortAboveTutorialScreen;
        /// <summary>
        /// Sticky: the tutorial handler ORs changes into it, and it stays true until
        /// ClearSortOrderChanged.
        /// </summary>
        private bool sortOrderChanged;
        /// <summary>
        /// The hash of the last data pushed to the visual. -1 marks that nothing has been pushed
        /// yet, so the next push goes through unless the computed hash happens to be -1.
        /// </summary>
        private int lastPartyHash = -1;

        public override ScreenName GetSortScreenName()
        {
            if (sortAboveTutorialScreen)
                return ScreenName.AboveTutorial;
            return ScreenName.Party;
        }

        /// <summary>
        /// True once the sort screen has switched since the last ClearSortOrderChanged. The caller
        /// must clear it after reacting.
        /// </summary>
        public bool GetSortOrderChanged()
        {
            return sortOrderChanged;
        }

        /// <summary>
        /// Handlers receive (event, wasQueued, Components). The lambdas below take the relevant
        /// entity handle out of each event's payload and pass it, with Components, to a shared
        /// handler.
        /// </summary>
        protected override void InitializeInternal(Components comps, IScreenOpenParams screenParams = null)
        {
            // Party refresh and world sync both lead to a full refresh of every member.
            EventHandlers.Subscribe<EventPartyRefreshed>(comps.events, HandlePartyEvent);
            EventHandlers.Subscribe<EventScreenWorldSync>(comps.events, HandlePartyEvent);
            EventHandlers.Subscribe<EventOnUnitAdded>(comps.events, HandleEventOnUnitAdded);
            EventHandlers.Subscribe<EventOnUnitResourceModified>(comps.events, HandleEventOnUnitResourceModified);
            EventHandlers.Subscribe<EventOnUnitStatModified>(comps.events, HandleEventOnStatModified);
            EventHandlers.Subscribe<EventOnTurnPhaseAdvanced>(comps.events, HandleEventOnTurnPhaseAdvanced);
            // Exiting combat and the end-turn and resume-turn results, both successes and
            // failures, all go to HandleTurnEvent. The failure events carry the handle as
            // PlayerEntityHandle rather than in a WorldStateChange.
            EventHandlers.Subscribe<EventOnUnitExitCombat>(comps.events, (ev, a, b) => HandleTurnEvent(ev.WorldStateChange.UnitEntityHandle, b));
            EventHandlers.Subscribe<EventOnResumeTurnSucceeded>(comps.events, (ev, _, c) => HandleTurnEvent(ev.WorldStateChange.UnitEntityHandle, c));
            EventHandlers.Subscribe<EventOnResumeTurnStateRequestFailed>(comps.events, (ev, _, d) => HandleTurnEvent(ev.PlayerEntityHandle, d));
            EventHandlers.Subscribe<EventOnEndTurnRequestSucceeded>(comps.events, (ev, _, e) => HandleTurnEvent(ev.WorldStateChange.UnitEntityHandle, e));
            EventHandlers.Subscribe<EventOnEndTurnStateRequestFailed>(comps.events, (ev, _, f) => HandleTurnEvent(ev.PlayerEntityHandle, f));
            // The new amount comes straight from the event payload and is not read back from the
            // inventory database.
            EventHandlers.Subscribe<EventOnUnitGainedCurrency>(comps.events, (ev, _, g) => HandleCurrencyEvent(ev.WorldStateChange.UnitEntityHandle, ev.WorldStateChange.CurrencyType, ev.WorldStateChange.NewCurrencyAmount));
            EventHandlers.Subscribe<EventOnLeveledUp>(comps.events, (ev, _, h) => HandleLevelEvent(ev.WorldStateChange.SourceEntityHandle, h));
            EventHandlers.Subscribe<EventOnCharacterClassSet>(comps.events, (ev, _, i) => HandleClassEvent(ev.WorldStateChange.UnitEntityHandle, i));
            EventHandlers.Subscribe<EventOnCosmeticChanged>(comps.events, HandleEventOnCosmeticAttached);
            EventHandlers.Subscribe<EventOnCharacterCustomizationSet>(comps.events, (ev, _, j) => HandleCustomizationEvent(ev.WorldStateChange.PlayerEntityHandle, j));
            EventHandlers.Subscribe<EventOnCharacterHairTintSet>(comps.events, (ev, _, l) => HandleCustomizationEvent(ev.WorldStateChange.PlayerUnitHandle, l));
            EventHandlers.Subscribe<EventOnCharacterFaceDecalsSet>(comps.events, (ev, _, m) => HandleCustomizationEvent(ev.WorldStateChange.PlayerUnitHandle, m));
            EventHandlers.Subscribe<EventOnCharacterBodyTintSet>(comps.events, (ev, _, o) => HandleCustomizationEvent(ev.WorldStateChange.PlayerUnitHandle, o));
            // A class change refreshes the class data first and then the customization data for
            // the same unit.
            EventHandlers.Subscribe<EventOnPlayerClassChanged>(comps.events, (ev, a, p) => { HandleClassEvent(ev.WorldStateChange.PlayerUnitHandle, p); HandleCustomizationEvent(ev.WorldStateChange.PlayerUnitHandle, p); });
            EventHandlers.Subscribe<EventOpenUpgradeDraftScreen>(comps.events, HandleEventOpenUpgradeDraftScreen);
            EventHandlers.Subscribe<EventCloseUpgradeDraftScreen>(comps.events, HandleEventCloseUpgradeDraftScreen);
            EventHandlers.Subscribe<EventOnTutorialStateChanged>(comps.events, HandleEventOnTutorialStateChanged);
            EventHandlers.Subscribe<EventPartyMatchmakingStart>(comps.events, HandleEventPartyMatchmakingStart);
            EventHandlers.Subscribe<EventPartyMatchmakingEnd>(comps.events, HandleEventPartyMatchmakingEnd);
        }

        /// <summary>
        /// Sorts the rows, sets predicted HP/shield, and calls visual.SetPartyMemberData only when
        /// the hash of the rows plus the screen flags differs from the last push. isInParty means
        /// more than one row is present.
        /// </summary>
        private void SetPartyMemberData(PartyScreenVisual visual, Components comps)
        {
            bool isHub = comps.worldGenerationDbRo.IsCurrentWorldHub();
            bool isInParty = toProcessPartyMemberData.Count > 1;
            bool isOfflineMode = comps.offline.IsOfflineMode();
            bool isMatchmakingInProgress = comps.partyRo.IsMatchmakingInProgress;
            EntityHandle playerEntHandle = comps.networkRo.LocalEntityHandleInWorld;

            // Sort so local player is first followed by alphabetical names
            toProcessPartyMemberData.Sort((a, b) =>
            {
                // The sort key is 0 for the local player and 1 for anyone else, so the local
                // player always comes first. Ties are ordered by a case-insensitive invariant name
                // compare. For example, local "Zed" comes before "amy", and "amy" comes before
                // "Bob".
                int localPlayerA = a.entityHandle == playerEntHandle ? 0 : 1;
                int localPlayerB = b.entityHandle == playerEntHandle ? 0 : 1;
                if (localPlayerA != localPlayerB) 
                    return localPlayerA.CompareTo(localPlayerB);
                return String.Compare(a.characterName, b.characterName, StringComparison.InvariantCultureIgnoreCase);
            });

            // Find predicted hp/shield ahead of time
            bool isPlayerTurn = comps.combatPreviewSystem.IsPlayerTurn;
            // Read before the loop and hashed below, so a change in preview visibility alone
            // causes a push.
            bool showPredictedValues = comps.combatPreviewSystem.DisplayFullPreviewInformation;
            foreach (PartyMemberVisualData data in toProcessPartyMemberData)
            {
                EntityHandle dataEntityHandle = data.entityHandle;
                // A prediction is kept only when the handle is valid, current HP is known, the
                // preview system has a value, and the client unit state knows the unit's combat
                // status. Otherwise it is set to null, so no prediction from an earlier frame is
                // left in place.
                if (dataEntityHandle.IsValid && data.hpEnergyShield.HasValue && comps.combatPreviewSystem.TryGetPredictedTurnPhaseHpEnergyShield(dataEntityHandle, out HpEnergyShield predictedHpEnergyShield) && comps.clientUnitStateRo.TryGetUnitIsInCombat(dataEntityHandle, out bool isInCombat))
                    data.predictedHpEnergyShield = predictedHpEnergyShield;
                else
                    data.predictedHpEnergyShield = null;
            }

            // The hash is taken after sorting and after setting predictions, so order changes and
            // predicted values both count toward the result.
            VerifyHash hash = new VerifyHash(null);
            hash.AdvanceList(toProcessPartyMemberData);
            hash.Advance(isHub);
            hash.Advance(isInParty);
            hash.Advance(isOfflineMode);
            hash.Advance(isPlayerTurn);
            hash.Advance(showPredictedValues);
            hash.Advance(isMatchmakingInProgress);

            // An equal hash means nothing relevant changed, so the visual is not touched this
            // frame.
            int hashInt = hash.hash;
            if (lastPartyHash == hashInt)
                return;
            lastPartyHash = hashInt;

            // Two flags are computed here: being in a hub while online, and being outside a hub
            // with more than one row. For example, in a hub while offline the first is false, and
            // outside a hub alone the second is false.
            visual.SetPartyMemberData(toProcessPartyMemberData, isHub && !isOfflineMode, !isHub && isInParty, isPlayerTurn, isMatchmakingInProgress, showPredictedValues, playerEntHandle, comps.vfxState, comps.playerAppearanceCache, comps.worldState, comps.assetLibrary);
        }

        /// <summary>
        /// The visual's callbacks need Components, so each one queues its work through AddCallback
        /// instead of acting directly. Initialize is called after all the callbacks are assigned.
        /// </summary>
        protected override void OnRegisterVisual(PartyScreenVisual visual, Components comps)
        {
            visual.OnFriendsButtonSelected = () => AddCallback(a => HandleFriendsButtonSelected(a));
            visual.OnFriendsButtonHovered = (title, description, pos) => AddCallback(b => b.events.AddEvent(EventHoverUI.Create(b.networkRo.LocalEntityHandleInWorld, title, description, null, pos, pos, TooltipAnchor.LeftCenter)));
            visual.OnFriendsButtonUnhovered = () => AddCallback(c => c.events.AddEvent(EventUnhoverUI.Create()));
            // Toggles the details screen: closes it if it is open and visible, and opens it
            // otherwise.
            visual.OnPartyDetailsButtonSelected = () => AddCallback(d =>
            {
                if (d.screens.IsScreenOpenAndVisible(ScreenName.PartyDetails, out _))
                    d.events.AddEvent(EventClosePartyDetailsScreen.Create());
                else
                    d.events.AddEvent(EventOpenPartyDetailsScreen.Create());
            });
            visual.OnMatchmakingCanceled = () => AddCallback(e => e.events.AddEvent(EventPartyMatchmakingEnd.Create()));
            visual.OnPlayerInteractButtonSelected = (characterName, playerId) => AddCallback(f =>
            {
                // Ignores the click when either the name or the player id is missing, so no
                // interact screen opens for a row without an identity.
                if (string.IsNullOrEmpty(characterName) || string.IsNullOrEmpty(playerId))
                    return;

                f.events.AddEvent(EventOpenPlayerInteractScreen.Create(characterName, playerId, false));
            });

            visual.Initialize(comps.clientAssetDb, comps.events.GetEventDB(), comps.resources, comps.assetLibrary);
        }

        /// <summary>
        /// Resetting these makes the next registration refill currency first and push fresh data
        /// regardless of the last hash.
        /// </summary>
        protected override void OnUnRegisterVisual(Components comps)
        {
            toProcessPartyMemberData.Clear();
            hasShownCurrency = false;
            lastPartyHash = -1;
        }

        /// <summary>
        /// No events are handled until the local entity is valid and present in the unit combat
        /// database.
        /// </summary>
        protected override void UpdateInternalWithVisual(PartyScreenVisual visual, Components comps)
        {
            UnitCombatDB.IReadonly unitCombatDb = comps.unitCombatDbRo;

            if (comps.networkRo.LocalEntityHandleInWorld.IsInvalid)
                return;

            if (!unitCombatDb.GetHasEntity(comps.networkRo.LocalEntityHandleInWorld))
                return;

            // Queued events are dispatched here, so every handler runs during this update with the
            // current Components.
            EventHandlers.HandleEvents(comps.events, comps);

            // On the first frame after registration, only currency is copied for rows that have
            // inventory, and the method returns without an HP refresh or a push.
            if(!hasShownCurrency)
            {
                InventoryDB.IReadonly inventoryDB = comps.worldState.GetInventoryDBRo();

                foreach(PartyMemberVisualData partyMemberData in toProcessPartyMemberData)
                {
                    EntityHandle entity = partyMemberData.entityHandle;

                    if (!inventoryDB.GetHasEntity(entity))
                        continue;

                    partyMemberData.currentRunCurrency = inventoryDB.GetCurrencyAmount(entity, CurrencyType.Run);
                    partyMemberData.currentGlyphCurrency = inventoryDB.GetCurrencyAmount(entity, CurrencyType.Gold);
                    partyMemberData.currentTrinketCurrency = inventoryDB.GetCurrencyAmount(entity, CurrencyType.Trinket);
                }

                hasShownCurrency = true;
                return;
            }

            // Every later frame refreshes HP/shield for all members with no filter, which also
            // reconciles membership. It then lets SetPartyMemberData decide whether to push, and
            // redraws the character renders.
            UpdatePartyInformation(comps, UpdateType.HpEnergyShield);
            SetPartyMemberData(visual, comps);
            visual.UpdateCharacterRenders(comps.vfxState, comps.worldState);
        }

        /// <summary>
        /// Non-player units are ignored. For a player, every field is refreshed for that entity.
        /// </summary>
        private void HandleEventOnUnitAdded(EventOnUnitAdded ev, bool wasQueued, Components comps)
        {
            if (GetVisualSpecific() != null 
                && UnitCombatDBHelper.GetUnitIsPlayer(comps.unitCombatDbRo, ev.WorldStateChange.EntityHandle))
                UpdatePartyInformation(comps, UpdateType.ALL, ev.WorldStateChange.EntityHandle);
        }

        /// <summary>
        /// Shared by the party refresh and world sync events. It refreshes all fields of all
        /// members.
        /// </summary>
        private void HandlePartyEvent(Event ev, bool wasQueued, Components comps)
        {
            if (GetVisualSpecific() == null)
                return;

            UpdatePartyInformation(comps, UpdateType.ALL);
        }

        /// <summary>
        /// Writes the amount into the row for this entity only. An entity with no row is ignored,
        /// and other currency types leave the row unchanged.
        /// </summary>
        private void HandleCurrencyEvent(EntityHandle entHandle, CurrencyType currencyType, long newCurrency)
        {
            if(GetVisualSpecific() == null)
                return;
            
            foreach (PartyMemberVisualData data in toProcessPartyMemberData)
            {
                if (data.entityHandle != entHandle)
                    continue;

                if(currencyType == CurrencyType.Run)
                    data.currentRunCurrency = newCurrency;

                if (currencyType == CurrencyType.Gold)
                    data.currentGlyphCurrency = newCurrency;

                if (currencyType == CurrencyType.Trinket)
                    data.currentTrinketCurrency = newCurrency;

                break;
            }
        }

        /// <summary>
        /// Refreshes level data only if the entity already has a row.
        /// </summary>
        private void HandleLevelEvent(EntityHandle entHandle, Components comps)
        {
            if (GetVisualSpecific() == null)
                return;

            foreach (PartyMemberVisualData data in toProcessPartyMemberData)
            {
                if (data.entityHandle != entHandle)
                    continue;

                UpdatePartyInformation(comps, UpdateType.Level, data.entityHandle);
                break;
            }
        }

        /// <summary>
        /// Refreshes class data only if the entity already has a row.
        /// </summary>
        private void HandleClassEvent(EntityHandle entHandle, Components comps)
        {
            if (GetVisualSpecific() == null)
                return;

            foreach (PartyMemberVisualData data in toProcessPartyMemberData)
            {
                if (data.entityHandle != entHandle)
                    continue;

                UpdatePartyInformation(comps, UpdateType.Class, data.entityHandle);
                break;
            }
        }

        /// <summary>
        /// Refreshes turn state only if the entity already has a row.
        /// </summary>
        private void HandleTurnEvent(EntityHandle entHandle, Components comps)
        {
            if (GetVisualSpecific() == null)
                return;

            foreach (PartyMemberVisualData data in toProcessPartyMemberData)
            {
                if (data.entityHandle != entHandle)
                    continue;

                UpdatePartyInformation(comps, UpdateType.Turn, entHandle);
                break;
            }
        }

        /// <summary>
        /// Iterates a pooled copy because UpdatePartyInformation can remove and add rows in
        /// toProcessPartyMemberData, which would break enumeration of the live list. Each call is
        /// filtered to one entity.
        /// </summary>
        private void HandleEventOnTurnPhaseAdvanced(EventOnTurnPhaseAdvanced ev, bool wasQueued, Components comps)
        {
            if (GetVisualSpecific() == null)
                return;

            using (GenericPools.GetList(out List<PartyMemberVisualData> copyPartyMemberData, toProcessPartyMemberData))
            {
                foreach (PartyMemberVisualData data in copyPartyMemberData)
                    UpdatePartyInformation(comps, UpdateType.Turn, data.entityHandle);
            }
        }

        /// <summary>
        /// Only mana point changes matter here. The new value is stored right away, and then the
        /// Mana refresh reads current and max mana again.
        /// </summary>
        private void HandleEventOnUnitResourceModified(EventOnUnitResourceModified ev, bool wasQueued, Components comps)
        {
            if (GetVisualSpecific() == null)
                return;

            if (ev.WorldStateChange.ResourceType != ResourceType.ManaPoints)
                return;

            bool needRefresh = false;
            foreach (PartyMemberVisualData data in toProcessPartyMemberData)
            {
                if (data.entityHandle != ev.WorldStateChange.UnitEntityHandle)
                    continue;

                data.currentMana = ev.WorldStateChange.NewValue;
                needRefresh = true;
                break;
            }
            
            if(needRefresh)
                UpdatePartyInformation(comps, UpdateType.Mana, ev.WorldStateChange.UnitEntityHandle);
        }

        private void HandleEventOnStatModified(EventOnUnitStatModified ev, bool wasQueued, Components comps)
        {
            if (GetVisualSpecific() == null)
                return;

            // This is the same stat id that UpdatePartyInformation reads for maxMana, so a change
            // to it refreshes the mana fields.
            if (ev.WorldStateChange.StatDataGuid == "bFwnYuVx")
                UpdatePartyInformation(comps, UpdateType.Mana, ev.WorldStateChange.UnitEntityHandle);
        }

        /// <summary>
        /// Only proceeds when the cosmetic id resolves in the asset library.
        /// </summary>
        private void HandleEventOnCosmeticAttached(EventOnCosmeticChanged ev, bool wasQueued, Components comps)
        {
            string cosmeticId = ev.WorldStateChange.CosmeticDataId;
            if (!comps.assetLibrary.TryGetData(cosmeticId, out CosmeticData cosmeticData))
                return;
            HandleCustomizationEvent(ev.WorldStateChange.UnitEntityHandle, comps);
        }

        /// <summary>
        /// Refreshes the nameplate and marks the render for redraw, but only for an entity that
        /// already has a row.
        /// </summary>
        private void HandleCustomizationEvent(EntityHandle entHandle, Components comps)
        {
            if (GetVisualSpecific() == null)
                return;

            foreach (PartyMemberVisualData data in toProcessPartyMemberData)
            {
                if (data.entityHandle != entHandle)
                    continue;

                UpdatePartyInformation(comps, UpdateType.Customization, entHandle);
                break;
            }
        }

        /// <summary>
        /// First drops rows whose appearance id is not in the roster or whose appearance is not in
        /// the world. It then walks the roster, adding rows for new members and updating the roster
        /// fields of existing ones. Finally it re-reads the world data selected by updateType. A
        /// passed handle limits the world-data refresh to that entity's existing row.
        /// </summary>
        private void UpdatePartyInformation(Components comps, UpdateType updateType, EntityHandle? passedEntityHandle = null)
        {
            // A null handle becomes InvalidEntity, which turns the filter off below.
            EntityHandle filterEntityHandle = passedEntityHandle ?? EntityHandle.InvalidEntity;
            UnitCombatDB.IReadonly unitCombatDb = comps.worldState.GetUnitCombatDBRo();
            EntityHandle localEntityHandleInWorld = comps.networkRo.LocalEntityHandleInWorld;
            
            if (localEntityHandleInWorld.IsInvalid)
                return;

            CharacterClassDB.IReadonly characterClassDb = comps.worldState.GetCharacterClassDBRo();
            InventoryDB.IReadonly inventoryDb = comps.worldState.GetInventoryDBRo();
            UnitResourceDB.IReadonly unitResourceDb = comps.worldState.GetUnitResourceDBRo();

            if (unitCombatDb.GetHasEntity(localEntityHandleInWorld) == false)
                return;
            
            PartySystem.State.IReadonly partyRo = comps.partyRo;
            Ares.Networking.PartyMember[] members = partyRo.Members;
            // Iterates backwards so that RemoveAt does not shift the indexes still to be visited.
            for (int i = toProcessPartyMemberData.Count - 1; i >= 0; i--)
            {
                IPlayerAppearance playerAppearance = toProcessPartyMemberData[i].playerAppearance;
                if (members.Contains(playerAppearance.Id) == false || playerAppearance.IsInWorld(inventoryDb) == false)
                    toProcessPartyMemberData.RemoveAt(i);
            }

            // With no roster members, nothing is added or updated.
            if (members.Length == 0)
                return;
            foreach (Ares.Networking.PartyMember member in members)
            {
                PlayerAppearanceId appearanceId = new PlayerAppearanceId(member);
                EntityHandle entityHandle = unitCombatDb.GetEntityHandleByPlayerIdCharacterId(member.playerId, member.characterId);
                // An invalid appearance id never matches an existing row, so that member is
                // treated as new.
                PartyMemberVisualData toProcessPartyMemberDatum = appearanceId.IsValid ? toProcessPartyMemberData.Find(appearanceId) : null;
                if (toProcessPartyMemberDatum == null)
                    //add
                {
                    IPlayerAppearance playerAppearance;
                    // A member present in the world gets a live appearance and a cache entry.
                    // Otherwise a cached appearance is used if one exists, or the null appearance
                    // if not.
                    if (entityHandle.IsValid)
                    {
                        playerAppearance = new PlayerAppearanceInWorld(entityHandle, entityHandle == localEntityHandleInWorld, unitCombatDb);
                        comps.playerAppearanceCache.AddEntry(entityHandle, entityHandle == localEntityHandleInWorld, comps.worldState, comps.assetLibrary);
                    }
                    else
                    {
                        if (comps.playerAppearanceCache.TryGetEntry(appearanceId, out PlayerAppearanceCached playerAppearanceCached))
                            playerAppearance = playerAppearanceCached;
                        else
                            playerAppearance = PlayerAppearanceNull.Null;
                    }
                    toProcessPartyMemberDatum = new PartyMemberVisualData
                    {
                        characterName = member.characterDisplayName,
                        playerId = member.playerId,
                        partyLeader = member.isLeader,
                        entityHandle = entityHandle,
                        playerAppearance = playerAppearance,
                        refreshCharacterRender = true,
                    };
                    // This assigns to the parameter, so any members processed after this one in
                    // the same call also get every field refreshed.
                    updateType = UpdateType.ALL;
                    toProcessPartyMemberData.Add(toProcessPartyMemberDatum );
                }
                else
                //update
                {
                    // Roster fields are updated for every existing row, even when the filter skips
                    // that row's world-data refresh.
                    toProcessPartyMemberDatum.characterName = member.characterDisplayName;
                    toProcessPartyMemberDatum.playerId = member.playerId;
                    toProcessPartyMemberDatum.partyLeader = member.isLeader;
                    toProcessPartyMemberDatum.entityHandle = entityHandle;
                    
                    if (filterEntityHandle.IsValid && entityHandle != filterEntityHandle)
                        continue;
                }

                // Without an entity in the world, a row keeps only its roster fields.
                if (entityHandle.IsInvalid)
                    continue;

                if (updateType.HasFlag(UpdateType.HpEnergyShield))
                {
                    // Starts from the combat database values and is overridden by the client unit
                    // state when that state has data and a combat status for the unit.
                    toProcessPartyMemberDatum.hpEnergyShield = UnitCombatDBHelper.GetHpEnergyShieldStats(entityHandle, unitCombatDb);
                    ClientUnitState.IReadOnly clientUnitStateRo = comps.clientUnitStateRo;
                    if (clientUnitStateRo.HasUnit(entityHandle) && clientUnitStateRo.TryGetCurrentUnitStateData(entityHandle, out ClientUnitState.ClientUnitStateData currentUnitStateData) && clientUnitStateRo.TryGetUnitIsInCombat(entityHandle, out bool isInCombat))
                        toProcessPartyMemberDatum.hpEnergyShield = currentUnitStateData.hpEnergyShield;
                }

                if (updateType.HasFlag(UpdateType.Turn))
                {
                    // A unit outside any combat zone, or whose zone has no combat state, is
                    // treated as not being on the player turn.
                    EntityHandle combatZoneEntityHandleUnit = comps.unitCombatDbRo.GetCombatZoneEntityHandle(entityHandle);

                    bool isDead = comps.unitCombatDbRo.GetIsDead(entityHandle);
                    bool isOurTurn = false;
                    if (combatZoneEntityHandleUnit.IsValid && comps.combatZoneDbRo.TryGetCombatStateRo(combatZoneEntityHandleUnit, out CombatState.IReadonly combatStateUnit))
                    {
                        isOurTurn = combatStateUnit.GetTurnPhaseStateMachineRo().GetCurrentTurnPhase() == TurnPhase.PlayerTurn;
                        if (isOurTurn)
                        {
                            // During a player turn, maxMana is reset and the Mana flag is added,
                            // so mana is read again later in this same pass.
                            toProcessPartyMemberDatum.maxMana = -1;
                            updateType = updateType | UpdateType.Mana;
                        }
                    }

                    // For example, a dead unit is always shown as ended. A live unit is shown as
                    // ended only if it is the player turn and the unit has ended its turn, and
                    // never during any other phase.
                    toProcessPartyMemberDatum.hasEndedTurn = isDead || (isOurTurn && unitCombatDb.GetHasEndedTurnState(entityHandle));
                }

                if (updateType.HasFlag(UpdateType.Mana))
                {
                    toProcessPartyMemberDatum.currentMana = unitResourceDb.GetResourceCount(entityHandle, ResourceType.ManaPoints);

                    int maxMana = unitCombatDb.GetFunctionalStat(entityHandle, "bFwnYuVx");
                    // The maximum is never below the current value. For example, current 5 with a
                    // stat of 3 gives a maximum of 5.
                    toProcessPartyMemberDatum.maxMana = Math.Max(toProcessPartyMemberDatum.currentMana, maxMana);
                }
                
                if (updateType.HasFlag(UpdateType.Currency))
                {
                    toProcessPartyMemberDatum.currentRunCurrency = inventoryDb.GetCurrencyAmount(entityHandle, CurrencyType.Run);
                    toProcessPartyMemberDatum.currentGlyphCurrency = inventoryDb.GetCurrencyAmount(entityHandle, CurrencyType.Gold);
                    toProcessPartyMemberDatum.currentTrinketCurrency = inventoryDb.GetCurrencyAmount(entityHandle, CurrencyType.Trinket);
                }

                if (updateType.HasFlag(UpdateType.Level))
                {
                    // The difficulty tier uses the larger of the two stats. For example, forced 2
                    // and selected 4 gives tier data for 4.
                    toProcessPartyMemberDatum.currentLevel = unitCombatDb.GetFunctionalStat(entityHandle, "ggntvzpF");
                    
                    int difficultyForcedLevel = comps.unitCombatDbRo.GetFunctionalStat(entityHandle, "YhryT6Wf");
                    int difficultySelectedLevel = comps.unitCombatDbRo.GetFunctionalStat(entityHandle, "gQKLeQ3n");
                    int difficultyLevel = Math.Max(difficultyForcedLevel, difficultySelectedLevel);

                    toProcessPartyMemberDatum.difficultyLevelData = DifficultyHelper.GetDifficultyTierData(comps.globalGameData, difficultyLevel, out _);
                }

                if (updateType.HasFlag(UpdateType.Class))
                {
                    // If the class lookup fails, the previous icon address is kept.
                    if (CharacterClassDBHelper.TryGetCharacterClassData(entityHandle, characterClassDb, comps.assetLibrary, out CharacterClassData characterClassData))
                        toProcessPartyMemberDatum.addressableClassIcon = characterClassData.AssetAddressIcon24;

                    toProcessPartyMemberDatum.refreshCharacterRender = true;
                }

                if (updateType.HasFlag(UpdateType.Customization))
                {
                    // Without a nameplate cosmetic, the address is cleared to an empty string
                    // rather than kept.
                    if (CosmeticsHelper.TryGetCosmeticInSlot(entityHandle, CosmeticSlotType.Nameplate, inventoryDb, characterClassDb, comps.assetLibrary, out CosmeticData collectible))
                        toProcessPartyMemberDatum.addressableNameplate = collectible.AssetAddressNameplate;
                    else
                        toProcessPartyMemberDatum.addressableNameplate = string.Empty;

                    toProcessPartyMemberDatum.refreshCharacterRender = true;
                }
            }
        }

        /// <summary>
        /// Closes the invite screen if it is open. Otherwise it opens the invite screen only inside
        /// a hub. The hover tooltip is always dismissed.
        /// </summary>
        private void HandleFriendsButtonSelected(Components comps)
        {
            if (comps.screens.IsScreenOpenAndVisible(ScreenName.PartyInvite, out _))
                comps.events.AddEvent(EventClosePartyInviteScreen.Create());
            else if (comps.worldGenerationDbRo.IsCurrentWorldHub())
                comps.events.AddEvent(EventOpenPartyInviteScreen.Create());
            
            comps.events.AddEvent(EventUnhoverUI.Create());
        }

        /// <summary>
        /// Hides the banner while the upgrade draft screen is open. It does nothing without a
        /// visual.
        /// </summary>
        private void HandleEventOpenUpgradeDraftScreen(EventOpenUpgradeDraftScreen ev, bool wasQueued, Components comps)
        {
            PartyScreenVisual visual = GetVisualSpecific();
            if (visual != null)
                visual.SetDisplayBanner(false);
        }

        /// <summary>
        /// Shows the banner again when the upgrade draft screen closes.
        /// </summary>
        private void HandleEventCloseUpgradeDraftScreen(EventCloseUpgradeDraftScreen ev, bool wasQueued, Components comps)
        {
            PartyScreenVisual visual = GetVisualSpecific();
            if (visual != null)
                visual.SetDisplayBanner(true);
        }

        /// <summary>
        /// The OR keeps a pending change until it is cleared. For example, going from false to true
        /// sets the flag, while going from true to true leaves it as it was.
        /// </summary>
        private void HandleEventOnTutorialStateChanged(EventOnTutorialStateChanged ev, bool wasQueued, Components comps)
        {
            if (GetVisualSpecific() == null)
                return;
            
            bool prevSortAbove = sortAboveTutorialScreen;
            sortAboveTutorialScreen = ev.CurrentState.HighlightPartyScreenButton;

            sortOrderChanged |= prevSortAbove != sortAboveTutorialScreen;
        }

        /// <summary>
        /// Matchmaking progress is part of the hash, so pushing right away shows the new state
        /// without waiting for the next frame.
        /// </summary>
        private void HandleEventPartyMatchmakingStart(EventPartyMatchmakingStart ev, bool wasQueued, Components comps)
        {
            PartyScreenVisual visual = GetVisualSpecific();
            if (visual == null)
                return;

            SetPartyMemberData(visual, comps);
        }

        /// <summary>
        /// Same as the start handler: the matchmaking flag changes the hash, so the data is pushed
        /// right away.
        /// </summary>
        private void HandleEventPartyMatchmakingEnd(EventPartyMatchmakingEnd ev, bool wasQueued, Components comps)
        {
            PartyScreenVisual visual = GetVisualSpecific();
            if (visual == null)
                return;

            SetPartyMemberData(visual, comps);
        }

        public void ClearSortOrderChanged()
        {
            sortOrderChanged = false;
        }

        /// <summary>
        /// Returns the offscreen vector when no visual is registered.
        /// </summary>
        public Vector3 GetWorldPositionForPartyButton()
        {
            PartyScreenVisual visual = GetVisualSpecific();
            if(visual == null)
                return FixedPointyUnityExtensions.OffscreenVector;

            return visual.GetWorldPositionForPartyButton();
        }
    }
}
