/*
 * Applies player character appearance to unit viewers in response to world events: body tint, hair
 * tints and face decals. Event handlers are registered on the shared State's handler set. Update
 * hands pending events to QueueEvents unless it is in the World state with a valid local entity
 * present in the combat database; in that case it runs HandleEvents and then checks the decal sets
 * whose assets are loading. Tints go straight to the player viewer, while face decals go through
 * State.LoadFaceDecalSet, which starts asset loads and records each set per unit.
 * UpdateCheckAndDispatchLoadedDecalSets later takes the completely loaded sets, corrects their
 * positions, renders them through the face decal controller and passes the resulting texture to
 * the viewer.
 */
using System;
using System.Collections.Generic;
using LansaLix.Ares;
using LansaLix.Ares.SharedSOs;
using LansaLix.EcsEventSystem;
using LansaLix.Logging;
using LansaLix.SharedDataLoader;
using UnityEngine;

namespace LansaLix
{
    public sealed partial class CharacterCustomizationSystem : EcsSystem<CharacterCustomizationSystem.Components>
    {
        /// <summary>
        /// Registers one handler per event type on the long-lived State's handler set. HandleEvents
        /// in Update invokes them and passes these Components as their context.
        /// </summary>
        public override void Initialize(Components comps)
        {
            comps.characterCustomization.eventHandlers.Subscribe<EventOnUnitAdded>(comps.events, HandleEventOnUnitAdded, loggable: true);
            comps.characterCustomization.eventHandlers.Subscribe<EventOnUnitRemoved>(comps.events, HandleEventOnUnitRemoved, loggable: true);
            comps.characterCustomization.eventHandlers.Subscribe<EventOnCharacterBodyTintSet>(comps.events, HandleEventOnCharacterBodyTintSet, loggable: true);
            comps.characterCustomization.eventHandlers.Subscribe<EventOnCharacterHairTintSet>(comps.events, HandleEventOnCharacterHairTintSet, loggable: true);
            comps.characterCustomization.eventHandlers.Subscribe<EventOnCharacterFaceDecalsSet>(comps.events, HandleEventOnCharacterFaceDecalsSet, loggable: true);
        }

        /// <summary>
        /// A single UnsubscribeAll call removes every subscription that Initialize made on this
        /// event system.
        /// </summary>
        public override void Deinitialize(Components comps)
        {
            comps.characterCustomization.eventHandlers.UnsubscribeAll(comps.events);
        }

        /// <summary>
        /// Looks the controller up by name in the resource registry; if the lookup returns null,
        /// nothing is cleaned up.
        /// </summary>
        public override void OnEnterState_WorldTransitionOut(Components comps, bool transitionInFailed)
        {
            CharacterFaceDecalController characterFaceDecalController = comps.resourcesRo.GetResource<CharacterFaceDecalController>("CharacterFaceDecalController");
            if (characterFaceDecalController != null)
            {
                characterFaceDecalController.CleanupDecalsForAllUnits();
            }
        }
        
        /// <summary>
        /// Three gates come before handling: the World state, a valid local entity handle, and that
        /// entity being present in the combat database. If any gate fails, events go to QueueEvents
        /// instead of HandleEvents and decal dispatch is skipped for the frame.
        /// </summary>
        public override void Update(Components comps, GameState gameState)
        {
            if (gameState != GameState.World)
            {
                comps.characterCustomization.eventHandlers.QueueEvents(comps.events);
                return;
            }
            
            if (comps.networkRo.LocalEntityHandle.IsInvalid)
            {
                Log.Assert(LogGroups.Engine, false);
                comps.characterCustomization.eventHandlers.QueueEvents(comps.events);
                return;
            }
            
            // A valid handle is not enough on its own; while the local unit is absent from the
            // combat database, handling waits.
            if (!comps.unitCombatDbRo.GetHasEntity(comps.networkRo.LocalEntityHandle))
            {
                comps.characterCustomization.eventHandlers.QueueEvents(comps.events);
                return;
            }
            
            // Handlers run before the decal scan, so sets started by handlers this frame are
            // already in loadingCharacterDecalSets when the scan runs.
            comps.characterCustomization.eventHandlers.HandleEvents(comps.events, comps);

            CharacterFaceDecalController characterFaceDecalController = comps.resourcesRo.GetResource<CharacterFaceDecalController>("CharacterFaceDecalController");
            if (characterFaceDecalController != null)
            {
                // The lambda adapts the out-parameter viewer lookup into the tuple shape the
                // static method expects, so that method does not depend on Components.
                UpdateCheckAndDispatchLoadedDecalSets(
                    comps.characterCustomization,
                    playerEntityHandle =>
                    {
                        bool result = comps.viewers.TryGetViewer(playerEntityHandle, out IDataViewerUnitPlayer viewer);
                        return (result, viewer);
                    },
                    comps.clientAssetDb,
                    characterFaceDecalController,
                    comps.assetLibrary);
            }
            else
            {
                Log.Warning(LogGroups.Gameplay, "Unable to get face decal controller component when setting new character face decals");
            }
        }
    
        /// <summary>
        /// Makes two passes. The first only collects the handles whose decal sets are completely
        /// loaded, because the second removes entries, and a Dictionary cannot be changed while it
        /// is being enumerated. Each collected handle leaves the dictionary after one attempt,
        /// whether the viewer lookup and decal update succeed or not; it comes back only through a
        /// new LoadFaceDecalSet call. Sets still loading stay for a later frame.
        /// </summary>
        public static void UpdateCheckAndDispatchLoadedDecalSets(State characterCustomization, Func<EntityHandle, (bool success, IDataViewerUnitPlayer viewer)> getViewer, ClientAssetDB clientAssetDb, CharacterFaceDecalController characterFaceDecalController, AssetLibrary assetLibrary)
        {
            GlobalGameData globalGameData = assetLibrary.GetOrLoadGlobalGameData();
            
            // GetList hands back a disposable, which the using block disposes when the scan ends.
            using (GenericPools.GetList(out List<EntityHandle> playerUnitLoadingBlocked))
            {
                foreach (KeyValuePair<EntityHandle, IList<LoadedFaceDecal>> loadingCharacterDecalSet in characterCustomization.loadingCharacterDecalSets)
                {
                    EntityHandle playerEntityHandle = loadingCharacterDecalSet.Key;
                    IList<LoadedFaceDecal> loadedFaceDecals = loadingCharacterDecalSet.Value;

                    if (CharacterFaceDecalHelper.IsCharacterFaceDecalSetCompletelyLoaded(playerEntityHandle, loadedFaceDecals, clientAssetDb))
                    {
                        playerUnitLoadingBlocked.Add(playerEntityHandle);
                    }
                }
                if (playerUnitLoadingBlocked.Count > 0)
                {
                    foreach (EntityHandle playerEntityHandle in playerUnitLoadingBlocked)
                    {
                        (bool success, IDataViewerUnitPlayer dataViewer) = getViewer(playerEntityHandle);
                        if (success)
                        {
                            // Looks the decal list up again by key, because the first pass kept
                            // only the handles.
                            IList<LoadedFaceDecal> loadedFaceDecals = characterCustomization.loadingCharacterDecalSets[playerEntityHandle];
                            
                            // Correct the decals before sending to the renderer
                            CharacterFaceDecalHelper.CorrectLoadedDecalPositions(loadedFaceDecals, globalGameData);

                            // The controller builds a face texture from the loaded decals; only on
                            // success is it given to the viewer, otherwise a warning is logged.
                            if (characterFaceDecalController.TryUpdateDecalsForUnit(playerEntityHandle, loadedFaceDecals, clientAssetDb, assetLibrary, out Texture2D faceTexture))
                            {
                                dataViewer.SetUnitFaceDecals(faceTexture);
                            }
                            else
                            {
                                Log.Warning(LogGroups.Gameplay, $"Decal image could not be captured when applying face decal to player unit: {playerEntityHandle}");
                            }
                        }
                        else
                        {
                            Log.Warning(LogGroups.Gameplay, $"Unable to get data viewer for unit {playerEntityHandle} when applying character face decals");
                        }

                        // This removal sits outside both success branches, so tracking for this
                        // handle ends in every case.
                        characterCustomization.loadingCharacterDecalSets.Remove(playerEntityHandle);
                    }
                }
            }
        }
        
        /// <summary>
        /// Non-player units are ignored. For players, the initial body tint, hair tints and face
        /// decals come from the add event itself. If the viewer is missing, none of the three is
        /// applied and the decals are not loaded; only an info message is logged.
        /// </summary>
        private static void HandleEventOnUnitAdded(EventOnUnitAdded ev, bool wasQueued, Components comps)
        {
            WorldStateChangeUnitAdded worldStateChange = ev.WorldStateChange;

            if (!UnitCombatDBHelper.GetUnitIsPlayer(comps.unitCombatDbRo, worldStateChange.EntityHandle))
            {
                return;
            }
            
            if (comps.viewers.TryGetViewer(worldStateChange.EntityHandle, out IDataViewerUnitPlayer viewer))
            {
                viewer.SetUnitBodyTint(worldStateChange.InitialBodyTint);
                viewer.SetUnitHairTints(worldStateChange.InitialHairTints);
                comps.characterCustomization.LoadFaceDecalSet(worldStateChange.EntityHandle, worldStateChange.InitialFaceDecals, comps.clientAssetDb, comps.events.GetEventDB(), comps.assetLibrary);
            }
            else
            {
                Log.Info(LogGroups.Gameplay, $"Unable to get data viewer for unit {worldStateChange.EntityHandle} when setting initial character body tint and face decals");
            }
        }

        /// <summary>
        /// Frees the unit's decals in the controller; any entry this unit has in
        /// loadingCharacterDecalSets is left untouched here.
        /// </summary>
        private static void HandleEventOnUnitRemoved(EventOnUnitRemoved ev, bool wasQueued, Components comps)
        {
            // Clean up any decals that the unit no longer needs
            CharacterFaceDecalController characterFaceDecalController = comps.resourcesRo.GetResource<CharacterFaceDecalController>("CharacterFaceDecalController");
            if (characterFaceDecalController != null)
            {
                characterFaceDecalController.CleanupDecalsForUnit(ev.WorldStateChange.EntityHandle);
            }
        }
        
        /// <summary>
        /// Applies the new body tint straight to the player viewer and only warns if the viewer is
        /// absent; the hair tint handler below works the same way.
        /// </summary>
        private static void HandleEventOnCharacterBodyTintSet(EventOnCharacterBodyTintSet ev, bool wasQueued, Components comps)
        {
            WorldStateChangeCharacterBodyTintSet worldStateChange = ev.WorldStateChange;

            if (comps.viewers.TryGetViewer(worldStateChange.PlayerUnitHandle, out IDataViewerUnitPlayer viewer))
            {
                viewer.SetUnitBodyTint(worldStateChange.NewCharacterBodyTint);
            }
            else
            {
                Log.Warning(LogGroups.Gameplay, $"Unable to get data viewer for player unit {worldStateChange.PlayerUnitHandle} when setting new character body tint");
            }
        }
        
        private static void HandleEventOnCharacterHairTintSet(EventOnCharacterHairTintSet ev, bool wasQueued, Components comps)
        {
            WorldStateChangeCharacterHairTintSet worldStateChange = ev.WorldStateChange;

            if (comps.viewers.TryGetViewer(worldStateChange.PlayerUnitHandle, out IDataViewerUnitPlayer viewer))
            {
                viewer.SetUnitHairTints(worldStateChange.NewCharacterHairTints);
            }
            else
            {
                Log.Warning(LogGroups.Gameplay, $"Unable to get data viewer for player unit {worldStateChange.PlayerUnitHandle} when setting new character hair tint");
            }
        }
        
        /// <summary>
        /// Unlike the tint handlers, this one needs no viewer yet: it only starts loading, and the
        /// viewer is looked up when the loaded set is dispatched.
        /// </summary>
        private static void HandleEventOnCharacterFaceDecalsSet(EventOnCharacterFaceDecalsSet ev, bool wasQueued, Components comps)
        {
            WorldStateChangeCharacterFaceDecalsSet worldStateChange = ev.WorldStateChange;

            comps.characterCustomization.LoadFaceDecalSet(worldStateChange.PlayerUnitHandle, worldStateChange.NewFaceDecals, comps.clientAssetDb, comps.events.GetEventDB(), comps.assetLibrary);
        }
        
        /// <summary>
        /// References into the application state, filled by Init; the event handlers receive this
        /// object as their context.
        /// </summary>
        public sealed class Components : EcsComponents
        {
            public UnitCombatDB.IReadonly unitCombatDbRo;
            public NetworkSystem.State.IReadonly networkRo;
            public ResourceRegistrySystem.State.IReadonly resourcesRo;
            public AssetLibrary assetLibrary;
            public ClientAssetDB clientAssetDb;
            public EventSystemState events;
            public State characterCustomization;
            public AppViewersDB viewers;
            
            public override void Init(ClientApplicationState appState, GameState gameState)
            {
                // Takes the combat database from the predicted world state view, so the player
                // check and the local-entity gate follow that view.
                WorldState.IReadonly worldStateRo = appState.GetWorldClientRo().GetPredictedWorldStateRo();
                unitCombatDbRo = worldStateRo.GetUnitCombatDBRo();
                networkRo = appState.GetNetworkRo();
                resourcesRo = appState.GetResourceRegistryRo();
                assetLibrary = appState.AssetLibrary;
                clientAssetDb = appState.ClientAssetDB;
                events = appState.EventSystemState;
                characterCustomization = appState.CharacterCustomizationState;
                viewers = appState.AppViewersDB;
            }

            public override void Deinit()
            {
                // Only the combat database reference is released; the other fields keep their
                // references until the next Init overwrites them.
                unitCombatDbRo = null;
            }
        }

        public partial class State : State.IReadonly
        {
            /// <summary>
            /// Read-only view handed out by ClientApplicationState; readers use no member of it yet.
            /// </summary>
            public interface IReadonly
            {
            }

            /// <summary>
            /// Handler set for this system's id. It lives on State rather than on Components, so
            /// the subscriptions and the events passed to QueueEvents stay on the long-lived state
            /// object.
            /// </summary>
            public EventHandlers<Components> eventHandlers = new EventHandlers<Components>(SystemId.CharacterCustomizationSystem, true, LogGroups.Engine, nameof(CharacterCustomizationSystem));

            /// <summary>
            /// Maps each player unit to the decals whose assets are still loading. An entry lasts
            /// from LoadFaceDecalSet until it is dispatched or replaced by a newer set.
            /// </summary>
            public Dictionary<EntityHandle, IList<LoadedFaceDecal>> loadingCharacterDecalSets = new Dictionary<EntityHandle, IList<LoadedFaceDecal>>();

            /// <summary>
            /// Passed as the scope name to both the load and the unload helper, so both address the
            /// same set of assets.
            /// </summary>
            public const string faceDecalScopeName = "main";
            /// <summary>
            /// A new set replaces any set still pending for the same unit: the old set is unloaded
            /// and its entry removed first, then the helper fills a fresh list sized to the request
            /// and that list is stored. For example, two decal events in a row for one unit leave
            /// only the second set tracked. A set already dispatched is no longer in the
            /// dictionary, so it is not unloaded here.
            /// </summary>
            public void LoadFaceDecalSet(EntityHandle playerUnitHandle, IReadOnlyCollection<CharacterFaceDecalPlacement> faceDecalsToLoad, ClientAssetDB clientAssetDb, EventDB eventDb, AssetLibrary assetLibrary)
            {
                if (loadingCharacterDecalSets.TryGetValue(playerUnitHandle, out IList<LoadedFaceDecal> loadedFaceDecals))
                {
                    UnloadFaceDecalSet(playerUnitHandle, loadedFaceDecals, clientAssetDb);
                }
                
                List<LoadedFaceDecal> faceDecalsToLoadAssetsFor = new List<LoadedFaceDecal>(faceDecalsToLoad.Count);
                CharacterFaceDecalHelper.LoadCharacterFaceDecalSet(playerUnitHandle, faceDecalScopeName, faceDecalsToLoad, faceDecalsToLoadAssetsFor, clientAssetDb, eventDb, assetLibrary);
                
                loadingCharacterDecalSets[playerUnitHandle] = faceDecalsToLoadAssetsFor;
            }

            /// <summary>
            /// Unloads through the helper with the same scope name, then drops the dictionary
            /// entry; LoadFaceDecalSet adds a new entry straight after.
            /// </summary>
            private void UnloadFaceDecalSet(EntityHandle playerUnitHandle, IEnumerable<LoadedFaceDecal> faceDecalsToUnload, ClientAssetDB clientAssetDb)
            {
                CharacterFaceDecalHelper.UnloadCharacterFaceDecalSet(playerUnitHandle, faceDecalScopeName, faceDecalsToUnload, clientAssetDb);
                loadingCharacterDecalSets.Remove(playerUnitHandle);
            }
        }
    }
}
