/*
 * Loads and unloads Unity scenes additively in response to load and unload events, and keeps a
 * list of SceneState entries for the scenes it requested or found open. Update passes the system's
 * unhandled events to LoadScene or UnloadScene. LoadScene adds a pending entry with no Scene.
 * State.OnSceneLoaded, hooked to SceneManager.sceneLoaded, fills in that entry and posts a
 * scene-loaded event through a replay callback. Loading a base scene first unloads the
 * non-persistent scenes. Scene definitions are read from the asset library into a static
 * name-keyed dictionary in State.Initialize, which must run before any lookup.
 */
using System;
using System.Collections.Generic;
using LansaLix.Ares.SharedSOs;
using LansaLix.EcsEventSystem;
using LansaLix.ReplaySystem;
using LansaLix.SharedDataLoader;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using Object = UnityEngine.Object;

namespace LansaLix
{
    public sealed class SceneSystem : EcsSystem<SceneSystem.Components>
    {
        /// <summary>
        /// Subscribes to both scene events before State.Initialize so that Update can collect them;
        /// Initialize also adopts scenes that are already open.
        /// </summary>
        public override void Initialize(Components comps)
        {
            comps.events.Subscribe<EcsEventSystem.EventLoadScene>(SystemId.SceneSystem);
            comps.events.Subscribe<EcsEventSystem.EventUnloadScene>(SystemId.SceneSystem);
            comps.scenes.Initialize(comps.events.GetEventDB(), comps.assetLibrary);
        }

        /// <summary>
        /// Deinitialize undoes Initialize: it unhooks the sceneLoaded handler and the replay
        /// callback, then drops both event subscriptions.
        /// </summary>
        public override void Deinitialize(Components comps)
        {
            comps.scenes.Deinitialize();
            comps.events.Unsubscribe<EcsEventSystem.EventLoadScene>(SystemId.SceneSystem);
            comps.events.Unsubscribe<EcsEventSystem.EventUnloadScene>(SystemId.SceneSystem);
        }

        public override void Update(Components comps, GameState gameState)
        {
            // The pooled list is returned when Update exits; CollectUnhandledEventsForSystem fills
            // it with this system's unhandled events.
            using var _ = GenericPools.GetList<EcsEventSystem.Event>(out var events);
            EventDB eventDatabase = comps.events.GetEventDB();
            foreach (EcsEventSystem.Event evt in eventDatabase.CollectUnhandledEventsForSystem(SystemId.SceneSystem, comps.events, events))
            {
                if (evt is EventLoadScene loadScene)
                {
                    LoadScene(comps, loadScene.GetSceneName());
                    // Each event is marked handled even when LoadScene or UnloadScene rejects it
                    // after logging, so a failed request is not retried on the next update.
                    evt.SetHandledBy(SystemId.SceneSystem);
                    continue;
                }

                if (evt is EventUnloadScene unloadScene)
                {
                    UnloadScene(comps, unloadScene.GetSceneName());
                    evt.SetHandledBy(SystemId.SceneSystem);
                    continue;
                }
            }
        }

        void LoadScene(Components comps, string sceneName)
        {
            Log.Info(LogGroups.Gameplay, $"Loading scene {sceneName}");

            if (!comps.scenes.TryFindSceneDef(sceneName, out var def, expectToFind: false))
            {
                Log.Error(LogGroups.Engine, $"Failed to load scene {sceneName} because no definition was found for it (SceneSystem.State._sceneDefs)");
                return;
            }

            // Chunk scenes skip this check because several instances of the same chunk scene may
            // be tracked at once; AddScene uses the same rule.
            if (comps.scenes.HasScene(sceneName) && !def.IsChunkScene())
            {
                Log.Error(LogGroups.Engine, $"Failed to load scene {sceneName} because it's already loaded");
                return;
            }

            CoreUtil.LogMemory();

            if (def.IsBaseScene())
            {
                // Passing IsChunkScene as keepBaseScreen means a base chunk scene keeps any base
                // non-chunk scene that is loaded, while a plain base scene replaces everything
                // that is not persistent.
                UnloadNonPersistentScenes(comps, def.IsChunkScene());
                UnityEngine.Resources.UnloadUnusedAssets();
            }

            // During full replay recording or playback the synchronous load is used instead of
            // LoadSceneAsync.
            if (ReplayHelper.Replay.IsRecordingFull() || ReplayHelper.Replay.IsPlayingFull())
            {
                SceneManager.LoadScene(sceneName, LoadSceneMode.Additive);
            }
            else
            {
                SceneManager.LoadSceneAsync(sceneName, LoadSceneMode.Additive);
            }

            // we allow the loading screen to outlive loading a new scene.
            if (def.IsBaseScene())
            {
                comps.gameFsm.prolongingGameStateTransition.AddWait(
                    new WaitSceneLoaded(def.GetSceneName(), null, LoadingScreen.DisplayStyle.FullScreen));
            }

            // The entry is added with no Scene, which marks it as pending. OnSceneLoaded looks
            // only for pending entries by name, and it unloads any finished load that has no
            // pending entry, so this entry must be present when sceneLoaded fires.
            comps.scenes.AddScene(new SceneState(def, null));
        }

        /// <summary>
        /// Removes every tracked entry bound to this Scene, then unloads it. Nothing happens if no
        /// entry carries its name.
        /// </summary>
        void UnloadScene(Components comps, Scene scene)
        {
            string sceneName = scene.name;
            Log.Info(LogGroups.Gameplay, $"Unloading scene {sceneName}");
            
            if (comps.scenes.HasScene(sceneName))
            {
                comps.scenes.RemoveScene(scene);
                UnloadScene(scene);
            }
        }
        
        void UnloadScene(Components comps, string sceneName)
        {
            Log.Info(LogGroups.Gameplay, $"Unloading scene {sceneName}");
            
            // Only the first entry whose name or path matches is unloaded; other chunk instances
            // with the same name stay tracked.
            if (comps.scenes.TryFindScene(sceneName, out var sceneState, expectToFind:false))
            {
                var sceneOrNull = sceneState.GetScene();
                // A scene still loading has no Scene value, so its pending entry is dropped and
                // OnSceneLoaded unloads the scene once its load completes.
                if (sceneOrNull.HasValue)
                {
                    comps.scenes.RemoveScene(sceneOrNull.Value);
                    UnloadScene(sceneOrNull.Value);
                }
                else
                {
                    // RemoveScene only removes entries that hold a Scene, so the pending entry is
                    // given default(Scene) to make it match. This also removes any other entry
                    // marked the same way.
                    sceneState.SetScene(default(Scene));
                    comps.scenes.RemoveScene(default(Scene));
                }

            }
        }

        void UnloadNonPersistentScenes(Components comps, bool keepBaseScreen)
        {
            // The loop runs backwards so that removing the entry at i does not shift the entries
            // still to be visited.
            for (int i = comps.scenes.GetNumScenes() - 1; i >= 0; i--)
            {
                SceneState sceneState = comps.scenes.GetScene(i);
                // Base scenes that are not chunk scenes survive only when keepBaseScreen is true;
                // persistent scenes are never unloaded here.
                if (keepBaseScreen && sceneState.GetSceneDef().IsBaseScene() && !sceneState.GetSceneDef().IsChunkScene())
                {
                    continue;
                }

                if (!sceneState.GetSceneDef().IsPersistent())
                {
                    // A pending scene has no Scene yet; its entry is dropped so OnSceneLoaded
                    // unloads it once its load completes.
                    var sceneOrNull = sceneState.GetScene();
                    if (sceneOrNull.HasValue)
                    {
                        UnloadScene(comps, sceneOrNull.Value);
                    }
                    else
                    {
                        sceneState.SetScene(default(Scene));
                        comps.scenes.RemoveScene(default(Scene));
                    }
                }
            }
        }

        static void UnloadScene(Scene scene)
        { 
            SceneManager.UnloadScene(scene);
        }
        
        /// <summary>
        /// Holds the shared state objects this system reads, copied from the application state by
        /// Init.
        /// </summary>
        public sealed class Components : EcsComponents
        {
            public AssetLibrary assetLibrary;
            public SceneSystem.State scenes;
            public EcsEventSystem.EventSystemState events;
            public GameFsmSystem.State gameFsm;
            public ScreenSystem.State screens;
        
            public override void Init(ClientApplicationState appState, GameState gameState)
            {
                scenes = appState.Scenes;
                events = appState.EventSystemState;
                assetLibrary = appState.AssetLibrary;
                gameFsm = appState.GameFsm;
                screens = appState.Screens;
            }
        }

        public class State : State.IReadonly
        {
            /// <summary>
            /// Scene names here come from SceneDefinition.GetSceneName; the tracked list is
            /// separate and can hold several entries for a chunk scene.
            /// </summary>
            public static readonly string StartSceneName = "Start";
            
            /// <summary>
            /// The dictionary is static and keyed by scene name, so a later definition with the
            /// same name overwrites an earlier one.
            /// </summary>
            public static readonly Dictionary<string, SceneDefinition> _sceneDefs = new();
            List<SceneState> _scenes = new();
            ReplayCallback<string> _callbackOnSceneLoaded = new();
            /// <summary>
            /// The delegate is kept so Deinitialize can remove the exact handler that Initialize
            /// added to sceneLoaded.
            /// </summary>
            UnityAction<Scene, LoadSceneMode> _fnOnSceneLoaded;

            public interface IReadonly
            {
                int GetNumScenes();
                SceneState.IReadonly GetSceneRo(int index);
                bool HasScene(string sceneName);
                bool IsSceneLoaded(string sceneName);
                bool IsBaseScene(string sceneName);
                bool TryFindSceneDef(string sceneName, out SceneDefinition sceneDef, bool expectToFind = false);
                bool TryFindSceneRo(string sceneName, out SceneState.IReadonly sceneStateRo, bool expectToFind = false);
            }

            public void Initialize(EventDB eventDB, AssetLibrary assetLibrary)
            {
                var sceneDefinitionList = assetLibrary.GetDataList<SceneDefinitionData>();
                foreach (var sceneDefData in sceneDefinitionList)
                {
                    foreach (var sceneDef in sceneDefData.GetSceneDefinitions())
                    {
                        _sceneDefs[sceneDef.GetSceneName()] = sceneDef;
                    }
                }
                
                // OnSceneLoaded raises the scene-loaded event through this replay callback rather
                // than calling SendSceneLoadedEvent directly.
                _callbackOnSceneLoaded.Register(ThreadUtil.ArtemisContext.ReplayCallbacks, sceneName => { SendSceneLoadedEvent(sceneName, eventDB); }, "SendSceneLoadedEvent");

                _fnOnSceneLoaded += (scene, mode) => { OnSceneLoaded(scene, scene.name, eventDB); };
                SceneManager.sceneLoaded += _fnOnSceneLoaded;

                // Scenes already open when Initialize runs are adopted. Each one gets a pending
                // entry first, so that OnSceneLoaded finds it instead of unloading the scene as
                // unrequested. Scenes still loading stay pending until sceneLoaded fires.
                _scenes.Clear();
                for (int i = 0; i < SceneManager.sceneCount; i++)
                {
                    var scene = SceneManager.GetSceneAt(i);
                    if (TryFindSceneDef(scene.name, out SceneDefinition def))
                    {
                        AddScene(new SceneState(def, null));
                        if (scene.isLoaded) 
                        {
                            OnSceneLoaded(scene, scene.name, eventDB);
                        }
                    }
                    else
                    {
                        Log.Warning(LogGroups.Engine, $"SceneSystem.Initialize: Don't have a definition for scene {scene.name}");
                    }
                }
            }

            public void Deinitialize()
            {
                _callbackOnSceneLoaded.Unregister();
                SceneManager.sceneLoaded -= _fnOnSceneLoaded;
                _fnOnSceneLoaded = null;
            }

            void OnSceneLoaded(Scene scene, string sceneName, EventDB eventDB)
            {
                Log.Info(LogGroups.Gameplay, $"Scene loading complete for {sceneName}");

                // If several entries with the same name are pending, as with chunk scenes, the
                // first one in list order receives this Scene.
                if (TryFindScene(sceneName, out var sceneState, expectToFind: false, onlyPending: true))
                {
                    sceneState.SetScene(scene);
                    sceneState.ClearLoadingOp();
                }
                else
                {
                    // No pending entry means the request was dropped before the load finished, for
                    // example by UnloadNonPersistentScenes dropping entries without a Scene, so
                    // the freshly loaded scene is unloaded here.
                    Log.Info(LogGroups.Gameplay, $"Scene finished loading but is no longer required: {sceneName}");
                    SceneSystem.UnloadScene(scene);
                    return;
                }

                if (sceneState.GetSceneDef().IsBaseScene())
                {
                    // The active scene is looked up by name, so when two scenes share a name the
                    // one SceneManager returns becomes active, which may not be the Scene that
                    // just loaded.
                    SceneManager.SetActiveScene(SceneManager.GetSceneByName(sceneName));
                }
                
                CoreUtil.LogMemory();
                _callbackOnSceneLoaded.Invoke(sceneName);
            }

            void SendSceneLoadedEvent(string sceneName, EventDB eventDB)
            {
                eventDB.AddEvent(EventSceneLoaded.Create(sceneName));
            }

            public bool TryFindSceneDef(string sceneName, out SceneDefinition sceneDef, bool expectToFind = false)
            {
                bool foundInDict = _sceneDefs.TryGetValue(sceneName, out sceneDef);

                // also support scene names that include paths
                if (!foundInDict)
                {
                    // For example, "Levels/Town.unity" is reduced to "Town" and looked up again.
                    sceneName = System.IO.Path.GetFileNameWithoutExtension(sceneName);
                    foundInDict = _sceneDefs.TryGetValue(sceneName, out sceneDef);
                }
                
                Log.Assert(LogGroups.Engine, foundInDict || !expectToFind);
                return foundInDict;
            }

            public bool HasScene(string sceneName)
            {
                return TryFindScene(sceneName, out SceneState _);
            }

            public int GetNumScenes()
            {
                return _scenes.Count;
            }

            public SceneState GetScene(int index)
            {
                return _scenes[index];
            }
            
            public SceneState.IReadonly GetSceneRo(int index)
            {
                return GetScene(index);
            }
            
            public bool TryFindSceneRo(string sceneName, out SceneState.IReadonly sceneStateRo, bool expectToFind = false)
            {
                bool found = TryFindScene(sceneName, out SceneState sceneState, expectToFind);
                sceneStateRo = sceneState;
                return found;
            }

            public bool TryFindScene(string sceneName, out SceneState sceneState, bool expectToFind = false, bool onlyPending = false)
            {
                // An entry matches on its definition's name or its full path. With onlyPending
                // set, entries that already hold a Scene are skipped.
                SceneState foundState = _scenes.Find(a => { return ((!onlyPending || !a.GetScene().HasValue) && (a.GetSceneDef().GetSceneName() == sceneName || a.GetSceneDef().GetScenePath() == sceneName));
                });
                
                sceneState = foundState;
                bool found = foundState != null;
                Log.Assert(LogGroups.Engine, found || !expectToFind);
                return found;
            }

            public void AddScene(SceneState sceneState)
            {
                // A second entry for a non-chunk scene is rejected with an assert and not added;
                // chunk scenes may be added any number of times.
                if (HasScene(sceneState.GetSceneDef().GetSceneName())  && !sceneState.GetSceneDef().IsChunkScene())
                {
                    Log.Assert(LogGroups.Engine, false);
                    return;
                }
                
                _scenes.Add(sceneState);
            }
            
            public void RemoveScene(Scene scene)
            {
                _scenes.RemoveAll(sceneState =>
                {
                    Scene? sceneOrNull = sceneState.GetScene();
                    // Pending entries never match here unless they were first given
                    // default(Scene).
                    return (sceneOrNull.HasValue && sceneOrNull == scene);
                });
            }

            public bool IsSceneLoaded(string sceneName)
            {
                // A tracked entry that is still pending returns false here, because SceneManager
                // reports the named scene as not loaded.
                if (!HasScene(sceneName))
                {
                    return false;
                }
                
                Scene scene = SceneManager.GetSceneByName(sceneName);
                return scene.isLoaded;
            }

            public bool IsBaseScene(string sceneName)
            {
                // Because expectToFind is true, an unknown name triggers an assert before false is
                // returned.
                if (!TryFindSceneDef(sceneName, out SceneDefinition sceneDef, expectToFind: true))
                {
                    return false;
                }

                return sceneDef.IsBaseScene();
            }
        }
    }
}
