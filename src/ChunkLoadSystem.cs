/*
 * Loads the scene for each unlocked chunk of the active stage and records the ChunkView it finds,
 * and it holds stage changes until that loading can resume. Each Update runs queued deferred
 * callbacks and handles subscribed events. It then stops while a chunk scene is pending or while a
 * stage-change wait is scheduled. Otherwise it removes dead chunks and starts loading at most one
 * missing chunk per frame. State.StartSceneLoading registers a Unity sceneLoaded handler, which
 * places the chunk and clears the pending load. When nothing is left to load, Update sets
 * areAllActiveChunksLoaded, toggles chunk visuals and periodically asks the world client to clear
 * the local player's stage-change movement lock.
 */
using System.Collections.Generic;
using FixedPointy;
using LansaLix.Ares;
using LansaLix.Ares.SharedSOs.WorldGen;
using LansaLix.Ares.WorldEditor;
using LansaLix.EcsEventSystem;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Rendering;
using UnityEngine.SceneManagement;
using Event = LansaLix.EcsEventSystem.Event;

namespace LansaLix
{
    public sealed class ChunkLoadSystem : EcsSystem<ChunkLoadSystem.Components> 
    {
        public override void Initialize(Components comps)
        {
            // These three event types are the only ones UpdateEventHandler sorts on, and it
            // collects them under this system's id.
            comps.events.Subscribe<EventOnStageChanged>(SystemId.ChunkLoadSystem);
            comps.events.Subscribe<EventControllerQueuedForDestruction>(SystemId.ChunkLoadSystem);
            comps.events.Subscribe<EventOnChunkPruned>(SystemId.ChunkLoadSystem);
        }

        public override void Deinitialize(Components comps)
        {
            // Drops every subscription made under this system's id in Initialize.
            comps.events.UnsubscribeAll(SystemId.ChunkLoadSystem);
        }

        public override void Update(Components comps, GameState gameState)            
        {
            // Deferred callbacks run first, so work queued by the loading-screen task in an
            // earlier frame runs here with live Components before events are read.
            comps.state.DeferredCallbacks.InvokeAll(comps);

            UpdateEventHandler(comps);

            // A chunk scene is still pending, and isSceneLoading clears only in OnSceneLoaded.
            // Because of this, at most one chunk scene is loading at any time.
            if (comps.state.isSceneLoading)
            {
                return;
            }

            if (comps.scheduling.IsWaitForStageChangeScheduled())
            {
                // Another system asked for the stage-change wait but this one did not, so this
                // system stays idle until the wait clears.
                if (!comps.scheduling.IsWaitForStageChangeRequestedBySystem(SystemId.ChunkLoadSystem))
                {
                    return;
                }

                // EventOnStageChanged sets this flag, and clearing it here means the
                // loading-screen task is queued once per stage change rather than every frame.
                if (comps.state.isWaitingToBeginStageChange)
                {
                    Log.Info(LogGroups.Gameflow, "[ChunkLoadSystem] Done Waiting to Begin StageChange, triggering Loading Screen");
                    comps.state.isWaitingToBeginStageChange = false;

                    // The loading-screen completion runs outside Update, so it only queues a
                    // callback; that callback runs at the top of a later Update with fresh
                    // Components.
                    var deferredCallbacks = comps.state.DeferredCallbacks;
                    
                    comps.screens.LoadingQueue.AddTask(new LoadInstantly(
                        LoadingScreen.DisplayStyle.FullScreen,
                        LoadingScreen.Tags.GameStateTransition,
                        () =>
                        {   
                            Log.Info(LogGroups.Gameflow, "[ChunkLoadSystem] Done Waiting for Loading Screen, release all scheduled wait locks");

                            deferredCallbacks.AddCallback(b =>
                            {
                                b.events.AddEvent(EventUnhoverUI.Create());
                                b.events.AddEvent(EventRequestCleanupOwnSceneWorldScreens.Create());
                                b.events.AddEvent(EventRequestInputEnabled.Create(true));
                                
                                // Releases this system's stage-change wait and the
                                // controller-removal delays set in UpdateEventHandler, so the
                                // queued controller removals can go ahead.
                                b.scheduling.RequestStageChangeWaitForSystem(SystemId.ChunkLoadSystem, false);
                                b.ctrlRequestRemoval.ClearAllDelayEntityControllerRemovalForSystem(SystemId.ChunkLoadSystem);

                                // Reset so the AllChunksLoaded wait keeps the loading screen up
                                // until the load loop below finds nothing missing and sets the
                                // flag to true.
                                b.state.areAllActiveChunksLoaded = false;
                                b.screens.LoadingWaits.AddWait(new WaitForPredicate(
                                    "AllChunksLoaded",
                                    waitComps => waitComps.appState.GetChunksRo().areAllActiveChunksLoaded)
                                    );
                                
                                b.events.AddEvent(EventOnStageChangedDoneWaiting.Create());
                            });
                        }
                        )
                    );
                }

                return;
            }

            // Prunes dead entries before choosing what to load, so loadedChunks only holds chunks
            // whose entity still exists in worldGenerationDB.
            RemoveDeadChunks(comps);

            // Chunk scenes are loaded only after the "World" scene is loaded.
            if (!comps.scenes.IsSceneLoaded("World"))
            {
                return;
            }
            
            var activeChunks = comps.worldGenerationDB.GetActiveStageChunks();
            // Starts loading the first unlocked chunk that is not yet recorded, then returns. For
            // example, three such chunks take at least three separate load cycles, each waiting
            // for the previous scene's sceneLoaded callback.
            foreach (var entityHandle in activeChunks)
            {
                if (!comps.worldGenerationDB.GetChunkIsUnlocked(entityHandle))
                {
                    continue;
                }

                // Entries can hold null for a matching scene that had no ChunkView, so those
                // chunks are not reloaded either.
                if(comps.state.loadedChunks.ContainsKey(entityHandle))
                {
                    continue;
                }

                //We need to create a view for this chunk
                if(!comps.scriptableObjectDB.TryGetGuid(entityHandle, out string assetGUID)
                    || !comps.assetLibrary.TryGetData(assetGUID, out Chunk chunkScriptableObject))
                {
                    // A chunk with no GUID or Chunk asset is skipped on every frame, so it never
                    // holds back areAllActiveChunksLoaded.
                    continue;
                }

                FixVec2 chunkPosition = comps.worldBoardDB.GetEntityPosition(entityHandle);

                // The event asks for the scene load, and StartSceneLoading subscribes to
                // sceneLoaded to catch its completion and record the pending chunk.
                comps.events.AddEvent(EventLoadScene.Create(chunkScriptableObject.scenePath));
                comps.state.StartSceneLoading(chunkScriptableObject.scenePath, entityHandle, chunkPosition);
                
                comps.state.areAllActiveChunksLoaded = false;
                // Besides the loading-screen wait, this also prolongs the game FSM state
                // transition until every chunk is loaded.
                comps.gameFsm.prolongingGameStateTransition.AddWait(new WaitForPredicate("AllChunksLoaded",waitComps => waitComps.appState.GetChunksRo().areAllActiveChunksLoaded));
                
                return;
            }

            // This line is reached only on a frame where every unlocked active chunk with an asset
            // already has an entry in loadedChunks.
            comps.state.areAllActiveChunksLoaded = true;
            foreach (var entityHandle in activeChunks)
            {
                if (comps.state.loadedChunks.TryGetValue(entityHandle, out var chunkView))
                {
                    // A null entry means the chunk's scene had no ChunkView, so there is no visual
                    // to toggle.
                    if (chunkView == null) continue;

                    bool unlocked = comps.worldGenerationDB.GetChunkIsUnlocked(entityHandle);
                    // OnSceneLoaded leaves visuals off. This turns them on for unlocked chunks and
                    // hides chunks that are loaded but locked again.
                    chunkView.visualLayer.SetActive(unlocked);
                }
            }

            // Check if there's been at least a second since we sent that command off, and if so, then clear the movement lock.
            if(comps.state.secondsUntilMovementUnlockCommand >= 0.0f)
            {
                // The countdown only runs while the value is non-negative, so it stops just below
                // zero until the next command resets it to 1.
                comps.state.secondsUntilMovementUnlockCommand -= ReplaySystem.UnityTime.Time.deltaTime;
            }

            // The lock is read from the non-predicted world state's UnitCombatDB for the local
            // player's entity.
            bool isLocalPlayerLocked = comps.networkRo.LocalEntityHandleInWorld.IsValid && comps.unitCombatDbRo.GetIsMovementLockedForReason(comps.networkRo.LocalEntityHandleInWorld, UnitMovementLock.StageChanging);
            
            if (comps.networkRo.LocalEntityHandleInWorld.IsValid && isLocalPlayerLocked && !comps.state.isSceneLoading)
            {
                // We only want to move the player when they enter a new chunk, so don't bother doing the command every frame.
                if(comps.state.secondsUntilMovementUnlockCommand <= Mathf.Epsilon)
                {
                    comps.worldClient.BufferWorldCommand(new WorldCommandClearUnitMovementLock(comps.networkRo.LocalEntityHandleInWorld, UnitMovementLock.StageChanging));
                    comps.state.secondsUntilMovementUnlockCommand = 1f;
                }
            }
        }

        /// <summary>
        /// Handles the events subscribed in Initialize. A stage change starts this system's wait,
        /// destroyed viewer controllers are delayed during that wait, and pruned chunks have their
        /// scene unloaded.
        /// </summary>
        private void UpdateEventHandler(Components comps)
        {
            var events = comps.events.GetEventDB();
            // The list comes from a pool and goes back to it when pi is disposed at the end of the
            // method.
            using var pi = ListPool<Event>.Get(out List<Event> unhandledEvents);

            unhandledEvents = events.CollectUnhandledEventsForSystem(SystemId.ChunkLoadSystem, comps.events, unhandledEvents);
            foreach (Event evt in unhandledEvents)
            {
                // Each event is marked handled by this system before it is acted on, so later
                // collections skip it.
                evt.SetHandledBy(SystemId.ChunkLoadSystem);

                switch (evt)
                {
                    case EventOnStageChanged _:
                        // Registers this system's wait. Update then queues the loading screen once
                        // the wait is scheduled and this flag is set.
                        comps.scheduling.RequestStageChangeWaitForSystem(SystemId.ChunkLoadSystem);
                        comps.state.isWaitingToBeginStageChange = true;
                        break;
                    
                    case EventControllerQueuedForDestruction controllerQueuedToRemove:
                    {
                        // Controller removals are delayed only while a stage-change wait is
                        // scheduled; at other times they proceed normally.
                        if (!comps.scheduling.IsWaitForStageChangeScheduled())
                        {
                            break;
                        }
                        // Only controllers with an interactable or portal-decoration viewer are
                        // held back. The deferred callback in Update releases them all once the
                        // loading screen is up.
                        if (comps.viewersDb.TryGetViewer(controllerQueuedToRemove.EntityHandle, out IDataViewerInteractable _))
                        {
                            comps.ctrlRequestRemoval.SetDelayEntityControllerRemovalForSystem(SystemId.ChunkLoadSystem, controllerQueuedToRemove.EntityHandle);
                        }
                        else if (comps.viewersDb.TryGetViewer(controllerQueuedToRemove.EntityHandle, out IDataViewerPortalDecoration _))
                        {
                            comps.ctrlRequestRemoval.SetDelayEntityControllerRemovalForSystem(SystemId.ChunkLoadSystem, controllerQueuedToRemove.EntityHandle);
                        }

                        break;
                    }

                    case EventOnChunkPruned pruned:
                        // Only the scene is unloaded here. The loadedChunks entry is removed
                        // separately by RemoveDeadChunks, once the chunk entity no longer exists
                        // in worldGenerationDB.
                        if (comps.assetLibrary.TryGetData(pruned.WorldStateChange.ChunkDataId, out Chunk chunk))
                        {
                            comps.events.AddEvent(EventUnloadScene.Create(chunk.scenePath));
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Collects dead handles first and removes them afterwards, because a Dictionary cannot be
        /// modified while it is being enumerated.
        /// </summary>
        private void RemoveDeadChunks(Components comps)
        {
            comps.state.toRemove.Clear();

            foreach (var pair in comps.state.loadedChunks)
            {
                EntityHandle entityHandle = pair.Key;
                if (!comps.worldGenerationDB.GetHasEntity(entityHandle))
                {
                    comps.state.toRemove.Add(entityHandle);
                }
            }

            foreach (var entityHandle in comps.state.toRemove)
            {
                comps.state.loadedChunks.Remove(entityHandle);
            }

            // Cleared again so the shared scratch list holds no handles between frames.
            comps.state.toRemove.Clear();
        }

        /// <summary>
        /// References that Init wires from the client application state. State is shared with
        /// Chunks, so other code reading Chunks sees the same loadedChunks and flags.
        /// </summary>
        public sealed class Components : EcsComponents
        {
            public WorldGenerationDB.IReadonly worldGenerationDB;
            public WorldBoardDB.IReadonly worldBoardDB;
            public ScriptableObjectDB.IReadonly scriptableObjectDB;
            public SharedDataLoader.AssetLibrary assetLibrary;
            public UnitCombatDB.IReadonly unitCombatDbRo;

            public NetworkSystem.State.IReadonly networkRo;
            public SceneSystem.State.IReadonly scenes;
            public RunSimSystem.State.IReadonly runSimSysRo;
            public EventSystemState events;
            public ChunkLoadSystem.State state;
            public ResourceRegistrySystem.State.IReadonly resources;
            public EventOrchestrationSystem.State.IScheduleRequest scheduling;
            public WorldClient worldClient;
            public CreateUnityEntitiesSystem.State.IControllerRemovalRequest ctrlRequestRemoval;

            public GameFsmSystem.State gameFsm;
            public ScreenSystem.State screens;
            public AppViewersDB viewersDb;
            
            public override void Init(ClientApplicationState clientApplicationState, GameState gameState)
            {
                assetLibrary = clientApplicationState.AssetLibrary;
                events = clientApplicationState.EventSystemState;
                // Chunk, board and ScriptableObject lookups read the predicted world state, while
                // unitCombatDbRo below reads the non-predicted world state.
                worldGenerationDB = clientApplicationState.WorldClient.GetPredictedWorldStateRo().GetWorldGenerationDBRo();
                worldBoardDB = clientApplicationState.WorldClient.GetPredictedWorldStateRo().GetWorldBoardDBRo();
                scriptableObjectDB = clientApplicationState.WorldClient.GetPredictedWorldStateRo().GetScriptableObjectDBRo();

                state = clientApplicationState.Chunks;

                resources = clientApplicationState.GetResourceRegistryRo();
                scenes = clientApplicationState.GetScenesRo();
                gameFsm = clientApplicationState.GameFsm;
                screens = clientApplicationState.Screens;
                runSimSysRo = clientApplicationState.GetRunSimRo();
                scheduling = clientApplicationState.GetEventOrchestrationScheduleRequest();
                
                viewersDb = clientApplicationState.AppViewersDB;
                ctrlRequestRemoval = clientApplicationState.GetUnityEntitiesRemovalRequest();

                unitCombatDbRo = clientApplicationState.WorldClient.GetWorldStateRo().GetUnitCombatDBRo();
                networkRo = clientApplicationState.Network;
                worldClient = clientApplicationState.WorldClient;
            }
        }
        
        /// <summary>
        /// Holds the scene path, entity and position of the chunk load in progress; the values are
        /// fixed at construction.
        /// </summary>
        public class ChunkLoadingData
        {
            public string ScenePath => scenePath;
            public EntityHandle EntityHandle => entityHandle;
            public FixVec2 ChunkPosition => chunkPosition;
 
            private string scenePath = string.Empty;
            private EntityHandle entityHandle = EntityHandle.InvalidEntity;
            private FixVec2 chunkPosition = FixVec2.Zero;

            public ChunkLoadingData(string setScenePath, EntityHandle setEntityHandle, FixVec2 setChunkPosition)
            {
                scenePath = setScenePath;
                entityHandle = setEntityHandle;
                chunkPosition = setChunkPosition;
            }
        }

        /// <summary>
        /// Shared chunk-loading state. When chunkLoadingData is not null, a load is pending;
        /// loadedChunks maps each chunk entity to its ChunkView, or to null if its scene had none.
        /// </summary>
        public class State : State.IReadonly
        {
            public interface IReadonly
            {
                Dictionary<EntityHandle, ChunkView> loadedChunks { get; }
                
                bool areAllActiveChunksLoaded { get; }
            }

            /// <summary>
            /// The delegate is stored so that the same instance can be removed from
            /// SceneManager.sceneLoaded once the load finishes.
            /// </summary>
            public UnityAction<Scene, LoadSceneMode> loadingFunction { get; set; }
            public bool isSceneLoading => chunkLoadingData != null;
            public bool isWaitingToBeginStageChange { get; set; }
            public bool areAllActiveChunksLoaded { get; set; } = false;
            /// <summary>
            /// Work queued here runs at the start of the next Update, which lets callbacks from
            /// outside the system reach its Components.
            /// </summary>
            public DeferredCallbacks<Components> DeferredCallbacks { get; } = new DeferredCallbacks<Components>(); 
            
            public Dictionary<EntityHandle, ChunkView> loadedChunks { get; set; } = new Dictionary<EntityHandle, ChunkView>();
            /// <summary>
            /// Scratch list for RemoveDeadChunks, kept to avoid allocating a new list every frame.
            /// </summary>
            public List<EntityHandle> toRemove = new List<EntityHandle>();

            private ChunkLoadingData chunkLoadingData;
            
            /// <summary>
            /// Seconds left before the movement-unlock command may be sent again. Zero or less
            /// allows an immediate send.
            /// </summary>
            public float secondsUntilMovementUnlockCommand = 0.0f;

            /// <summary>
            /// Update calls this only when no load is pending, so the handler from an earlier load
            /// has already been unsubscribed.
            /// </summary>
            public void StartSceneLoading(string scenePath, EntityHandle chunkEntityHandle, FixVec2 chunkPosition)
            {
                chunkLoadingData = new ChunkLoadingData(scenePath, chunkEntityHandle, chunkPosition);

                loadingFunction = (scene, mode) => OnSceneLoaded(scene);
                SceneManager.sceneLoaded += loadingFunction;
            }
            
            private void OnSceneLoaded(Scene scene)
            {
                // Scene paths are compared case-insensitively. Any other scene load is ignored,
                // and the handler stays subscribed until the chunk scene arrives.
                if (chunkLoadingData == null || scene.path.ToLower() != chunkLoadingData.ScenePath.ToLower())
                {
                    return;
                }

                if (!TryGetChunkView(scene, out ChunkView chunkView))
                {
                    Log.Warning(LogGroups.Gameplay, $"ChunkLoadSystem intercepted the loading of non-Chunk scene {scene.name}, which shouldn't be happening. Ignoring this scene.");
                    // A null entry is recorded so Update treats the chunk as handled and does not
                    // keep reloading this scene.
                    loadedChunks[chunkLoadingData.EntityHandle] = null;
                    chunkLoadingData = null;
                    SceneManager.sceneLoaded -= loadingFunction;
                    return;
                }

                EntityHandle entityHandle = chunkLoadingData.EntityHandle;
                FixVec2 chunkPosition = chunkLoadingData.ChunkPosition;
                
                Log.Info(LogGroups.Gameplay, $"Finished loading chunk {entityHandle} {scene.path}");
                
                // The fixed-point board X and Y map to world X and Z, with height 0. For example,
                // board (16, 32) becomes world (16, 0, 32).
                chunkView.transform.position = new Vector3((float)chunkPosition.X, 0, (float)chunkPosition.Y);
                chunkView.name = $"Chunk_{entityHandle}_{(float)chunkPosition.X}_{(float)chunkPosition.Y}";
                // The visual starts hidden; the next completed Update pass turns it on if the
                // chunk is unlocked.
                chunkView.visualLayer.SetActive(false);
                
                loadedChunks[entityHandle] = chunkView;
                chunkLoadingData = null;
                // If a matching scene has no ChunkView, the early return above ends the load and
                // unsubscribes the handler itself.
                SceneManager.sceneLoaded -= loadingFunction;
            }

            /// <summary>
            /// Searches only root objects, and returns the first ChunkView found on one of them.
            /// </summary>
            private bool TryGetChunkView(Scene scene, out ChunkView chunkView)
            {
                foreach (GameObject gameObject in scene.GetRootGameObjects())
                {
                    if (gameObject.TryGetComponent(out ChunkView component))
                    {
                        chunkView = component;
                        return true;
                    }
                }
                
                chunkView = null;
                return false;
            }
        }
    }
}
