/*
 * Keeps the client's Unity-side controllers in step with the simulated world. It listens for
 * world-state events, asks the client asset DB to load each entity's asset, builds a controller
 * when the matching asset-loaded event comes back, and later hides and destroys that controller.
 * The nested State holds one dictionary per controller kind. It also holds the queues that move a
 * controller through spawning, dying or removal, and destruction, plus per-system delay sets that
 * let other systems hold back any of these steps. Each Update drains those queues, runs the
 * subscribed handlers, and then moves controllers whose entity has left the entity DB into the
 * destruction queue. Handlers are subscribed when the world transition starts, and they are
 * dropped along with all tracking when the world or run is left.
 */
#define LANSALIX_LOGGING_ENABLED

using System.Collections.Generic;
using FixedPointy;
using LansaLix.Ares;
using LansaLix.Ares.Navigation;
using LansaLix.Ares.SharedSOs;
using LansaLix.EcsEventSystem;
using LansaLix.Logging;
using UnityEngine;
using LogType = LansaLix.Logging.LogType;

namespace LansaLix
{
    /// <summary>
    /// The ECS system stores nothing itself. All mutable tracking lives in State and is reached
    /// through comps.entities, so every handler and queue step works on the same shared maps that
    /// other systems see through State's interfaces.
    /// </summary>
    public sealed class CreateUnityEntitiesSystem : EcsSystem<CreateUnityEntitiesSystem.Components>
    {
        /// <summary>
        /// Bundles the read-only world views, the requests to the effects and camera systems, and
        /// the shared State. Every handler and queue step in this system receives this bundle.
        /// </summary>
        public sealed class Components : EcsComponents
        {
            /// <summary>
            /// The root world view. Most DB views below are read from it in Init.
            /// </summary>
            public WorldState.IReadonly            worldStateRo;
            public WorldClient.IReadonly worldClientRo;
            public ResourceRegistrySystem.State.IReadonly resourcesRo;
            public NetworkSystem.State.IReadonly   networkRo;
            public GameFsmSystem.State.IReadonly   gameFsm;
            public VisualEffectsSystem.State.IFxRequest vfxRequest;
            public CameraSystem.State.ICameraRequest cameraRequest;
            public EntityDB.IReadonly              entityDbRo;
            public WorldBoardDB.IReadonly          worldBoardDbRo;
            public ScriptableObjectDB.IReadonly    scriptableObjectDbRo;
            public UnitCombatDB.IReadonly          entCombatDbRo;
            public SharedDataLoader.AssetLibrary   assetLibrary;
            public TotemDB.IReadonly               totemDbRo;
            public InteractableDB.IReadonly        interactableDbRo;
            public PickupDB.IReadonly              pickupDbRo;
            public LootDB.IReadonly                lootDbRo;
            public DecorationDB.IReadonly          decorationDbRo;
            public CombatZoneDB.IReadonly          combatZoneDbRo;
            public UnitCombatDB.IReadonly          unitCombatDbRo;
            public AIActionIntentDB.IReadonly      intentDbRo;
            public ClientAssetDB                   clientAssetDb;
            public AppViewersDB                    viewers;
            public EventSystemState                events;
            /// <summary>
            /// The shared tracking State, taken from appState.UnityEntities. Other systems that
            /// hold this State through its interfaces see the same maps and delay sets.
            /// </summary>
            public State                           entities;

            /// <summary>
            /// Fills every reference from the application state. worldStateRo is assigned first
            /// because every DB view that follows is read from it.
            /// </summary>
            public override void Init(ClientApplicationState appState, GameState gameState)
            {
                worldStateRo          = appState.WorldClient.GetWorldStateRo();
                vfxRequest            = appState.GetVisualEffectsStateRequest();
                cameraRequest         = appState.GetCameraSystemRequest();
                entityDbRo            = worldStateRo.GetEntityDBRo();
                worldBoardDbRo        = worldStateRo.GetWorldBoardDBRo();
                scriptableObjectDbRo  = worldStateRo.GetScriptableObjectDBRo();
                entCombatDbRo         = worldStateRo.GetUnitCombatDBRo();
                assetLibrary          = appState.GetAssetLibrary();
                totemDbRo             = worldStateRo.GetTotemDBRo();
                interactableDbRo      = worldStateRo.GetInteractableDBRo();
                pickupDbRo            = worldStateRo.GetPickupDBRo();
                lootDbRo              = worldStateRo.GetLootDBRo();
                decorationDbRo        = worldStateRo.GetDecorationDBRo();
                combatZoneDbRo        = worldStateRo.GetCombatZoneDBRo();
                unitCombatDbRo        = worldStateRo.GetUnitCombatDBRo();
                resourcesRo           = appState.GetResourceRegistryRo();
                intentDbRo            = worldStateRo.GetAIActionIntentDBRo();
                networkRo             = appState.GetNetworkRo();
                gameFsm               = appState.GetGameFsmRo();
                worldClientRo         = appState.GetWorldClientRo();
                clientAssetDb         = appState.ClientAssetDB;
                viewers               = appState.AppViewersDB;
                events                = appState.EventSystemState;
                entities              = appState.UnityEntities;
            }

            /// <summary>
            /// Drops the world-state and DB views. The other references stay set until the next
            /// Init overwrites them.
            /// </summary>
            public override void Deinit()
            {
                worldStateRo          = null;
                entityDbRo            = null;
                worldBoardDbRo        = null;
                scriptableObjectDbRo  = null;
                entCombatDbRo         = null;
                totemDbRo             = null;
                interactableDbRo      = null;
                pickupDbRo            = null;
                lootDbRo              = null;
                decorationDbRo        = null;
                combatZoneDbRo        = null;
                unitCombatDbRo        = null;
                intentDbRo            = null;

            }
        }
        
        /// <summary>
        /// Shared registry of live controllers, plus the queues and delay sets that pace each
        /// controller's life cycle. A controller stays in its kind's map while its entity exists in
        /// the entity DB. CheckForDeadControllers then moves it out of that map and into
        /// EntityControllersReadyForDestruction, which is why several single lookups fall back to
        /// that list.
        /// </summary>
        public class State : State.IReadonly, State.IControllerSpawningRequest, State.IControllerRemovalRequest
        {
            /// <summary>
            /// Lets other systems keep a queued controller hidden. A controller waiting in
            /// EntityControllersReadyForSpawning is shown only once no system has a delay left on
            /// its handle.
            /// </summary>
            public interface IControllerSpawningRequest
            {
                void SetDelayEntityControllerSpawningForSystem(SystemId systemSettingDelay, EntityHandle entHandle, bool shouldDelay = true);
                bool IsEntityControllerSpawningDelayedBySystem(SystemId systemRequestingDelay, EntityHandle entHandle, bool exclusively = false);
                bool IsEntityControllerSpawningDelayed(EntityHandle entHandle);
            }

            /// <summary>
            /// Lets other systems keep a dying, removed or dead controller around. The dying,
            /// totem, pickup and destruction queues all skip any handle that still has a removal
            /// delay.
            /// </summary>
            public interface IControllerRemovalRequest
            {
                void SetDelayEntityControllerRemovalForSystem(SystemId systemSettingDelay, EntityHandle entHandle, bool shouldDelay = true);
                void ClearAllDelayEntityControllerRemovalForSystem(SystemId systemSettingDelay);
                bool IsEntityControllerRemovalDelayedBySystem(SystemId systemRequestingDeferment, EntityHandle entHandle);
                bool IsEntityControllerRemovalDelayed(EntityHandle entHandle);
                bool IsEntityControllerDeadOrDying(EntityHandle entHandle);

                WorldUnitController.IReadonly            GetWorldUnitControllerRo(EntityHandle entHandle);
                WorldUnitControllerContent GetWorldUnitControllerContent(EntityHandle entHandle);
            }
            
            /// <summary>
            /// Read-only view for other systems. Enumerations cover only the live kind maps, while
            /// some single lookups also reach controllers already queued for destruction.
            /// </summary>
            public interface IReadonly
            {
                System.Collections.Generic.IEnumerable<WorldUnitController.IReadonly>           GetWorldUnitControllersRo();
                WorldUnitController.IReadonly                                                   GetWorldUnitControllerRo(EntityHandle entHandle);
                System.Collections.Generic.IEnumerable<WorldInteractableController.IReadonly>   GetWorldInteractableControllersRo();
                WorldInteractableController.IReadonly                                           GetWorldInteractableControllerRo(EntityHandle entHandle);
                System.Collections.Generic.IEnumerable<WorldTotemController.IReadonly>          GetWorldTotemControllersRo();
                WorldTotemController.IReadonly                                                  GetWorldTotemControllerRo(EntityHandle entHandle);
                System.Collections.Generic.IEnumerable<WorldPickupController.IReadonly>         GetWorldPickupControllersRo();
                WorldPickupController.IReadonly                                                 GetWorldPickupControllerRo(EntityHandle entHandle);
                System.Collections.Generic.IEnumerable<WorldLootController.IReadonly>           GetWorldLootControllersRo();
                WorldLootController.IReadonly                                                   GetWorldLootControllerRo(EntityHandle entHandle);
                System.Collections.Generic.IEnumerable<WorldDecorationController.IReadonly>     GetWorldDecorationControllersRo();
                WorldDecorationController.IReadonly                                             GetWorldDecorationControllerRo(EntityHandle entHandle);
                System.Collections.Generic.IEnumerable<WorldCombatZoneController.IReadonly>     GetCombatZoneControllersRo();
                WorldCombatZoneController.IReadonly                                             GetCombatZoneControllerRo(EntityHandle entHandle);
            }
            
            /// <summary>
            /// One map per controller kind, keyed by entity handle. Entries are added by the event
            /// handlers and removed by CheckForDeadControllers,
            /// ProcessControllersQueuedForDestruction (units) or RemoveAllEntityControllers.
            /// </summary>
            public Dictionary<EntityHandle, WorldUnitController>        WorldUnitControllers        { get; } = new();
            /// <summary>
            /// Instantiated unit content per handle. HandleEventAssetLoaded uses the presence of a
            /// key here to decide that a unit has already been built.
            /// </summary>
            public Dictionary<EntityHandle, WorldUnitControllerContent> WorldUnitControllerContents { get; } = new();
            public Dictionary<EntityHandle, WorldTotemController>       WorldTotemControllers       { get; } = new();
            public Dictionary<EntityHandle, WorldInteractableController> WorldInteractableControllers { get; } = new ();
            public Dictionary<EntityHandle, WorldPickupController>       WorldPickupControllers        { get; } = new();
            public Dictionary<EntityHandle, WorldLootController>         WorldLootControllers          { get; } = new();
            public Dictionary<EntityHandle, WorldDecorationController> WorldDecorationControllers  { get; } = new();
            public Dictionary<EntityHandle, WorldCombatZoneController>  WorldCombatZoneControllers { get; } = new();

            /// <summary>
            /// Spawning delays, mapping each handle to the set of systems holding it back. A handle
            /// counts as delayed only while its set is non-empty. Releasing a system's delay leaves
            /// an empty set in place rather than removing the key.
            /// </summary>
            public Dictionary<EntityHandle, HashSet<SystemId>> EntityControllerSpawningDelayMap = new (16);
            /// <summary>
            /// Controllers that are built but still hidden, waiting for
            /// ProcessControllersQueuedForSpawning to show them. Entries are added with
            /// Dictionary.Add, so a handle can only be queued once at a time; a second add throws
            /// ArgumentException.
            /// </summary>
            public Dictionary<EntityHandle, IEntityController> EntityControllersReadyForSpawning = new (16);
            /// <summary>
            /// Removal delays, following the same non-empty-set rule as the spawning map. All four
            /// removal and destruction queues consult it.
            /// </summary>
            public Dictionary<EntityHandle, HashSet<SystemId>> EntityControllerRemovalDelayMap  = new (16);
            /// <summary>
            /// Units whose death event has arrived and that are waiting to be hidden.
            /// HandleEventOnUnitDied adds each controller at most once.
            /// </summary>
            public List<WorldUnitController>   UnitEntityControllersDying = new (16);
            /// <summary>
            /// Totems waiting to be hidden after their removal event. Each is added at most once.
            /// </summary>
            public List<WorldTotemController>  TotemControllersBeingRemoved = new (16);
            /// <summary>
            /// Pickups waiting to be hidden after a real removal event. Each is added at most once.
            /// </summary>
            public List<WorldPickupController>  PickupControllersBeingRemoved = new (16);
            /// <summary>
            /// Controllers whose entity has left the entity DB. They are no longer in their kind
            /// map, and they are destroyed only by ProcessControllersQueuedForDestruction on a
            /// later Update or by RemoveAllEntityControllers.
            /// </summary>
            public List<IEntityController> EntityControllersReadyForDestruction = new (16);

            /// <summary>
            /// Subscriptions and queued events for this system. Handlers registered here receive
            /// Components and the current WorldController as extra arguments.
            /// </summary>
            public EventHandlers<Components, WorldController> eventHandlers = new(SystemId.CreateUnityEntitiesSystem, false, LogGroups.Engine, "CreateUnityEntitiesSystem");

            /// <summary>
            /// Checks the live unit map first, then scans the destruction queue, so a controller
            /// removed from the map this Update is still found until it is destroyed. If the queued
            /// controller with that handle is of another kind, the as cast yields null. The scan is
            /// linear in the queue length.
            /// </summary>
            public WorldUnitController GetWorldUnitController(EntityHandle entHandle)
            {
                if (WorldUnitControllers.TryGetValue(entHandle, out WorldUnitController unitController))
                {
                    return unitController;
                }
                foreach (IEntityController entityController in EntityControllersReadyForDestruction)
                {
                    if (entityController.EntityHandle == entHandle)
                    {
                        return entityController as WorldUnitController;
                    }
                }
                return null;
            }
            
            /// <summary>
            /// Same two-step lookup as the unit version: the live totem map first, then the
            /// destruction queue.
            /// </summary>
            public WorldTotemController GetWorldTotemController(EntityHandle entHandle)
            {
                if (WorldTotemControllers.TryGetValue(entHandle, out WorldTotemController totemController))
                {
                    return totemController;
                }
                foreach (IEntityController entityController in EntityControllersReadyForDestruction)
                {
                    if (entityController.EntityHandle == entHandle)
                    {
                        return entityController as WorldTotemController;
                    }
                }
                return null;
            }
            /// <summary>
            /// Searches only the live map, unlike the unit, totem, pickup and combat zone lookups.
            /// It therefore returns null as soon as the controller has been moved into the
            /// destruction queue.
            /// </summary>
            public WorldInteractableController GetWorldInteractableController(EntityHandle entHandle)
            {
                if (WorldInteractableControllers.TryGetValue(entHandle, out WorldInteractableController interactableController))
                {
                    return interactableController;
                }

                return null;
            }
            
            /// <summary>
            /// Same two-step lookup as the unit version: the live pickup map first, then the
            /// destruction queue.
            /// </summary>
            public WorldPickupController GetWorldPickupController(EntityHandle entHandle)
            {
                if (WorldPickupControllers.TryGetValue(entHandle, out WorldPickupController pickupController))
                {
                    return pickupController;
                }
                foreach (IEntityController entityController in EntityControllersReadyForDestruction)
                {
                    if (entityController.EntityHandle == entHandle)
                    {
                        return entityController as WorldPickupController;
                    }
                }
                return null;
            }

            /// <summary>
            /// Searches only the live map, so it returns null once the loot controller has been
            /// queued for destruction.
            /// </summary>
            public WorldLootController GetWorldLootController(EntityHandle entHandle)
            {
                if (WorldLootControllers.TryGetValue(entHandle, out WorldLootController lootController))
                {
                    return lootController;
                }

                return null;
            }

            /// <summary>
            /// Searches only the live map, so it returns null once the decoration controller has
            /// been queued for destruction.
            /// </summary>
            public WorldDecorationController GetWorldDecorationController(EntityHandle entHandle)
            {
                if (WorldDecorationControllers.TryGetValue(entHandle, out WorldDecorationController decoController))
                {
                    return decoController;
                }

                return null;
            }
            
            /// <summary>
            /// Same two-step lookup as the unit version: the live combat zone map first, then the
            /// destruction queue.
            /// </summary>
            public WorldCombatZoneController GetCombatZoneController(EntityHandle entHandle)
            {
                if (WorldCombatZoneControllers.TryGetValue(entHandle, out WorldCombatZoneController combatZoneController))
                {
                    return combatZoneController;
                }
                foreach (IEntityController entityController in EntityControllersReadyForDestruction)
                {
                    if (entityController.EntityHandle == entHandle)
                    {
                        return entityController as WorldCombatZoneController;
                    }
                }
                return null;
            }

            /// <summary>
            /// A lazy iterator over the live map. Callers must not add or remove unit controllers
            /// while enumerating it, because changing a Dictionary mid-enumeration throws
            /// InvalidOperationException.
            /// </summary>
            public IEnumerable<WorldUnitController.IReadonly> GetWorldUnitControllersRo()
            {
                foreach (KeyValuePair<EntityHandle, WorldUnitController> unitController in WorldUnitControllers)
                {
                    yield return unitController.Value;
                }
            }

            public IEnumerable<WorldTotemController.IReadonly> GetWorldTotemControllersRo()
            {
                foreach (KeyValuePair<EntityHandle, WorldTotemController> totemController in WorldTotemControllers)
                {
                    yield return totemController.Value;
                }
            }
            public IEnumerable<WorldInteractableController.IReadonly> GetWorldInteractableControllersRo()
            {
                foreach (KeyValuePair<EntityHandle, WorldInteractableController> interactableController in WorldInteractableControllers)
                {
                    yield return interactableController.Value;
                }
            }

            public IEnumerable<WorldPickupController.IReadonly> GetWorldPickupControllersRo()
            {
                foreach (KeyValuePair<EntityHandle, WorldPickupController> pickupController in WorldPickupControllers)
                {
                    yield return pickupController.Value;
                }
            }
            public IEnumerable<WorldLootController.IReadonly> GetWorldLootControllersRo()
            {
                foreach (KeyValuePair<EntityHandle, WorldLootController> lootController in WorldLootControllers)
                {
                    yield return lootController.Value;
                }
            }

            public IEnumerable<WorldDecorationController.IReadonly> GetWorldDecorationControllersRo()
            {
                foreach (KeyValuePair<EntityHandle, WorldDecorationController> decoController in WorldDecorationControllers)
                {
                    yield return decoController.Value;
                }
            }

            public IEnumerable<WorldCombatZoneController.IReadonly> GetCombatZoneControllersRo()
            {
                foreach (KeyValuePair<EntityHandle, WorldCombatZoneController> combatZoneController in WorldCombatZoneControllers)
                {
                    yield return combatZoneController.Value;
                }
            }
            
            /// <summary>
            /// Wraps the mutable lookup, including its fallback to the destruction queue.
            /// </summary>
            public WorldUnitController.IReadonly GetWorldUnitControllerRo(EntityHandle entHandle)
            {
                return GetWorldUnitController(entHandle);
            }

            public WorldTotemController.IReadonly GetWorldTotemControllerRo(EntityHandle entHandle)
            {
                return GetWorldTotemController(entHandle);
            }

            /// <summary>
            /// Wraps the mutable lookup, which has no destruction-queue fallback.
            /// </summary>
            public WorldInteractableController.IReadonly GetWorldInteractableControllerRo(EntityHandle entHandle)
            {
                return GetWorldInteractableController(entHandle);
            }
            
            public WorldPickupController.IReadonly GetWorldPickupControllerRo(EntityHandle entHandle)
            {
                return GetWorldPickupController(entHandle);
            }

            public WorldLootController.IReadonly GetWorldLootControllerRo(EntityHandle entHandle)
            {
                return GetWorldLootController(entHandle);
            }

            public WorldDecorationController.IReadonly GetWorldDecorationControllerRo(EntityHandle entHandle)
            {
                return GetWorldDecorationController(entHandle);
            }
            
            public WorldCombatZoneController.IReadonly GetCombatZoneControllerRo(EntityHandle entHandle)
            {
                return GetCombatZoneController(entHandle);
            }
            
            /// <summary>
            /// True while the controller is still queued to be shown, whether or not a delay is
            /// holding it back.
            /// </summary>
            public bool IsEntityControllerReadyForSpawning(EntityHandle entityHandle)
            {
                return EntityControllersReadyForSpawning.ContainsKey(entityHandle);
            }

            /// <summary>
            /// Tests only for a key. Because releasing a delay leaves an empty set, this stays true
            /// after every system has released its delay. IsEntityControllerSpawningDelayed is the
            /// check that looks at the set's size.
            /// </summary>
            public bool IsEntityControllerSpawnDelayed(EntityHandle entityHandle)
            {
                return EntityControllerSpawningDelayMap.ContainsKey(entityHandle);
            }
            
            /// <summary>
            /// Null until the unit's content has been instantiated in HandleEventAssetLoaded, and
            /// again after destruction removes the entry.
            /// </summary>
            public WorldUnitControllerContent GetWorldUnitControllerContent(EntityHandle entHandle)
            {
                if (WorldUnitControllerContents.TryGetValue(entHandle, out WorldUnitControllerContent contents))
                {
                    return contents;
                }
                return null;
            }

            /// <summary>
            /// Empties every queue and delay map but leaves the kind maps and the content map
            /// alone. Those are emptied by RemoveAllEntityControllers.
            /// </summary>
            public void ClearControllerTracking()
            {
                EntityControllerSpawningDelayMap.Clear();
                EntityControllersReadyForSpawning.Clear();
                EntityControllerRemovalDelayMap.Clear();
                UnitEntityControllersDying.Clear();
                TotemControllersBeingRemoved.Clear();
                PickupControllersBeingRemoved.Clear();
                EntityControllersReadyForDestruction.Clear();
            }

            /// <summary>
            /// Adds or removes one system from the handle's delay set. Adding creates the set on
            /// first use and has no extra effect if the system is already in it. Removing a system
            /// that never delayed, or a handle with no entry, does nothing. Example: if systems A
            /// and B both delay handle H and A releases, H stays delayed until B releases.
            /// </summary>
            public void SetDelayEntityControllerSpawningForSystem(SystemId systemSettingDelay, EntityHandle entHandle, bool shouldDelay = true)
            {
                if (shouldDelay)
                {
                    if (!EntityControllerSpawningDelayMap.ContainsKey(entHandle))
                    {
                        EntityControllerSpawningDelayMap.Add(entHandle, new HashSet<SystemId>());
                    }
                    EntityControllerSpawningDelayMap[entHandle].Add(systemSettingDelay);
                }
                else
                {
                    if (EntityControllerSpawningDelayMap.TryGetValue(entHandle, out HashSet<SystemId> deferredBySystemsHashSet))
                    {
                        deferredBySystemsHashSet.Remove(systemSettingDelay);
                    }
                }
            }

            /// <summary>
            /// True when the system is in the handle's delay set. With exclusively set, it must
            /// also be the only system in the set. Example: for the set {A, B}, asking about A
            /// gives true, or false with exclusively; for the set {A}, the answer is true either
            /// way.
            /// </summary>
            public bool IsEntityControllerSpawningDelayedBySystem(SystemId systemRequestingDelay, EntityHandle entHandle, bool exclusively = false)
            {
                if( EntityControllerSpawningDelayMap.TryGetValue(entHandle, out HashSet<SystemId> deferredBySystemsHashSet))
                {
                    if (deferredBySystemsHashSet.Contains(systemRequestingDelay))
                    {
                        return exclusively ? (deferredBySystemsHashSet.Count == 1) : true;
                    }
                }
                return false;
            }

            /// <summary>
            /// The spawning gate used by ProcessControllersQueuedForSpawning. No entry, or an empty
            /// set, means the handle is not delayed.
            /// </summary>
            public bool IsEntityControllerSpawningDelayed(EntityHandle entHandle)
            {
                return EntityControllerSpawningDelayMap.TryGetValue(entHandle, out HashSet<SystemId> deferredBySystemsHashSet) && deferredBySystemsHashSet.Count > 0;
            }

            /// <summary>
            /// Works like the spawning version but edits the removal map. Entries, once created,
            /// stay until ClearControllerTracking runs or a respawn removes the handle's entry.
            /// </summary>
            public void SetDelayEntityControllerRemovalForSystem(SystemId systemSettingDelay, EntityHandle entHandle, bool shouldDelay = true)
            {
                if (shouldDelay)
                {
                    if (!EntityControllerRemovalDelayMap.ContainsKey(entHandle))
                    {
                        EntityControllerRemovalDelayMap.Add(entHandle, new HashSet<SystemId>());
                    }
                    EntityControllerRemovalDelayMap[entHandle].Add(systemSettingDelay);
                }
                else
                {
                    if (EntityControllerRemovalDelayMap.TryGetValue(entHandle, out HashSet<SystemId> deferredBySystemsHashSet))
                    {
                        deferredBySystemsHashSet.Remove(systemSettingDelay);
                    }
                }
            }

            /// <summary>
            /// Removes this system from every handle's removal set and leaves the empty sets
            /// behind. Only the HashSet values change, not the dictionary, so editing them inside
            /// this foreach is allowed.
            /// </summary>
            public void ClearAllDelayEntityControllerRemovalForSystem(SystemId systemSettingDelay)
            {
                foreach (KeyValuePair<EntityHandle, HashSet<SystemId>> entityDelayMapEntry in EntityControllerRemovalDelayMap)
                {
                    if (entityDelayMapEntry.Value.Contains(systemSettingDelay))
                    {
                        entityDelayMapEntry.Value.Remove(systemSettingDelay);
                    }
                }
            }

            /// <summary>
            /// A plain membership test. It does not report whether other systems also hold a delay
            /// on the handle.
            /// </summary>
            public bool IsEntityControllerRemovalDelayedBySystem(SystemId systemRequestingDelay, EntityHandle entHandle)
            {
                return EntityControllerRemovalDelayMap.TryGetValue(entHandle, out HashSet<SystemId> deferredBySystemsHashSet) && deferredBySystemsHashSet.Contains(systemRequestingDelay);
            }

            /// <summary>
            /// The gate used by every removal and destruction queue. No entry, or an empty set,
            /// lets the step go ahead.
            /// </summary>
            public bool IsEntityControllerRemovalDelayed(EntityHandle entHandle)
            {
                return EntityControllerRemovalDelayMap.TryGetValue(entHandle, out HashSet<SystemId> deferredBySystemsHashSet) && deferredBySystemsHashSet.Count > 0;
            }

            /// <summary>
            /// Scans the dying list and then the destruction queue, both linearly. Once
            /// ProcessUnitControllersDying has hidden a unit and removed it from the dying list,
            /// the unit is no longer reported here unless its entity has also left the entity DB.
            /// </summary>
            public bool IsEntityControllerDeadOrDying(EntityHandle entHandle)
            {
                foreach (WorldUnitController dyingUnitController in UnitEntityControllersDying)
                {
                    if (dyingUnitController.EntityHandle == entHandle)
                    {
                        return true;
                    }
                }
                foreach (IEntityController entityController in EntityControllersReadyForDestruction)
                {
                    if (entityController.EntityHandle == entHandle)
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// No setup happens here. Subscriptions are made in OnEnterState_WorldTransitionIn.
        /// </summary>
        public override void Initialize(Components comps)
        {
        }

        public override void Deinitialize(Components comps)
        {
        }

        /// <summary>
        /// Registers each handler with Debug-level logging. The handlers stay registered until
        /// OnLeaveWorld calls UnsubscribeAll.
        /// </summary>
        public override void OnEnterState_WorldTransitionIn(Components comps)
        {
            comps.entities.eventHandlers.Subscribe<EventOnUnitAdded>(comps.events, HandleEventOnUnitAdded, logType: LogType.Debug);
            comps.entities.eventHandlers.Subscribe<EventOnUnitDied>(comps.events, HandleEventOnUnitDied, logType: LogType.Debug);
            comps.entities.eventHandlers.Subscribe<EventOnUnitRespawned>(comps.events, HandleEventOnUnitRespawned, logType: LogType.Debug);
            comps.entities.eventHandlers.Subscribe<EventOnCombatZoneAdded>(comps.events, HandleEventOnCombatZoneAdded, logType: LogType.Debug);
            comps.entities.eventHandlers.Subscribe<EventAssetLoaded>(comps.events, HandleEventAssetLoaded, logType: LogType.Debug);
            comps.entities.eventHandlers.Subscribe<EventOnDecorationAdded>(comps.events, HandleEventOnDecorationAdded, logType: LogType.Debug);
            comps.entities.eventHandlers.Subscribe<EventOnLootAdded>(comps.events, HandleEventOnLootAdded, logType: LogType.Debug);
            comps.entities.eventHandlers.Subscribe<EventOnLootShared>(comps.events, HandleEventOnLootShared, logType: LogType.Debug);
            comps.entities.eventHandlers.Subscribe<EventOnLootRemoved>(comps.events, HandleEventOnLootRemoved, logType: LogType.Debug);
            comps.entities.eventHandlers.Subscribe<EventOnTotemAdded>(comps.events, HandleEventOnTotemAdded, logType: LogType.Debug);
            comps.entities.eventHandlers.Subscribe<EventOnTotemRemoved>(comps.events, HandleEventOnTotemRemoved, logType: LogType.Debug);
            comps.entities.eventHandlers.Subscribe<EventOnInteractableAdded>(comps.events, HandleEventOnInteractableAdded, logType: LogType.Debug);
            comps.entities.eventHandlers.Subscribe<EventOnPickupAdded>(comps.events, HandleEventOnPickupAdded, logType: LogType.Debug);
            comps.entities.eventHandlers.Subscribe<EventOnPickupRemoved>(comps.events, HandleEventOnPickupRemoved, logType: LogType.Debug);
            comps.entities.eventHandlers.Subscribe<EventOnUnitPreSpawningDone>(comps.events, HandleEventOnUnitPreSpawningDone, logType: LogType.Debug);
        }

        /// <summary>
        /// Destroys every controller first. When the game is heading to EndRun, asset unloading,
        /// event clearing and unsubscribing are left to OnEnterState_EndRunTransitionOut. The
        /// handlers therefore stay subscribed through EndRun, where Update discards their events.
        /// </summary>
        public override void OnEnterState_WorldTransitionOut(Components comps, bool transitionInFailed)
        {
            RemoveAllEntityControllers(comps.entities, comps.clientAssetDb);

            if (comps.gameFsm.GetGameStateTarget().gameState == GameState.EndRun)
				return;

            OnLeaveWorld(comps, transitionInFailed);
        }

        public override void OnEnterState_EndRunTransitionOut(Components comps, bool transitionInFailed)
        {
            OnLeaveWorld(comps, transitionInFailed);
        }

        /// <summary>
        /// Unloads every entity's resources, then drops queued events before unsubscribing, then
        /// clears the queues and delay maps. transitionInFailed is not read here.
        /// </summary>
        private void OnLeaveWorld(Components comps, bool transitionInFailed)
        {
            // Asset loads still in flight end here, so no controller is built from an asset
            // requested during the run being left.
            comps.clientAssetDb.UnloadAllResourcesForEveryEntity();
            // Now we just want to clear queued events from the previous run so we don't accidentally process old events when a new run begins.
            comps.entities.eventHandlers.ClearQueuedEvents();
            comps.entities.eventHandlers.UnsubscribeAll(comps.events);
            comps.entities.ClearControllerTracking();
        }
        
        /// <summary>
        /// Runs the pipeline only once the WorldController resource exists and the local entity has
        /// a valid in-world handle. Until then, events are queued rather than handled, so additions
        /// made during loading are still processed later.
        /// </summary>
        public override void Update(Components comps, GameState gameState)
        {
            WorldController worldController = comps.resourcesRo.GetResource<WorldController>(nameof(WorldController));
            if (worldController == null || !comps.networkRo.LocalEntityHandleInWorld.IsValid)
            {
                comps.entities.eventHandlers.QueueEvents(comps.events);
                return;
            }
            
            // In the end-of-run states, events are thrown away and no queue is processed.
            switch (gameState)
            {
                case GameState.EndRun:
                case GameState.EndRunTransitionOut:
                    comps.entities.eventHandlers.DiscardEvents(comps.events);
                    return;
            }

            // The queues are drained before this Update's events are handled. A controller queued
            // by one of the handlers below is therefore first considered on the next Update.
            ProcessControllersQueuedForSpawning(comps);
            ProcessUnitControllersDying(comps);
            ProcessTotemControllersBeingRemoved(comps);
            ProcessPickupControllersBeingRemoved(comps);
            ProcessControllersQueuedForDestruction(comps);
            
            // Dispatches the subscribed handlers, passing Components and the current
            // WorldController to each one.
            comps.entities.eventHandlers.HandleEvents(comps.events, comps, worldController);
            
            // Runs last, so a controller found dead here is announced with
            // EventControllerQueuedForDestruction and destroyed no earlier than the next Update.
            // That gap gives systems reacting to the event a chance to set a removal delay.
            CheckForDeadControllers<WorldUnitController>(comps, comps.entities.WorldUnitControllers);
            CheckForDeadControllers<WorldTotemController>(comps,comps.entities.WorldTotemControllers);
            CheckForDeadControllers<WorldInteractableController>(comps, comps.entities.WorldInteractableControllers);
            CheckForDeadControllers<WorldPickupController>(comps, comps.entities.WorldPickupControllers);
            CheckForDeadControllers<WorldLootController>(comps, comps.entities.WorldLootControllers);
            CheckForDeadControllers<WorldDecorationController>(comps,comps.entities.WorldDecorationControllers);
            CheckForDeadControllers<WorldCombatZoneController>(comps, comps.entities.WorldCombatZoneControllers);
        }
        
        /// <summary>
        /// Only requests the asset; the totem controller is built later in HandleEventAssetLoaded
        /// when the load comes back. A handle that already has a resource is treated as a leftover
        /// and skipped. A handle no longer in the totem DB is ignored without logging.
        /// </summary>
        private void HandleEventOnTotemAdded(EventOnTotemAdded ev, bool wasQueued, Components comps, WorldController worldControllerResource)
        {
            EntityHandle totemHandle = ev.WorldStateChange.TotemHandle;
            
            ev.SetHandledBy(SystemId.CreateUnityEntitiesSystem);
            
            if (comps.clientAssetDb.HasAnyResource(totemHandle))
            {
                Log.Error(LogGroups.Gameplay, $"Trying to load another asset for {totemHandle}. This probably means something wasn't cleaned up properly.");
                return;
            }

            // The asset address is found through a chain: handle to scriptable object guid, then
            // guid to TotemData. Each missing link is logged and no load is started.
            if (comps.totemDbRo.GetHasEntity(totemHandle))
            {
                if (comps.scriptableObjectDbRo.TryGetGuid(totemHandle, out string dataGuid))
                {
                    if (comps.assetLibrary.TryGetData(dataGuid, out TotemData totemData))
                    {
                        // The event DB is handed to the loader. The finished load is picked up in
                        // HandleEventAssetLoaded, keyed by this same handle.
                        comps.clientAssetDb.LoadResource(totemHandle, comps.events.GetEventDB(), totemData.AssetAddress);
                    }
                    else
                    {
                        Log.Error(LogGroups.Gameplay, $"Asset library does not have {nameof(TotemData)} registered for content ({totemHandle}) - Guid: ({dataGuid})");
                    }
                }
                else
                {
                    Log.Error(LogGroups.Gameplay, $"Scriptable object not registered for totem content ({totemHandle})");
                }
            }
        }
        /// <summary>
        /// Queues the totem for hiding, which ProcessTotemControllersBeingRemoved does once no
        /// removal delay remains. Handles without a live totem controller are ignored.
        /// </summary>
        private void HandleEventOnTotemRemoved(EventOnTotemRemoved ev, bool wasQueued, Components comps,
            WorldController               worldControllerResource)
        {
            ev.SetHandledBy(SystemId.CreateUnityEntitiesSystem);
            WorldStateChangeTotemRemoved totemRemovedChange = ev.WorldStateChange;
            if (comps.entities.WorldTotemControllers.TryGetValue(totemRemovedChange.TotemHandle, out WorldTotemController totemController))
            {
                // We probably don't need this check. Totems will only be removed once. 
                if (!comps.entities.TotemControllersBeingRemoved.Contains(totemController))
                {
                    comps.entities.TotemControllersBeingRemoved.Add(totemController);
                    Log.Info(LogGroups.Gameplay, $"[UnityEntitiesSystem] Begin removing totem: {totemController.EntityHandle} {totemController.name}");
                }
            }
            
        }
        
        /// <summary>
        /// Same asset request as the totem path, but without first checking the interactable DB.
        /// The controller and its state machine are set up in HandleEventAssetLoaded.
        /// </summary>
        private void HandleEventOnInteractableAdded(EventOnInteractableAdded eventInteractableAdded, bool wasQueued,
			Components comps, WorldController worldControllerResource)
		{
            EntityHandle interactableHandle = eventInteractableAdded.WorldStateChange.EntityHandle;

            eventInteractableAdded.SetHandledBy(SystemId.CreateUnityEntitiesSystem);

            if (comps.clientAssetDb.HasAnyResource(interactableHandle))
            {
                Log.Error(LogGroups.Gameplay, $"Trying to load another asset for {interactableHandle}. This probably means something wasn't cleaned up properly.");
                return;
            }

			if (comps.scriptableObjectDbRo.TryGetGuid(interactableHandle, out string dataGuid))
			{
                if (comps.assetLibrary.TryGetData(dataGuid, out InteractableData interactableData))
                {
                    comps.clientAssetDb.LoadResource(interactableHandle, comps.events.GetEventDB(), interactableData.AssetAddress);
                }
                else
                {
                    Log.Error(LogGroups.Gameplay, $"Asset library does not have {nameof(InteractableData)} registered for content ({interactableHandle}) - Guid: ({dataGuid})");
                }
            }
            else
            {
                Log.Error(LogGroups.Gameplay, $"Scriptable object not registered for interactable content ({interactableHandle})");
            }
        }
                
        /// <summary>
        /// Same asset request as the totem path, gated on the pickup DB. The controller is built in
        /// HandleEventAssetLoaded.
        /// </summary>
        private void HandleEventOnPickupAdded(EventOnPickupAdded ev, bool wasQueued, Components comps,
            WorldController               worldControllerResource)
        {
            EntityHandle pickupHandle = ev.WorldStateChange.PickupHandle;
            
            ev.SetHandledBy(SystemId.CreateUnityEntitiesSystem);
            
            if (comps.clientAssetDb.HasAnyResource(pickupHandle))
            {
                Log.Error(LogGroups.Gameplay, $"Trying to load another asset for {pickupHandle}. This probably means something wasn't cleaned up properly.");
                return;
            }

            if (comps.pickupDbRo.GetHasEntity(pickupHandle))
            {
                if (comps.scriptableObjectDbRo.TryGetGuid(pickupHandle, out string dataGuid))
                {
                    if (comps.assetLibrary.TryGetData(dataGuid, out PickupData pickupData))
                    {
                        comps.clientAssetDb.LoadResource(pickupHandle, comps.events.GetEventDB(), pickupData.AssetAddress);
                    }
                    else
                    {
                        Log.Error(LogGroups.Gameplay, $"Asset library does not have {nameof(PickupData)} registered for content ({pickupHandle}) - Guid: ({dataGuid})");
                    }
                }
                else
                {
                    Log.Error(LogGroups.Gameplay, $"Scriptable object not registered for pickup content ({pickupHandle})");
                }
            }
        }
        /// <summary>
        /// The event is marked handled before the prediction check. Events that are not real in any
        /// prediction flow are therefore consumed without any effect.
        /// </summary>
        private void HandleEventOnPickupRemoved(EventOnPickupRemoved ev, bool wasQueued, Components comps,
            WorldController               worldControllerResource)
        {
			// reject FutureCart events for local player
			{
                ev.SetHandledBy(SystemId.CreateUnityEntitiesSystem);
                if (!ev.PredictionFlowType.IsRealAny()) {
                    return;
                }
            }
            WorldStateChangePickupRemoved pickupRemovedChange = ev.WorldStateChange;
            // Pickups without a live controller are ignored. Otherwise the controller is queued
            // once for ProcessPickupControllersBeingRemoved.
            if (comps.entities.WorldPickupControllers.TryGetValue(pickupRemovedChange.PickupHandle, out WorldPickupController pickupController))
            {
                // We probably don't need this check. Pickups will only be removed once. 
                if (!comps.entities.PickupControllersBeingRemoved.Contains(pickupController))
                {
                    comps.entities.PickupControllersBeingRemoved.Add(pickupController);
                    Log.Info(LogGroups.Gameplay, $"[UnityEntitiesSystem] Begin removing pickup: {pickupController.EntityHandle} {pickupController.name}");
                }
            }
        }
        
        /// <summary>
        /// For initial-wave units, releases the spawning delay this system set in
        /// HandleEventOnUnitAdded. HandleEventAssetLoaded keeps that delay for units that are both
        /// initial-wave and pre-spawned, so for those units this event is what lets the spawning
        /// queue process them. Units outside the initial wave are not touched.
        /// </summary>
        private void HandleEventOnUnitPreSpawningDone(EventOnUnitPreSpawningDone eventOnUnitPreSpawningDone, bool wasQueued,
			Components comps, WorldController worldControllerResource)
        {
			EntityHandle unitEntityHandle = eventOnUnitPreSpawningDone.WorldStateChange.UnitHandle;

            if (comps.entCombatDbRo.GetHasEntity(unitEntityHandle) && comps.entCombatDbRo.GetIsInitialWave(unitEntityHandle))
            {
                comps.entities.SetDelayEntityControllerSpawningForSystem(SystemId.CreateUnityEntitiesSystem, unitEntityHandle, false);
            }

            eventOnUnitPreSpawningDone.SetHandledBy(SystemId.CreateUnityEntitiesSystem);
        }
        
        /// <summary>
        /// Loads the loot asset only when the filter says the local player should see the loot.
        /// Hidden loot gets no asset, and so never gets a controller.
        /// </summary>
        private void HandleEventOnLootAdded(EventOnLootAdded eventLootAdded, bool wasQueued,
			Components comps, WorldController worldControllerResource)
		{
			EntityHandle entityHandle = eventLootAdded.WorldStateChange.EntityHandle;

			eventLootAdded.SetHandledBy(SystemId.CreateUnityEntitiesSystem);

			if (comps.clientAssetDb.HasAnyResource(entityHandle))
			{
				Log.Error(LogGroups.Gameplay,
					$"Trying to load another asset for {entityHandle}. This probably means something wasn't cleaned up properly.");
				return;
			}

			if (LootFilterHelper.ShouldLootBeVisibleToPlayer(comps.networkRo.LocalEntityHandle, entityHandle, comps.worldClientRo.GetWorldEngineRo(), comps.worldStateRo, comps.assetLibrary))
			{
				// The data id comes from the loot DB, not the scriptable object DB that the other
				// kinds use.
				string dataGuid = comps.lootDbRo.GetItemDataId(entityHandle);
				if (comps.assetLibrary.TryGetData(dataGuid, out ILootable lootData))
				{
					// An empty asset address is logged instead of being passed to the loader.
					if (!string.IsNullOrEmpty(lootData.AssetAddressLoot))
						comps.clientAssetDb.LoadResource(entityHandle, comps.events.GetEventDB(), lootData.AssetAddressLoot);
					else
						Log.Error(LogGroups.Gameplay, $"Loot doesn't have an asset address. {entityHandle}, Guid-{lootData.Guid}");
				}
				else
				{
                    Log.Error(LogGroups.Gameplay, $"Asset library does not have LootData registered for content ({entityHandle})");
                }
            }
        }
        
		/// <summary>
		/// Loads loot that another player shared, using the LootData carried on the event rather
		/// than a DB lookup. It is skipped when the local player is the sharer, when the filter
		/// hides the loot, or when a loot controller already exists for the handle. Unlike the add
		/// handlers, it does not check for an existing resource before loading.
		/// </summary>
		private void HandleEventOnLootShared(EventOnLootShared ev, bool wasQueued, Components comps, WorldController worldControllerResource)
		{
			ev.SetHandledBy(SystemId.CreateUnityEntitiesSystem);

			EntityHandle playerHandle = ev.WorldStateChange.SharedByUnitHandle;
			EntityHandle lootHandle = ev.WorldStateChange.LootHandle;
			EntityHandle localPlayerHandle = comps.networkRo.LocalEntityHandle;

			if (playerHandle == localPlayerHandle)
				return; // Host creates controller for local player during EventOnLootAdded

			if (!LootFilterHelper.ShouldLootBeVisibleToPlayer(localPlayerHandle, lootHandle, comps.worldClientRo.GetWorldEngineRo(), comps.worldStateRo, comps.assetLibrary))
				return;

			if (comps.entities.WorldLootControllers.ContainsKey(lootHandle))
			{
				Log.Warning(LogGroups.Gameplay, $"EventOnLootShared: Ignoring asset request for Player {playerHandle} sharing loot {lootHandle}. Asset already instantiated on this client");
				return;
			}

			ILootable lootData = ev.WorldStateChange.LootData;
			if (lootData == null)
			{
				Log.Warning(LogGroups.Gameplay, $"EventOnLootShared: Ignoring asset request for Player {playerHandle} sharing loot {lootHandle} with no valid LootData");
				return;
			}

			if (string.IsNullOrEmpty(lootData.AssetAddressLoot))
			{
				Log.Error(LogGroups.Gameplay, $"EventOnLootShared: Loot doesn't have an asset address. {lootHandle}, Guid-{lootData.Guid}");
				return;
			}

			comps.clientAssetDb.LoadResource(lootHandle, comps.events.GetEventDB(), lootData.AssetAddressLoot);
        }

        /// <summary>
        /// Loot removal only hides the controller. The controller is destroyed later, through
        /// CheckForDeadControllers, once its entity leaves the entity DB.
        /// </summary>
        private void HandleEventOnLootRemoved(EventOnLootRemoved ev, bool wasQueued, Components comps,
            WorldController               worldControllerResource)
        {
            ev.SetHandledBy(SystemId.CreateUnityEntitiesSystem);
            if (comps.entities.WorldLootControllers.TryGetValue(ev.WorldStateChange.LootHandle, out WorldLootController lootController))
            {
                lootController.SetEntityVisible(false);
                Log.Info(LogGroups.Gameplay, $"[UnityEntitiesSystem] Finished removing loot, Hiding: {lootController.EntityHandle} {lootController.DebugName}");
            }
        }

        /// <summary>
        /// Same asset request as the interactable path, using DecorationData. The controller is
        /// built in HandleEventAssetLoaded.
        /// </summary>
        private void HandleEventOnDecorationAdded(EventOnDecorationAdded eventDecorationAdded, bool wasQueued,
            Components comps, WorldController worldControllerResource)
        {
            EntityHandle decorationHandle = eventDecorationAdded.WorldStateChange.EntityHandle;

            eventDecorationAdded.SetHandledBy(SystemId.CreateUnityEntitiesSystem);

            if (comps.clientAssetDb.HasAnyResource(decorationHandle))
            {
                Log.Error(LogGroups.Gameplay, $"Trying to load another asset for {decorationHandle}. This probably means something wasn't cleaned up properly.");
                return;
            }

            if (comps.scriptableObjectDbRo.TryGetGuid(decorationHandle, out string dataGuid))
            {
                if (comps.assetLibrary.TryGetData(dataGuid, out DecorationData decorationData))
                {
                    comps.clientAssetDb.LoadResource(decorationHandle, comps.events.GetEventDB(), decorationData.AssetAddress);
                }
                else
                {
                    Log.Error(LogGroups.Gameplay, $"Asset library does not have {nameof(DecorationData)} registered for content ({decorationHandle}) - Guid: ({dataGuid})");
                }
            }
            else
            {
                Log.Error(LogGroups.Gameplay, $"Scriptable object not registered for decoration content ({decorationHandle})");
            }
        }

        /// <summary>
        /// Builds the unit's container controller immediately, unlike the other kinds, and only
        /// afterwards loads the content asset that gets attached to it. The controller is hidden,
        /// queued for spawning and delayed by this system. HandleEventAssetLoaded or
        /// HandleEventOnUnitPreSpawningDone later releases it.
        /// </summary>
        private void HandleEventOnUnitAdded(EventOnUnitAdded eventUnitAdded, bool wasQueued, Components comps,
            WorldController               worldControllerResource)
        {
            WorldStateChangeUnitAdded unitAddedChange = eventUnitAdded.WorldStateChange;
            // None means the entity is not in the unit combat DB, so no controller is created for
            // it.
            UnitControllerType unitControllerType = GetEntityControllerType(unitAddedChange.EntityHandle,
				comps.networkRo.LocalEntityHandle, comps.entCombatDbRo);
            
            if (unitControllerType != UnitControllerType.None)
            {
                if (worldControllerResource.TryCreateWorldUnitControllerContainer(unitAddedChange.EntityHandle,
                        unitControllerType, out WorldUnitController unitController))
                {
                    // The indexer assignment replaces any controller already stored for this
                    // handle instead of throwing.
                    comps.entities.WorldUnitControllers[unitAddedChange.EntityHandle] = unitController;
                    // The initial transform comes from the event rather than the world board. The
                    // player rotation speed comes from the global game data's client-only
                    // properties.
                    unitController.InitDataViewerEntityTransform(unitAddedChange.WorldPosition, 
					    unitAddedChange.WorldPositionOrigin, 
					    unitAddedChange.Rotation,
					    comps.assetLibrary.GetOrLoadGlobalGameData().GetClientOnlyPropertiesData().PlayerRotationSpeed);
                    unitController.SetUnitHitboxRadius(unitAddedChange.HitboxRadius, unitAddedChange.MoveCollisionRadius);
                    unitController.SetUnitAnimationState(unitAddedChange.InitialAIState);

				    if (unitController is IDataViewerUnitRemotePlayer unitRemotePlayer)
                    {
                        unitRemotePlayer.InitDataViewerUnitRemotePlayer( comps.assetLibrary.GetOrLoadGlobalGameData(), comps.worldClientRo);
                    }

                    // Only AI units in a resumed run get a computed facing, from
                    // InitResumedRunAIUnitRotation.
                    if (unitAddedChange.IsResumingRun && unitControllerType == UnitControllerType.AI)
                    {
                        InitResumedRunAIUnitRotation(unitAddedChange.EntityHandle, unitController, comps);
                    }
                    
                    unitController.SetEntityVisible(false); // We want to hide these.
                    // Narrative stage mode hides every unit except the local player's in-world
                    // entity.
                    unitController.HiddenBecauseLocalPlayerIsInNarrativeStage = comps.vfxRequest.InNarrativeStageMode && unitAddedChange.EntityHandle != comps.networkRo.LocalEntityHandleInWorld;
                    // Dictionary.Add throws if this handle is still queued from an earlier add.
                    comps.entities.EntityControllersReadyForSpawning.Add(unitAddedChange.EntityHandle, unitController);
                    // This delay keeps the controller hidden even if the queue is processed before
                    // the asset arrives.
                    comps.entities.SetDelayEntityControllerSpawningForSystem(SystemId.CreateUnityEntitiesSystem, unitController.EntityHandle); // When we are done loading the asset, we remove this delay
                    comps.events.AddEvent(EventControllerQueuedForSpawning.Create(unitController.EntityHandle, EntityType.Unit));
                    
                    // The unit type and generic size are set before the asset load starts. If the
                    // guid or the unit data is missing, no load starts, and the controller stays
                    // queued under this system's delay unless pre-spawning-done releases it for an
                    // initial-wave unit.
                    if (comps.scriptableObjectDbRo.TryGetGuid(unitAddedChange.EntityHandle, out string dataGuid))
                    {
                        if (comps.assetLibrary.TryGetData(dataGuid, out UnitData unitData))
                        {
                            unitController.SetUnitType(unitData);
                            unitController.GenericSize = unitData.GetGenericSize();
                            Log.Info(LogGroups.Gameplay, $"[UnityEntitiesSystem] Loading asset content for {nameof(WorldUnitController)}: {unitAddedChange.EntityHandle} {unitController.DebugName}");
                            comps.clientAssetDb.LoadResource(unitAddedChange.EntityHandle, comps.events.GetEventDB(), unitData.AssetAddress);
                        }
                        else
                        {
                            Log.Error(LogGroups.Gameplay, $"Asset library does not have {nameof(UnitData)} registered for unit content ({unitAddedChange.EntityHandle}) - Guid: ({dataGuid})");
                        }
                    }
                    else
                    {
                        Log.Error(LogGroups.Gameplay, $"Scriptable object not registered for unit content ({unitAddedChange.EntityHandle})");
                    }
                }
            }
            else
            {
                Log.Info(LogGroups.Gameplay, $"[UnityEntitiesSystem] Entity does not exist in unit combat DB, so not adding a controller for it: {unitAddedChange.EntityHandle}");
            }
            
            // The event is marked handled on every branch, including when no controller was made.
            eventUnitAdded.SetHandledBy(SystemId.CreateUnityEntitiesSystem);
        }

        /// <summary>
        /// Marks a live unit controller as dying once and makes it inactive immediately; hiding
        /// waits for ProcessUnitControllersDying. The spawning queue entry and the handle's whole
        /// spawning delay set are dropped even when no controller exists, so a unit that dies
        /// before its asset loads is never shown.
        /// </summary>
        private void HandleEventOnUnitDied(EventOnUnitDied eventUnitDied, bool wasQueued, Components comps,
            WorldController               worldControllerResource)
        {
            WorldStateChangeUnitDeath unitDeathChange = eventUnitDied.WorldStateChange;
            if (comps.entities.WorldUnitControllers.TryGetValue(unitDeathChange.UnitEntityHandle, out WorldUnitController unitController))
            {
                if (!comps.entities.UnitEntityControllersDying.Contains(unitController))
                {
                    comps.entities.UnitEntityControllersDying.Add(unitController);
                    Log.Info(LogGroups.Gameplay, $"[UnityEntitiesSystem] Begin Dying: {unitController.EntityHandle} {unitController.name}");
                }
                unitController.SetEntityInactive();
            }
            comps.entities.EntityControllersReadyForSpawning.Remove(unitDeathChange.UnitEntityHandle);
            comps.entities.EntityControllerSpawningDelayMap.Remove(unitDeathChange.UnitEntityHandle);
            eventUnitDied.SetHandledBy(SystemId.CreateUnityEntitiesSystem);
        }
        
        /// <summary>
        /// Shows the unit again and takes it off the dying list. The handle's removal delay entry
        /// is removed whole, which releases every system's removal delay for it at once.
        /// </summary>
        private void HandleEventOnUnitRespawned(EventOnUnitRespawned eventUnitRespawned, bool wasQueued, Components comps,
            WorldController               worldControllerResource)
        {
            WorldStateChangeUnitRespawned unitRespawnedChange = eventUnitRespawned.WorldStateChange;
            if (comps.entities.WorldUnitControllers.TryGetValue(unitRespawnedChange.UnitEntityHandle, out WorldUnitController unitController))
            {
                unitController.SetEntityVisible(true);
                comps.entities.UnitEntityControllersDying.Remove(unitController);
                comps.entities.EntityControllerRemovalDelayMap.Remove(unitRespawnedChange.UnitEntityHandle);
            }
            eventUnitRespawned.SetHandledBy(SystemId.CreateUnityEntitiesSystem);
        }

        /// <summary>
        /// Classifies in order: presence in the combat DB, then identity, then team. Example: a
        /// handle in the combat DB that equals the local player's handle is LocalPlayer even if its
        /// team is Friendly; any other Friendly handle is RemotePlayer; any other team is AI; a
        /// handle absent from the DB is None.
        /// </summary>
        public static UnitControllerType GetEntityControllerType(EntityHandle entHandle, EntityHandle localPlayerHandle, UnitCombatDB.IReadonly combatDbRo)
        {
            if (!combatDbRo.GetHasEntity(entHandle))
                return UnitControllerType.None;
            
            if (entHandle == localPlayerHandle)
                return UnitControllerType.LocalPlayer;

            if (combatDbRo.GetTeam(entHandle) == Team.Friendly)
                return UnitControllerType.RemotePlayer;

            return UnitControllerType.AI;
        }

        /// <summary>
        /// Combat zones are built directly, with no asset round trip, and marked fully initialized
        /// at once. They are not placed in the spawning queue. The event is marked handled only
        /// when TryCreateCombatZoneController succeeds.
        /// </summary>
        private void HandleEventOnCombatZoneAdded(EventOnCombatZoneAdded eventCombatZoneAdded, bool wasQueued, Components comps,
            WorldController               worldControllerResource)
        {
            WorldStateChangeCombatZoneAdded combatZoneAddedChange = eventCombatZoneAdded.WorldStateChange;
            if (worldControllerResource.TryCreateCombatZoneController(combatZoneAddedChange.EntityHandle,
                    eventCombatZoneAdded.WorldStateChange.CombatZoneRingType, out WorldCombatZoneController combatZoneController))
            {
                comps.entities.WorldCombatZoneControllers[combatZoneAddedChange.EntityHandle] = combatZoneController;
                combatZoneController.SetEntityWorldPosition(combatZoneAddedChange.WorldPosition, false);
                combatZoneController.SetCombatZoneFenceRadius(combatZoneAddedChange.FenceRadius);
                combatZoneController.SetCombatZoneTriggerRadius(combatZoneAddedChange.TriggerRadius);
                combatZoneController.SetControllerFullyInitialized();
                comps.events.AddEvent(EventControllerFullyInitialized.Create(combatZoneAddedChange.EntityHandle, EntityType.CombatZone));
				eventCombatZoneAdded.SetHandledBy(SystemId.CreateUnityEntitiesSystem);
            }
        }

        /// <summary>
        /// Turns a finished load of the default asset into a controller. The else-if chain tests
        /// kinds in order: unit, totem, interactable, pickup, loot, decoration. Each test also
        /// requires that no controller of that kind exists yet, so only the first matching kind is
        /// built. A unit whose content already exists therefore falls through to the later kind
        /// tests.
        /// </summary>
        private void HandleEventAssetLoaded(EventAssetLoaded eventAssetLoaded, bool wasQueued, Components comps,
            WorldController               worldControllerResource)
        {
            eventAssetLoaded.SetHandledBy(SystemId.CreateUnityEntitiesSystem);

            EntityHandle entityHandle = eventAssetLoaded.GetEntityHandle();
            // Loads under any other asset name are marked handled but otherwise ignored.
            if(eventAssetLoaded.GetAssetName() != "default")
            {
                return;
            }
            if (!comps.entities.WorldUnitControllerContents.ContainsKey(entityHandle) && comps.entCombatDbRo.GetHasEntity(entityHandle))
            {
                if (comps.entities.WorldUnitControllers.TryGetValue(entityHandle, out WorldUnitController unitController))
                {
                    // TryInstantiate creates the GameObject from the loaded asset. The content
                    // component on that object is attached to the unit container created in
                    // HandleEventOnUnitAdded.
                    if (comps.clientAssetDb.TryInstantiate(entityHandle, out GameObject unitContentObj))
                    {
                        if (unitContentObj.TryGetComponent<WorldUnitControllerContent>(out WorldUnitControllerContent contents))
                        {
                            unitController.SetUnitContent(contents);
                            comps.entities.WorldUnitControllerContents[entityHandle] = contents;
                            
                            // Initial-wave units that are still pre-spawned keep the spawning
                            // delay, which HandleEventOnUnitPreSpawningDone releases. Every other
                            // unit is released here. Example: initial wave and pre-spawned keeps
                            // the delay; initial wave but not pre-spawned releases it; not initial
                            // wave releases it.
                            if (!(comps.entCombatDbRo.GetIsInitialWave(entityHandle) && comps.entCombatDbRo.IsPreSpawned(entityHandle)))
                            {
                                comps.entities.SetDelayEntityControllerSpawningForSystem(SystemId.CreateUnityEntitiesSystem, unitController.EntityHandle, false);
                            }

                            unitController.SetControllerFullyInitialized();
                            comps.events.AddEvent(EventControllerFullyInitialized.Create(entityHandle, EntityType.Unit));
                            Log.Info(LogGroups.GameData,
                                $"[UnityEntitiesSystem] Instantiated {nameof(WorldUnitControllerContent)} for {nameof(WorldUnitController)}: {entityHandle} {unitController.DebugName}");
                        }
                        else
                        {
                            Log.Error(LogGroups.GameData, $"Unit contents for some reason was not an instance of WorldUnitControllerContent ({entityHandle})");
                        }
                    }
                    else
                    {
                        Log.Error(LogGroups.GameData, $"Unable to instantiate unit contents ({entityHandle})");
                    }
                }
                else
                {
                    Log.Error(LogGroups.GameData, $"Unit container not registered in list of known unity controllers ({entityHandle})");           
                }
            }
			else if (!comps.entities.WorldTotemControllers.ContainsKey(entityHandle) && comps.totemDbRo.GetHasEntity(entityHandle))
			{
				// Totems are created only after their asset loads. They are then hidden and queued
				// for spawning with no delay from this system, so the next Update can show them.
				if (worldControllerResource.TryCreateController(entityHandle, comps.clientAssetDb, out WorldTotemController totemController))
				{
				    comps.entities.WorldTotemControllers[entityHandle] = totemController;
					// Initial position, current position and rotation are all read from the world
					// board.
					var initialTotemPosition = comps.worldBoardDbRo.GetEntityInitialPosition(entityHandle);
					var totemPosition = comps.worldBoardDbRo.GetEntityPosition(entityHandle);
					var totemRotation = comps.worldBoardDbRo.GetEntityRotation(entityHandle);
					totemController.InitDataViewerEntityTransform(totemPosition, initialTotemPosition, totemRotation);
					totemController.SetEntityVisible(false); // Should we set this to false at the start right? 
					comps.entities.EntityControllersReadyForSpawning.Add(entityHandle, totemController);
					comps.events.AddEvent(EventControllerQueuedForSpawning.Create(entityHandle, EntityType.Totem));
					totemController.SetControllerFullyInitialized();
					comps.events.AddEvent(EventControllerFullyInitialized.Create(entityHandle, EntityType.Totem));
				}
				else
				{
				    Log.Warning(LogGroups.GameData, $"Failed to instantiate world controller for totem: {entityHandle}");
				}
			}
            else if (!comps.entities.WorldInteractableControllers.ContainsKey(entityHandle) && comps.interactableDbRo.GetHasEntity(entityHandle))
			{
				// The controller is registered before its data is looked up. If the data or its
				// state machine is missing, the controller stays in the map uninitialized and no
				// fully-initialized event is sent.
				if (worldControllerResource.TryCreateController(entityHandle, comps.clientAssetDb, out WorldInteractableController interactableController))
				{
				    comps.entities.WorldInteractableControllers[entityHandle] = interactableController;
					string interactableDataGuid = comps.interactableDbRo.GetInteractableDataGuid(entityHandle);
					if (comps.assetLibrary.TryGetData(interactableDataGuid, out InteractableData interactableData))
					{
						if (interactableData.TryGetInteractionStateMachine(out InteractionStateMachine interactionStateMachine))
						{
							// A missing starting state is only logged. Initialization continues
							// with whatever out value the helper left in interactionState.
							if (!InteractableHelper.TryGetCurrentInteractionStateHandle(interactableData, entityHandle, comps.networkRo.LocalEntityHandle, comps.interactableDbRo, out InteractionStateHandle interactionState))
							{
								Log.Info(LogGroups.GameData, $"[CreateUnityEntitiesSystem] No valid Starting Interaction State found (likely will be set via WSC): {interactableController.DebugName} {entityHandle}");
							}

							// Validate state machines with SharedForAllClients states don't have any of the per player settings
							if (interactionStateMachine.GetSynchronizationMode() == InteractionStateMachine.SynchronizationMode.SharedForAllClients)
							{
                                if (interactableData.InitialInteractionStateOverrides.Count != 0)
                                {
                                    Log.Error(LogGroups.GameData, "Expected InitialInteractionStateOverrides to be empty for Interactable with SharedForAllClients synchronization mode. InteractableData: " + interactableData.DebugName);
                                }

                                if (interactableData.TransitionGatingPlayerRecordConditions.Count != 0)
                                {
                                    Log.Error(LogGroups.GameData, "Expected PlayerRecordConditions to be empty for Interactable with SharedForAllClients synchronization mode. InteractableData: " + interactableData.DebugName);
                                }
                            }
							
							// Sets up the state machine first, then the data, then the transform,
							// and last calls SetControllerFullyInitialized, which receives the
							// network, engine, world state and asset views.
							interactableController.InitInteractionStateMachine(interactionStateMachine, interactionState);
							interactableController.InitInteractableData(interactableData);
							var initialPosition = comps.worldBoardDbRo.GetEntityInitialPosition(entityHandle);
							var position = comps.worldBoardDbRo.GetEntityPosition(entityHandle);
							var rotation = comps.worldBoardDbRo.GetEntityRotation(entityHandle);
							interactableController.InitDataViewerEntityTransform(position, initialPosition, rotation);
							interactableController.SetControllerFullyInitialized(comps.networkRo, comps.worldClientRo.GetWorldEngineRo(), comps.worldStateRo, comps.assetLibrary);
							comps.events.AddEvent(EventControllerFullyInitialized.Create(entityHandle, EntityType.Interactable));
						}
					}
					else
					{
						Log.Warning(LogGroups.GameData, $"Failed to retrieve {nameof(InteractableData)} for: {entityHandle} (data guid: {interactableDataGuid})");
					}
				}
				else
				{
					Log.Warning(LogGroups.GameData, $"Failed to instantiate world controller for Interactable: {entityHandle}");
				}
            }
			else if (!comps.entities.WorldPickupControllers.ContainsKey(entityHandle) && comps.pickupDbRo.GetHasEntity(entityHandle))
			{
				// Handled like totems: hidden, queued for spawning with no delay from this system,
				// and marked fully initialized at once.
				if (worldControllerResource.TryCreateController(entityHandle, comps.clientAssetDb, out WorldPickupController pickupController))
				{
				    comps.entities.WorldPickupControllers[entityHandle] = pickupController;
					var initialPosition = comps.worldBoardDbRo.GetEntityInitialPosition(entityHandle);
					var position = comps.worldBoardDbRo.GetEntityPosition(entityHandle);
					var rotation = comps.worldBoardDbRo.GetEntityRotation(entityHandle);
					pickupController.InitDataViewerEntityTransform(position, initialPosition, rotation);
					pickupController.SetEntityVisible(false); // Should we set this to false at the start right? 
					comps.entities.EntityControllersReadyForSpawning.Add(entityHandle, pickupController);
					comps.events.AddEvent(EventControllerQueuedForSpawning.Create(entityHandle, EntityType.Pickup));
					pickupController.SetControllerFullyInitialized();
					comps.events.AddEvent(EventControllerFullyInitialized.Create(entityHandle, EntityType.Pickup));
				}
				else
				{
				    Log.Warning(LogGroups.GameData, $"Failed to instantiate world controller for pickup: {entityHandle}");
				}
			}
			else if (!comps.entities.WorldLootControllers.ContainsKey(entityHandle) && comps.lootDbRo.GetHasEntity(entityHandle))
			{
				// Loot is neither hidden nor queued for spawning. Color set and rarity come from
				// the lootable data; without that data, the controller stays registered but is not
				// initialized.
				if (worldControllerResource.TryCreateController(entityHandle, comps.clientAssetDb, out WorldLootController lootController))
				{
				    comps.entities.WorldLootControllers[entityHandle] = lootController;

				    string dataGuid = comps.lootDbRo.GetItemDataId(entityHandle);
					if (comps.assetLibrary.TryGetData(dataGuid, out ILootable lootableObject))
					{
						lootController.SetColorSet(lootableObject);
						lootController.SetRarity(lootableObject);

						var initialPosition = comps.worldBoardDbRo.GetEntityInitialPosition(entityHandle);
						var position = comps.worldBoardDbRo.GetEntityPosition(entityHandle);
						var rotation = comps.worldBoardDbRo.GetEntityRotation(entityHandle);
						lootController.InitDataViewerEntityTransform(position, initialPosition, rotation);
						lootController.SetControllerFullyInitialized();
						comps.events.AddEvent(EventControllerFullyInitialized.Create(entityHandle, EntityType.Loot));
					}
				}
				else
				{
				    Log.Warning(LogGroups.GameData, $"Failed to instantiate world controller for Loot: {entityHandle}");
				}
			}
			else if (!comps.entities.WorldDecorationControllers.ContainsKey(entityHandle) && comps.decorationDbRo.GetHasEntity(entityHandle) && comps.worldBoardDbRo.GetHasEntity(entityHandle))
			{
				// The 2D board position maps X to Unity x and Y to Unity z, at height 0. The board
				// rotation becomes a yaw about the y axis, treated as degrees by Quaternion.Euler.
				// Example: board position (3, 5) with rotation 90 becomes (3, 0, 5), turned 90
				// degrees about y.
				FixVec2 position = comps.worldBoardDbRo.GetEntityPosition(entityHandle);
				Fix rotation = comps.worldBoardDbRo.GetEntityRotation(entityHandle);
				FixVec3 scale = comps.worldBoardDbRo.GetEntityScale(entityHandle);
				Vector3 pos = new Vector3((float)position.X, 0.0f, (float)position.Y);
				Quaternion rot = Quaternion.Euler(0.0f, (float)rotation, 0.0f);
				Vector3 scl = new Vector3((float)scale.X, (float)scale.Y, (float)scale.Z);

				// The transform is passed in at creation time, unlike the other kinds, which set
				// it after creation.
				if (worldControllerResource.TryCreateController(entityHandle, comps.clientAssetDb, out WorldDecorationController decoController, pos, rot, scl))
				{
				    comps.entities.WorldDecorationControllers[entityHandle] = decoController;
				    
					var navMeshModifier = decoController.GetComponent<NavigationMeshModifier>();
					// Only logged; the decoration is still created.
					if (navMeshModifier != null && navMeshModifier.ignoreFromBuild == false && navMeshModifier.notSpawnedDynamically)
					{
						Log.Error(LogGroups.GameData, $"Dynamically spawning '{entityHandle}' that is marked as 'NavigationMeshModifier.notSpawnedDynamically'");
					}

					decoController.SetControllerFullyInitialized();
					// A level-start cinematic decoration is reported to the effects system along
					// with the camera brain and the local in-world handle.
					if (decoController.DecorationControllerExtension is IDataViewerCinematicDecoration cinematic && cinematic.CinematicType == FxCinematicType.LevelStart)
					{
						comps.vfxRequest.NotifyLevelStartCinematicLoaded(cinematic, comps.cameraRequest.CameraBrain, comps.networkRo.LocalEntityHandleInWorld, comps.worldClientRo.GetWorldEngineRo(), comps.worldStateRo, comps.assetLibrary);
					}

					comps.events.AddEvent(EventControllerFullyInitialized.Create(entityHandle, EntityType.Decoration));
				}
				else
				{
				    Log.Warning(LogGroups.GameData, $"Failed to instantiate world controller for Decoration: {entityHandle}");
				}
			}
        }
		
        /// <summary>
        /// Works in two passes. The first collects every queued controller with no active spawning
        /// delay; the second removes and processes them, because removing from the dictionary while
        /// iterating it would throw. The pooled list is released when the using block ends. Each
        /// collected controller leaves the queue whatever happens next, so a skipped one is not
        /// retried.
        /// </summary>
        private void ProcessControllersQueuedForSpawning(Components comps)
        {
            using (GenericPools.GetList(out List<IEntityController> controllersReadyForSpawning))
            {
                foreach (KeyValuePair<EntityHandle, IEntityController> entityControllerForSpawning in comps.entities.EntityControllersReadyForSpawning)
                {
                    if (!comps.entities.IsEntityControllerSpawningDelayed(entityControllerForSpawning.Key))
                    {
                        controllersReadyForSpawning.Add(entityControllerForSpawning.Value);
                    }
                }

                foreach (IEntityController entityControllerReadyForSpawning in controllersReadyForSpawning)
                {
                    comps.entities.EntityControllersReadyForSpawning.Remove(entityControllerReadyForSpawning.EntityHandle);

                    // A controller whose GameObject is gone is dropped with a warning rather than
                    // shown.
                    if (entityControllerReadyForSpawning.IsNullOrDestroyed())
                    {
                        Log.Warning(LogGroups.Gameplay, $"[CreateUnityEntitiesSystem] Ignoring Controller that was queued for spawning... its underlying GameObject is null or Destroyed: {entityControllerReadyForSpawning.EntityHandle}");
                        continue;
                    }

                    // Units that are dead, or still pre-spawned, leave the queue without being
                    // shown.
                    if (comps.entCombatDbRo.GetHasEntity(entityControllerReadyForSpawning.EntityHandle))
                    {
                        if (comps.entCombatDbRo.GetIsDead(entityControllerReadyForSpawning.EntityHandle))
                        {
                            Log.Info(LogGroups.Gameplay, $"Unit was queued for spawning, but skipping setting it to be visible because it was already dead: {entityControllerReadyForSpawning.EntityHandle}");
                            continue;
                        }
                        if (comps.entCombatDbRo.IsPreSpawned(entityControllerReadyForSpawning.EntityHandle))
                        {
                            Log.Info(LogGroups.Gameplay, $"Unit was queued for spawning, but skipping setting it to be visible because it was already pre-spawned: {entityControllerReadyForSpawning.EntityHandle}");
                            continue;
                        }
                    }
                    // A totem whose removed flag cannot be read counts as removed. Example:
                    // TryGetIsRemoved returning false skips the totem; true with removed false
                    // shows it; true with removed true skips it.
                    if (comps.totemDbRo.GetHasEntity(entityControllerReadyForSpawning.EntityHandle) &&
                        (!comps.totemDbRo.TryGetIsRemoved(entityControllerReadyForSpawning.EntityHandle, out bool totemIsRemoved) || totemIsRemoved))
                    {
                        Log.Info(LogGroups.Gameplay, $"Totem was queued for spawning, but skipping setting it to be visible because it was already removed: {entityControllerReadyForSpawning.EntityHandle}");
                        continue;
                    }
                    // The same rule as for totems, applied to pickups.
                    if (comps.pickupDbRo.GetHasEntity(entityControllerReadyForSpawning.EntityHandle) &&
                        (!comps.pickupDbRo.TryGetIsRemoved(entityControllerReadyForSpawning.EntityHandle, out bool pickupIsRemoved) || pickupIsRemoved))
                    {
                        Log.Info(LogGroups.Gameplay, $"Pickup was queued for spawning, but skipping setting it to be visible because it was already removed: {entityControllerReadyForSpawning.EntityHandle}");
                        continue;
                    }
                    entityControllerReadyForSpawning.SetEntityVisible(true);
                }
            }
        }

        /// <summary>
        /// Hides dying units once no removal delay remains. Delayed ones stay listed and are
        /// retried on every Update. Hiding ends this step: the controller stays in the unit map
        /// until its entity leaves the entity DB.
        /// </summary>
        private void ProcessUnitControllersDying(Components comps)
        {
            using (GenericPools.GetList(out List<WorldUnitController> unitControllersDying))
            {
                foreach (WorldUnitController unitController in comps.entities.UnitEntityControllersDying)
                {
                    if (!comps.entities.IsEntityControllerRemovalDelayed(unitController.EntityHandle))
                    {
                        unitControllersDying.Add(unitController);
                    }
                }

                foreach (WorldUnitController unitController in unitControllersDying)
                {
                    comps.entities.UnitEntityControllersDying.Remove(unitController);
                    unitController.SetEntityVisible(false);
                    Log.Info(LogGroups.Gameplay, $"[UnityEntitiesSystem] Finished Dying, Hiding: {unitController.EntityHandle} {unitController.DebugName}");
                }
            }
        }

        /// <summary>
        /// Same two-pass pattern for totems. A totem hidden here stays in its map until
        /// CheckForDeadControllers queues it for destruction.
        /// </summary>
        private void ProcessTotemControllersBeingRemoved(Components comps)
        {
            using (GenericPools.GetList(out List<WorldTotemController> totemControllersBeingRemoved))
            {
                foreach (WorldTotemController totemController in comps.entities.TotemControllersBeingRemoved)
                {
                    if (!comps.entities.IsEntityControllerRemovalDelayed(totemController.EntityHandle))
                    {
                        totemControllersBeingRemoved.Add(totemController);
                    }
                }

                foreach (WorldTotemController totemController in totemControllersBeingRemoved)
                {
                    comps.entities.TotemControllersBeingRemoved.Remove(totemController);
                    totemController.SetEntityVisible(false);
                    Log.Info(LogGroups.Gameplay, $"[UnityEntitiesSystem] Finished removing totem, Hiding: {totemController.EntityHandle} {totemController.DebugName}");
                }
            }
        }

        /// <summary>
        /// Same two-pass pattern for pickups waiting after a real removal event.
        /// </summary>
        private void ProcessPickupControllersBeingRemoved(Components comps)
        {
            using (GenericPools.GetList<WorldPickupController>(out List<WorldPickupController> pickupsOnGround))
            {
                foreach (WorldPickupController pickupController in comps.entities.PickupControllersBeingRemoved)
                {
                    if (!comps.entities.IsEntityControllerRemovalDelayed(pickupController.EntityHandle))
                    {
                        pickupsOnGround.Add(pickupController);
                    }
                }

                foreach (WorldPickupController pickupController in pickupsOnGround)
                {
                    comps.entities.PickupControllersBeingRemoved.Remove(pickupController);
                    pickupController.SetEntityVisible(false);
                    Log.Info(LogGroups.Gameplay, $"[UnityEntitiesSystem] Finished removing pickup, Hiding: {pickupController.EntityHandle} {pickupController.DebugName}");
                }
            }
        }

        /// <summary>
        /// Destroys each queued controller that has no removal delay. It also drops the unit map
        /// entry, which does nothing for other kinds or for units CheckForDeadControllers already
        /// removed. It then destroys any instantiated unit content and unloads every resource for
        /// the handle, so a later add for the same handle passes the HasAnyResource check again.
        /// </summary>
        private void ProcessControllersQueuedForDestruction(Components comps)
        {
            using (GenericPools.GetList(out List<IEntityController> unitControllersDestroyed))
            {
                foreach (IEntityController entityController in comps.entities.EntityControllersReadyForDestruction)
                {
                    if (!comps.entities.IsEntityControllerRemovalDelayed(entityController.EntityHandle))
                    {
                        unitControllersDestroyed.Add(entityController);
                    }
                }

                foreach (IEntityController unitController in unitControllersDestroyed)
                {
                    comps.entities.EntityControllersReadyForDestruction.Remove(unitController);
                    comps.entities.WorldUnitControllers.Remove(unitController.EntityHandle);
                    // DestroyEntityController runs before the content is destroyed; it tolerates a
                    // controller whose GameObject is already gone.
                    DestroyEntityController(unitController);
                    //We should also destroy the loaded 3D content object at this point. 
                    if (comps.entities.WorldUnitControllerContents.TryGetValue(unitController.EntityHandle, out WorldUnitControllerContent unitControllerContent))
                    {
                        comps.entities.WorldUnitControllerContents.Remove(unitController.EntityHandle);
                        UnityObjectExtensions.Destroy(unitControllerContent.gameObject);
                    }

                    comps.clientAssetDb.UnloadAllResources(unitController.EntityHandle);
                }
            }
        }
        
        // Any entities that are no longer in the entityDB at this point of the tick, we are going to pin to our delay list to be removed on the next LateTick
        private static void CheckForDeadControllers<T>(Components comps, Dictionary<EntityHandle, T> entityHandleToControllerMap) where T : MonoBehaviour, IEntityController
        {
	        // Collects first and removes from the map in a second pass, since the map cannot
	        // change during its own enumeration. The Contains check stops a controller from being
	        // queued for destruction twice.
	        using (GenericPools.GetList(out List<IEntityController> destroyedEntityControllers))
	        {
		        foreach (T controller in entityHandleToControllerMap.Values)
		        {
			        if (!comps.entityDbRo.GetHasEntity(controller.EntityHandle) && !comps.entities.EntityControllersReadyForDestruction.Contains(controller))
			        {
				        Log.Info(LogGroups.Gameplay, $"[UnityEntitiesSystem] Queued for Destruction: {controller.EntityHandle} {controller.DebugName}");
				        comps.entities.EntityControllersReadyForDestruction.Add(controller);
				        destroyedEntityControllers.Add(controller);
			        }
		        }

		        foreach (IEntityController destroyedEntityController in destroyedEntityControllers)
		        {
			        // The event is sent before the map entry is removed. Lookups that fall back to
			        // the destruction queue still find the controller after this point.
			        comps.events.AddEvent(EventControllerQueuedForDestruction.Create(destroyedEntityController.EntityHandle));
			        entityHandleToControllerMap.Remove(destroyedEntityController.EntityHandle);
		        }
	        }
        }

        /// <summary>
        /// Tears down every controller immediately, ignoring removal delays. Unit content is
        /// destroyed first. The destruction queue is emptied before the kind maps, whose entries it
        /// no longer shares.
        /// </summary>
        private static void RemoveAllEntityControllers(State entities, ClientAssetDB clientAssetDB)
        {
            Log.Info(LogGroups.Engine, $"[UnityEntitiesSystem.RemoveAllEntitiesFromScene] Removing {entities.WorldUnitControllerContents.Count} {nameof(WorldUnitControllerContent)} instances");
            foreach (var entity in entities.WorldUnitControllerContents.Values)
            {
                Log.Info(LogGroups.Engine, $"[UnityEntitiesSystem.RemoveAllEntitiesFromScene] UnityEngine.Object.Destroy {nameof(WorldUnitControllerContent)}: " + entity.name);
                UnityObjectExtensions.Destroy(entity.gameObject);
            }
            // The content map is emptied so that a later asset-loaded event for a reused handle
            // builds fresh content.
            entities.WorldUnitControllerContents.Clear();
            
            Log.Info(LogGroups.Engine, $"[UnityEntitiesSystem.RemoveAllEntitiesFromScene] Removing {entities.EntityControllersReadyForDestruction.Count} {nameof(WorldUnitController)} instances");
            foreach (var entity in entities.EntityControllersReadyForDestruction)
            {
                DestroyEntityController(entity);
            }
            entities.EntityControllersReadyForDestruction.Clear();

            Log.Info(LogGroups.Engine, $"[UnityEntitiesSystem.RemoveAllEntitiesFromScene] Removing {entities.WorldUnitControllers.Count} {nameof(WorldUnitController)} instances");
            foreach (var entity in entities.WorldUnitControllers.Values)
            {
                DestroyEntityController(entity);
            }
            entities.WorldUnitControllers.Clear();
            
            Log.Info(LogGroups.Engine, $"[UnityEntitiesSystem.RemoveAllEntitiesFromScene] Removing {entities.WorldTotemControllers.Count} {nameof(WorldTotemController)} instances");
            foreach (var entity in entities.WorldTotemControllers.Values)
            {
                DestroyEntityController(entity);
            }
            entities.WorldTotemControllers.Clear();
            
            Log.Info(LogGroups.Engine, $"[UnityEntitiesSystem.RemoveAllEntitiesFromScene] Removing {entities.WorldInteractableControllers.Count} {nameof(WorldInteractableController)} instances");
            foreach (var entity in entities.WorldInteractableControllers.Values)
            {
                DestroyEntityController(entity);
            }
            entities.WorldInteractableControllers.Clear();
            
            Log.Info(LogGroups.Engine, $"[UnityEntitiesSystem.RemoveAllEntitiesFromScene] Removing {entities.WorldPickupControllers.Count} {nameof(WorldPickupController)} instances");
            foreach (var entity in entities.WorldPickupControllers.Values)
            {
                DestroyEntityController(entity);
            }
            entities.WorldPickupControllers.Clear();
            
            Log.Info(LogGroups.Engine, $"[UnityEntitiesSystem.RemoveAllEntitiesFromScene] Removing {entities.WorldLootControllers.Count} {nameof(WorldLootController)} instances");
            foreach (var entity in entities.WorldLootControllers.Values)
            {
                DestroyEntityController(entity);
            }
            entities.WorldLootControllers.Clear();
            
            Log.Info(LogGroups.Engine, $"[UnityEntitiesSystem.RemoveAllEntitiesFromScene] Removing {entities.WorldDecorationControllers.Count} {nameof(WorldDecorationController)} instances");
            foreach (var entity in entities.WorldDecorationControllers.Values)
            {
                DestroyEntityController(entity);
            }
            entities.WorldDecorationControllers.Clear();

            Log.Info(LogGroups.Engine, $"[UnityEntitiesSystem.RemoveAllEntitiesFromScene] Removing {entities.WorldCombatZoneControllers.Count} {nameof(WorldCombatZoneController)} instances");
            foreach (var entity in entities.WorldCombatZoneControllers.Values)
            {
                DestroyEntityController(entity);
            }
            entities.WorldCombatZoneControllers.Clear();
        }

        /// <summary>
        /// Unregisters data viewers, deinitializes, then destroys the GameObject, in that order. A
        /// null or already destroyed controller is only logged, so callers can pass stale entries.
        /// </summary>
        private static void DestroyEntityController(IEntityController controller)
        {
            if (controller.IsNullOrDestroyed() == false)
            {
                Log.Info(LogGroups.Engine, $"[UnityEntitiesSystem.{nameof(DestroyEntityController)}] {controller.EntityHandle} {controller.DebugName}");
                controller.UnregisterDataViewers();
                controller.DeinitializeController();
                UnityObjectExtensions.Destroy(controller.GetGameObject);
            }
            else
            {
                Log.Warning(LogGroups.Engine, $"[UnityEntitiesSystem.{nameof(DestroyEntityController)}] Cannot destroy controller: {(controller == null ? "NULL param" : "Underlying Unity object is NULL")} {controller?.EntityHandle}");
            }
        }

		/// <summary>
		/// Chooses the point a resumed AI unit faces. The first choice is its direct attack
		/// target's board position, when the intent is a direct attack and that target is valid and
		/// on the board. The fallback is the intent's target position. If there is neither, or the
		/// chosen point equals the unit's own position, it uses what AIMoveHelper returns for the
		/// closest Friendly unit.
		/// </summary>
		private static void InitResumedRunAIUnitRotation(EntityHandle aiUnitHandle, WorldUnitController aiUnitController, Components comps)
		{
			FixVec2? intentTargetPos = new FixVec2?();
			UnitCombatDB.IReadonly combatDb = comps.unitCombatDbRo;
			AIActionIntentDB.IReadonly intentDb = comps.intentDbRo;
			if (intentDb.GetHasEntity(aiUnitHandle))
			{
				FixVec2 targetPos;
				if (intentDb.IntentIsDirectAttack(aiUnitHandle))
				{
					EntityHandle combatTarget = combatDb.GetDirectTargetEntityHandle(aiUnitHandle);
					if (combatTarget.IsValid && comps.worldBoardDbRo.GetHasEntity(combatTarget))
						intentTargetPos = comps.worldBoardDbRo.GetEntityPosition(combatTarget);
                }
				if (!intentTargetPos.HasValue && comps.intentDbRo.TryGetIntentTargetPos(aiUnitHandle, out targetPos))
					intentTargetPos = targetPos;
			}
			FixVec2 aiUnitPos = comps.worldBoardDbRo.GetEntityPosition(aiUnitHandle);
			// A target on the unit's own spot gives no direction to face, so it is replaced in the
			// same way as a missing target.
			if (!intentTargetPos.HasValue || intentTargetPos.Value == aiUnitPos)
				intentTargetPos = AIMoveHelper.GetClosestUnitPosition(aiUnitHandle, Team.Friendly, aiUnitPos, (Fix)524287, comps.worldStateRo);
			aiUnitController.SetEntityRotationToFace(intentTargetPos.Value);
		}
    }
}
