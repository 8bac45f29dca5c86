/*
 * Keeps client-side entity viewers in step with world state on every update. Components gathers
 * read-only world databases, request interfaces and viewer registries from the application state
 * in Init. Update first drains this system's unhandled events: it queues add changes for loot,
 * interactables and decorations, and applies teleports at once. It then retries queued adds until
 * their viewers exist. Only in the World state, and once the local entity is present in the unit
 * combat database, does it push equipment lists built by CollectActiveEquipment and call
 * UpdateController on each ready viewer.
 */
using System.Collections.Generic;
using FixedPointy;
using LansaLix.Ares;
using LansaLix.Ares.SharedSOs;
using LansaLix.EcsEventSystem;
using LansaLix.ReplaySystem;
using LansaLix.SharedDataLoader;
using UnityEngine;

namespace LansaLix
{
    public sealed class ViewsSystem : EcsSystem<ViewsSystem.Components>
    {
        public sealed class Components : EcsComponents
        {
            public AssetLibrary             assetLibrary;
            public WorldState.IReadonly     worldStateRo;
            public NetworkSystem.State.IReadonly network;
            public MovementSystem.State.IReadonly movement;
            public WorldBoardDB.IReadonly       worldBoardDbRo;
            public UnitCombatDB.IReadonly       unitCombatDbRo;
            public EventOrchestrationSystem.State.IScheduleRequest scheduling;
            public AudioSystem.State.IAudioRequest                 audioRequest;
            public VisualEffectsSystem.State.IFxRequest            vfxRequest;
            public ResourceRegistrySystem.State.IReadonly          resourceSystemRo;
            public CreateUnityEntitiesSystem.State                 entitiesSystem;
            /// <summary>
            /// Server frame last acknowledged by this client, captured once in Init.
            /// </summary>
            public int simFrameServer;
            /// <summary>
            /// Server frame plus the client's count of predicted frames, computed in Init: for
            /// example, 100 + 3 gives 103.
            /// </summary>
            public int simFramePredicted;
            public ClientAssetDB                clientAssetDb;
            public AppViewersDB                 viewers;
            public EventSystemState             events;
            public WorldClient                  worldClient;


            public override void Init(ClientApplicationState appState, GameState gameState)
            {
                assetLibrary                =  appState.GetAssetLibrary();
                worldStateRo                =  appState.WorldClient.GetWorldStateRo();
                network                     =  appState.GetNetworkRo();
                movement                    =  appState.GetMovementRo();
                worldBoardDbRo              =  worldStateRo.GetWorldBoardDBRo();
                unitCombatDbRo              =  worldStateRo.GetUnitCombatDBRo();
                simFrameServer              =  appState.WorldClient.GetMostRecentServerWorldStateFrameAckByClient();
                simFramePredicted           =  simFrameServer   + appState.WorldClient.GetClientNumPredictedFrames();
                clientAssetDb               =  appState.ClientAssetDB;
                viewers                     =  appState.AppViewersDB;
                events                      =  appState.EventSystemState;
                worldClient                 =  appState.WorldClient;
                
                scheduling = appState.GetEventOrchestrationScheduleRequest();
                audioRequest = appState.GetAudioSystemRequest();
                vfxRequest   = appState.GetVisualEffectsStateRequest();
                resourceSystemRo = appState.GetResourceRegistryRo();
                entitiesSystem = appState.UnityEntities;
            }

            /// <summary>
            /// Only the three world-database references are nulled here; the other cached
            /// references stay set until the next Init overwrites them.
            /// </summary>
            public override void Deinit()
            {
                worldStateRo                = null;
                worldBoardDbRo              = null;
                unitCombatDbRo              = null;
            }
        }

        /// <summary>
        /// Subscribing under SystemId.ViewsSystem is what makes these four event types come back
        /// from GetUnhandledEventsForSystem in Update. Deinitialize removes every subscription for
        /// that id at once.
        /// </summary>
        public override void Initialize(Components comps)
        {
            comps.events.Subscribe<EventOnLootAdded>(SystemId.ViewsSystem);
            comps.events.Subscribe<EventOnInteractableAdded>(SystemId.ViewsSystem);
            comps.events.Subscribe<EventOnDecorationAdded>(SystemId.ViewsSystem);
            comps.events.Subscribe<EventOnInteractableTeleported>(SystemId.ViewsSystem);
        }

        public override void Deinitialize(Components comps)
        {
            comps.events.UnsubscribeAll(SystemId.ViewsSystem);
        }

        /// <summary>
        /// Drops all queued add changes when leaving the world, so they are not retried later
        /// against handles from the world being left.
        /// </summary>
        public override void OnEnterState_WorldTransitionOut(Components comps, bool transitionInFailed)
        {
            comps.viewers.EntitiesLoading.Clear();
        }


        public override void Update(Components comps, GameState gameState)
        {
            var          unitCombatDbRo     = comps.worldStateRo.GetUnitCombatDBRo();
            var          combatZoneDBRo     = comps.worldStateRo.GetCombatZoneDBRo();
            var          entityDBRo         = comps.worldStateRo.GetEntityDBRo();
            IList<IDataViewerEntityGeneral> viewers;

            foreach (EcsEventSystem.Event @event in comps.events.GetEventDB().GetUnhandledEventsForSystem(SystemId.ViewsSystem, comps.events))
            {
                // The event is marked handled before it is dispatched, including event types the
                // switch ignores.
                @event.SetHandledBy(SystemId.ViewsSystem);
                switch (@event)
                {
                    // Add events are not applied here because the viewer may not be registered
                    // yet. The change is queued in EntitiesLoading, and the loop below applies it
                    // once the viewer exists.
                    case EventOnLootAdded lootAdded:
                        comps.viewers.EntitiesLoading.Add(lootAdded.WorldStateChange, false);
                        break;
                    case EventOnInteractableAdded interactableAdded:
                        comps.viewers.EntitiesLoading.Add(interactableAdded.WorldStateChange, false);
                        break;
                    case EventOnDecorationAdded decorationAdded:
                        comps.viewers.EntitiesLoading.Add(decorationAdded.WorldStateChange, false);
                        break;
                    // Teleports are not queued; if no transform viewer exists for the handle,
                    // nothing is applied.
                    case EventOnInteractableTeleported teleportEvent:
                        WorldStateChangeTeleportInteractable teleport = teleportEvent.WorldStateChange;
                        if (comps.viewers.TryGetViewer(teleport.InteractableHandle, out IDataViewerEntityTransform viewer))
                        {
                            viewer.SetEntityWorldPosition(teleport.MoveToPosition, teleport.AllowInterpolation);
                            viewer.SetEntityRotation(teleport.Rotation);
                        }
                        break;
                }
            }
            
            // Walks the queue backwards so that RemoveAt(i) only shifts entries already visited.
            // With 3 entries, removing index 2 leaves indices 1 and 0 valid. Entries whose viewer
            // is still missing stay queued and are tried again on the next Update.
            for (var i = comps.viewers.EntitiesLoading.WorldStateChangesList.Count - 1; i >= 0; i--)
            {
                WorldStateChange worldStateChange = comps.viewers.EntitiesLoading.WorldStateChangesList[i];
                switch (worldStateChange)
                {
                    case WorldStateChangeLootAdded lootAdded:
                        if (comps.viewers.TryGetViewer(lootAdded.EntityHandle, out IDataViewerEntityTransform lootViewer))
                        {
                            // Loot is initialised from a position plus an origin position, with
                            // Fix.Zero as the third argument. Interactables and decorations
                            // instead get position and rotation set directly.
                            lootViewer.InitDataViewerEntityTransform(lootAdded.WorldPosition, lootAdded.WorldPositionOrigin, Fix.Zero);
                            // The change is removed only after its viewer was found and updated;
                            // until then it stays queued.
                            comps.viewers.EntitiesLoading.WorldStateChangesList.RemoveAt(i);
                        }
                        break;
                    case WorldStateChangeInteractableAdded interactableAdded:
                        if (comps.viewers.TryGetViewer(interactableAdded.EntityHandle, out IDataViewerEntityTransform interactableViewer))
                        {
                            interactableViewer.SetEntityWorldPosition(interactableAdded.WorldPosition);
                            interactableViewer.SetEntityRotation(interactableAdded.Rotation);
                            comps.viewers.EntitiesLoading.WorldStateChangesList.RemoveAt(i);
                        }
                        break;
                    case WorldStateChangeDecorationAdded decorationAdded:
                        if (comps.viewers.TryGetViewer(decorationAdded.EntityHandle, out IDataViewerEntityTransform decorationViewer))
                        {
                            decorationViewer.SetEntityWorldPosition(decorationAdded.WorldPosition);
                            decorationViewer.SetEntityRotation(decorationAdded.Rotation);
                            // Decorations are the only added kind that also receives a scale.
                            decorationViewer.SetEntityScale(decorationAdded.Scale);
                            comps.viewers.EntitiesLoading.WorldStateChangesList.RemoveAt(i);
                        }
                        break;
                }
            }
            
            // The loading queue above runs in every game state; the equipment and controller work
            // below runs only in World.
            if (gameState != GameState.World)
            {
                return;
            }
            // Equipment and controller updates wait until a valid local entity handle exists and
            // the unit combat database holds that entity.
            if(comps.network.LocalEntityHandle.IsInvalid || !unitCombatDbRo.GetHasEntity(comps.network.LocalEntityHandle))
            {
                return;
            }

            if (comps.viewers.TryGetViewers(out IList<IDataViewerEntityEquipment> list))
            {
                // Both pooled lists are shared across all viewers in the loop.
                // CollectActiveEquipment clears them on each call, so each viewer is handed only
                // its own entries. The lists return to the pool when the using scope ends.
                using var equipmentVisuals = GenericPools.GetList(out List<IEquipmentVisual> activeEquipmentVisualsList);
                using var innateEquipment  = GenericPools.GetList(out List<EquipmentData>    innateEquipmentDatasList);
                foreach (IDataViewerEntityEquipment viewable in list)
                {
                    EntityHandle entityHandle = viewable.EntityHandle;
                    // Passed through so CollectActiveEquipment can decide, per entity, whether
                    // cosmetics are shown.
                    bool         isLocalUnit = entityHandle == comps.network.LocalEntityHandle;
                    // Viewers whose entity is no longer in the entity database are skipped and
                    // receive no equipment update.
                    if (!entityDBRo.GetHasEntity(entityHandle))
                    {
                        continue;
                    }
                    CollectActiveEquipment(comps.worldStateRo, entityHandle, isLocalUnit, activeEquipmentVisualsList, innateEquipmentDatasList, comps.assetLibrary);
                    viewable.SetEntityEquipmentInfo(activeEquipmentVisualsList, innateEquipmentDatasList);
                }
            }

            if (comps.viewers.TryGetViewers(out viewers))
            {
                foreach (IDataViewerEntityGeneral viewer in viewers)
                {
                    // Viewers that are null, destroyed or whose controller is not fully
                    // initialised are skipped for this update.
                    if (viewer.IsNullOrDestroyed() || !viewer.GetIsControllerFullyInitialized()) continue;
                    viewer.UpdateController(comps, UnityTime.Time.deltaTime);
                }
            }
        }
        
        
        /// <summary>
        /// Fills two caller-owned lists and returns nothing. Both lists are cleared first, so any
        /// earlier contents are lost. Visuals hold paperdoll equipment followed by attached
        /// cosmetics; innate equipment goes only into the second list.
        /// </summary>
        public static void CollectActiveEquipment( WorldState.IReadonly worldStateRo, EntityHandle entHandle, bool isLocalPlayer, List<IEquipmentVisual> activeEquipmentVisuals, List<EquipmentData> innateEquipmentDatas, AssetLibrary assetLibrary )
        {
            InventoryDB.IReadonly    inventoryDbRo     = worldStateRo.GetInventoryDBRo();
            EquipmentDB.IReadonly    equipmentDbRo     = worldStateRo.GetEquipmentDBRo();
            CharacterClassDB.IReadonly characterClassDbRo = worldStateRo.GetCharacterClassDBRo();
            UnitCombatDB.IReadonly   unitCombatDbRo    = worldStateRo.GetUnitCombatDBRo();

            activeEquipmentVisuals.Clear();
            innateEquipmentDatas.Clear();
            
            activeEquipmentVisuals.AddRange( InventoryDBHelper.GetEquipmentVisualsFromLocation( entHandle, InventoryLocationType.Paperdoll, inventoryDbRo, equipmentDbRo, assetLibrary ) );
            
            // When the entity should display as a cheater, cosmetics are left out and only
            // paperdoll equipment is shown as visuals.
            if ( !UnitCombatDBHelper.ShouldDisplayAsCheater( entHandle, isLocalPlayer, unitCombatDbRo ) )
            {
                // Pooled scratch list passed to GetAttachedCosmetics and returned to the pool when
                // the using block ends.
                using ( GenericPools.GetList(out List<CosmeticState> activeCosmeticStates ) )
                {
                    foreach ( var cosmeticSummaryState in CosmeticsHelper.GetAttachedCosmetics( activeCosmeticStates, entHandle, inventoryDbRo, characterClassDbRo, assetLibrary ) )
                    {
                        // A cosmetic whose guid has no CosmeticData in the asset library is
                        // silently left out.
                        if ( assetLibrary.TryGetData( cosmeticSummaryState.GetCosmeticGuid(), out CosmeticData cosmeticData ) )
                        {
                            activeEquipmentVisuals.Add(cosmeticData);
                        }
                    }
                }
            }
            
            // Innate-location equipment is kept apart from the visuals and is handed to the viewer
            // as a separate list.
            innateEquipmentDatas.AddRange( InventoryDBHelper.GetEquipmentFromLocation( entHandle, InventoryLocationType.Innate, inventoryDbRo, equipmentDbRo, assetLibrary ) );
        }

    }
}
