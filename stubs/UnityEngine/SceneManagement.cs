// Stand-in for Unity's UnityEngine.SceneManagement (the engine can't be had here). There are no scene files: a
// loaded scene starts empty, or holds what the host builds for it (sceneContentLoading). LoadScene finishes at the start of the next frame, LoadSceneAsync's operation finishes
// there too; Single mode destroys the objects of the scenes it replaces (not those kept by DontDestroyOnLoad), and
// sceneLoaded fires.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode
    {
        Single = 0,
        Additive = 1
    }

    public enum LocalPhysicsMode
    {
        None = 0,
        Physics2D = 1,
        Physics3D = 2
    }

    public enum UnloadSceneOptions
    {
        None = 0,
        UnloadAllEmbeddedSceneObjects = 1
    }

    public struct LoadSceneParameters
    {
        public LoadSceneMode loadSceneMode;
        public LocalPhysicsMode localPhysicsMode;
        public LoadSceneParameters(LoadSceneMode mode) { loadSceneMode = mode; localPhysicsMode = LocalPhysicsMode.None; }
        public LoadSceneParameters(LoadSceneMode mode, LocalPhysicsMode physicsMode) { loadSceneMode = mode; localPhysicsMode = physicsMode; }
    }

    [Serializable]
    public struct Scene : IEquatable<Scene>
    {
        private int m_Handle;

        internal Scene(int handle) { m_Handle = handle; }

        public int handle => m_Handle;
        public bool IsValid() => SceneManager.Data(m_Handle) != null;
        public string path => SceneManager.Data(m_Handle)?.path ?? string.Empty;
        public string name
        {
            get => SceneManager.Data(m_Handle)?.name ?? string.Empty;
            set { SceneManager.SceneData d = SceneManager.Data(m_Handle); if (d != null) d.name = value; }
        }

        public bool isLoaded => SceneManager.Data(m_Handle)?.loaded ?? false;
        public int buildIndex => SceneManager.Data(m_Handle)?.buildIndex ?? -1;
        public bool isDirty => false;

        public GameObject[] GetRootGameObjects()
        {
            int h = m_Handle;
            // Returns the roots whatever the scene's state; Unity throws an ArgumentException when
            // the scene is invalid or not loaded.
            return EngineLoop.AllGameObjects().Where(go => go.transform.m_Parent == null && go.m_SceneHandle == h).ToArray();
        }

        public void GetRootGameObjects(List<GameObject> rootGameObjects)
        {
            rootGameObjects.Clear();
            rootGameObjects.AddRange(GetRootGameObjects());
        }

        public static bool operator ==(Scene lhs, Scene rhs) => lhs.m_Handle == rhs.m_Handle;
        public static bool operator !=(Scene lhs, Scene rhs) => lhs.m_Handle != rhs.m_Handle;
        public override int GetHashCode() => m_Handle;
        public override bool Equals(object other) => other is Scene s && Equals(s);
        public bool Equals(Scene other) => m_Handle == other.m_Handle;
    }

    public static class SceneManager
    {
        internal sealed class SceneData
        {
            public int handle;
            public string name;
            public string path;
            public int buildIndex;
            public bool loaded;
        }

        internal const int DontDestroyOnLoadHandle = -12;

        private static readonly Dictionary<int, SceneData> s_Scenes = new Dictionary<int, SceneData>();
        private static readonly List<int> s_LoadOrder = new List<int>();
        private static readonly List<(AsyncOperation op, SceneData scene, LoadSceneMode mode, bool unload)> s_Pending = new List<(AsyncOperation, SceneData, LoadSceneMode, bool)>();
        private static int s_NextHandle;
        private static int s_ActiveHandle;

        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;

        /// <summary>
        /// Not Unity's: where Unity reads a loaded scene's objects from its scene file, the host builds them (placeholders
        /// of the engine content). Raised once the scene is loaded, before sceneLoaded.
        /// </summary>
        public static Action<Scene> sceneContentLoading;
        public static event UnityAction<Scene> sceneUnloaded;
        public static event UnityAction<Scene, Scene> activeSceneChanged;

        static SceneManager()
        {
            Reset();
        }

        internal static void Reset()
        {
            // The handlers of a world that was forgotten without quitting (EngineLoop.Reset) go with it.
            sceneLoaded = null;
            sceneUnloaded = null;
            activeSceneChanged = null;
            s_Scenes.Clear();
            s_LoadOrder.Clear();
            s_Pending.Clear();
            s_NextHandle = 0;
            s_Scenes[DontDestroyOnLoadHandle] = new SceneData { handle = DontDestroyOnLoadHandle, name = "DontDestroyOnLoad", path = string.Empty, buildIndex = -1, loaded = true };
            SceneData first = NewScene("SampleScene", 0);
            first.loaded = true;
            s_LoadOrder.Add(first.handle);
            s_ActiveHandle = first.handle;
        }

        private static SceneData NewScene(string name, int buildIndex)
        {
            SceneData data = new SceneData { handle = ++s_NextHandle, name = name, path = "Assets/Scenes/" + name + ".unity", buildIndex = buildIndex };
            s_Scenes[data.handle] = data;
            return data;
        }

        internal static SceneData Data(int handle) => s_Scenes.TryGetValue(handle, out SceneData d) ? d : null;
        internal static int ActiveSceneHandle => s_ActiveHandle;
        internal static Scene SceneFromHandle(int handle) => new Scene(handle);

        public static int sceneCount => s_LoadOrder.Count;

        public static Scene GetActiveScene() => new Scene(s_ActiveHandle);

        public static bool SetActiveScene(Scene scene)
        {
            SceneData data = Data(scene.handle);
            // Returns false for an unloaded scene; Unity throws an ArgumentException saying the
            // scene is not loaded and cannot be set active.
            if (data == null || !data.loaded || scene.handle == DontDestroyOnLoadHandle) return false;
            Scene previous = GetActiveScene();
            s_ActiveHandle = scene.handle;
            activeSceneChanged?.Invoke(previous, scene);
            return true;
        }

        public static Scene GetSceneAt(int index) => new Scene(s_LoadOrder[index]);

        public static Scene GetSceneByName(string name)
        {
            foreach (int h in s_LoadOrder)
                if (s_Scenes[h].name == name || s_Scenes[h].path == name) return new Scene(h);
            return default;
        }

        public static Scene GetSceneByBuildIndex(int buildIndex)
        {
            foreach (int h in s_LoadOrder)
                if (s_Scenes[h].buildIndex == buildIndex) return new Scene(h);
            return default;
        }

        public static void MoveGameObjectToScene(GameObject go, Scene scene)
        {
            if (go.transform.m_Parent != null) throw new ArgumentException("Gameobject is not a root in a scene");
            if (Data(scene.handle) == null || !Data(scene.handle).loaded) throw new ArgumentException("Scene is invalid or not loaded");
            go.m_SceneHandle = scene.handle;
            foreach (Transform child in go.GetComponentsInChildren<Transform>(true))
                child.gameObject.m_SceneHandle = scene.handle;
        }

        public static Scene CreateScene(string sceneName) => CreateScene(sceneName, default);

        /// <summary>
        /// The parameters are ignored, so no local physics scene is made; in Unity, Physics2D or
        /// Physics3D gives the new scene its own physics scene.
        /// </summary>
        public static Scene CreateScene(string sceneName, CreateSceneParameters parameters)
        {
            SceneData data = NewScene(sceneName, -1);
            data.loaded = true;
            s_LoadOrder.Add(data.handle);
            return new Scene(data.handle);
        }

        public static void LoadScene(string sceneName) => LoadScene(sceneName, LoadSceneMode.Single);
        public static void LoadScene(int sceneBuildIndex) => LoadScene(sceneBuildIndex, LoadSceneMode.Single);
        public static void LoadScene(string sceneName, LoadSceneMode mode) => Queue(sceneName, -1, mode);
        public static void LoadScene(int sceneBuildIndex, LoadSceneMode mode) => Queue(null, sceneBuildIndex, mode);
        /// <summary>
        /// Only loadSceneMode is read from the parameters; localPhysicsMode is dropped, where Unity
        /// would give the loaded scene its own physics scene.
        /// </summary>
        public static Scene LoadScene(string sceneName, LoadSceneParameters parameters) => new Scene(Queue(sceneName, -1, parameters.loadSceneMode).scene.handle);
        public static Scene LoadScene(int sceneBuildIndex, LoadSceneParameters parameters) => new Scene(Queue(null, sceneBuildIndex, parameters.loadSceneMode).scene.handle);

        public static AsyncOperation LoadSceneAsync(string sceneName) => LoadSceneAsync(sceneName, LoadSceneMode.Single);
        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex) => LoadSceneAsync(sceneBuildIndex, LoadSceneMode.Single);
        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode) => Queue(sceneName, -1, mode).op;
        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex, LoadSceneMode mode) => Queue(null, sceneBuildIndex, mode).op;
        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneParameters parameters) => Queue(sceneName, -1, parameters.loadSceneMode).op;
        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex, LoadSceneParameters parameters) => Queue(null, sceneBuildIndex, parameters.loadSceneMode).op;

        [Obsolete("Use SceneManager.UnloadSceneAsync. This function is not safe to use during triggers and under other circumstances.")]
        public static bool UnloadScene(Scene scene)
        {
            SceneData data = Data(scene.handle);
            if (data == null || !data.loaded || s_LoadOrder.Count <= 1) return false;
            Unload(data);
            return true;
        }

        [Obsolete("Use SceneManager.UnloadSceneAsync. This function is not safe to use during triggers and under other circumstances.")]
        public static bool UnloadScene(string sceneName) => UnloadScene(GetSceneByName(sceneName));

        [Obsolete("Use SceneManager.UnloadSceneAsync. This function is not safe to use during triggers and under other circumstances.")]
        public static bool UnloadScene(int sceneBuildIndex) => UnloadScene(GetSceneByBuildIndex(sceneBuildIndex));

        public static AsyncOperation UnloadSceneAsync(string sceneName) => UnloadSceneAsync(GetSceneByName(sceneName));
        public static AsyncOperation UnloadSceneAsync(int sceneBuildIndex) => UnloadSceneAsync(GetSceneByBuildIndex(sceneBuildIndex));
        public static AsyncOperation UnloadSceneAsync(Scene scene) => UnloadSceneAsync(scene, UnloadSceneOptions.None);
        public static AsyncOperation UnloadSceneAsync(string sceneName, UnloadSceneOptions options) => UnloadSceneAsync(GetSceneByName(sceneName), options);
        public static AsyncOperation UnloadSceneAsync(int sceneBuildIndex, UnloadSceneOptions options) => UnloadSceneAsync(GetSceneByBuildIndex(sceneBuildIndex), options);

        public static AsyncOperation UnloadSceneAsync(Scene scene, UnloadSceneOptions options)
        {
            SceneData data = Data(scene.handle);
            if (data == null || !data.loaded || s_LoadOrder.Count <= 1)
                throw new ArgumentException("Scene to unload is invalid");
            AsyncOperation op = new AsyncOperation();
            s_Pending.Add((op, data, LoadSceneMode.Additive, true));
            return op;
        }

        private static string NameOf(string sceneNameOrPath)
        {
            string name = sceneNameOrPath ?? string.Empty;
            int slash = name.LastIndexOf('/');
            if (slash >= 0) name = name.Substring(slash + 1);
            if (name.EndsWith(".unity", StringComparison.Ordinal)) name = name.Substring(0, name.Length - 6);
            return name;
        }

        private static (AsyncOperation op, SceneData scene) Queue(string sceneNameOrPath, int buildIndex, LoadSceneMode mode)
        {
            // Any name or index is accepted and each call makes a new scene record; Unity logs an
            // error for a scene missing from the build settings, and LoadSceneAsync then returns
            // null. A scene asked for by name gets buildIndex -1 here, where Unity gives its place
            // in the build settings.
            string name = sceneNameOrPath != null ? NameOf(sceneNameOrPath) : "Scene" + buildIndex;
            SceneData data = NewScene(name, buildIndex);
            // A scene asked for by its path keeps that path.
            if (sceneNameOrPath != null && (sceneNameOrPath.Contains("/") || sceneNameOrPath.EndsWith(".unity", StringComparison.Ordinal)))
                data.path = sceneNameOrPath;
            AsyncOperation op = new AsyncOperation();
            s_Pending.Add((op, data, mode, false));
            return (op, data);
        }

        /// <summary>Finishes the scene loads and unloads asked for since the last frame (EngineLoop calls it).</summary>
        internal static void UpdatePendingOperations()
        {
            while (s_Pending.Count > 0)
            {
                var pending = s_Pending[0];
                if (!pending.unload && !pending.op.allowSceneActivation)
                {
                    // As in Unity, a load held back by allowSceneActivation stops at 0.9.
                    pending.op.SetProgress(0.9f);
                    return;
                }
                s_Pending.RemoveAt(0);
                if (pending.unload)
                {
                    Unload(pending.scene);
                    pending.op.Complete();
                    continue;
                }

                if (pending.mode == LoadSceneMode.Single)
                {
                    foreach (int h in s_LoadOrder.ToArray())
                        Unload(s_Scenes[h]);
                }
                pending.scene.loaded = true;
                s_LoadOrder.Add(pending.scene.handle);
                Scene scene = new Scene(pending.scene.handle);
                if (pending.mode == LoadSceneMode.Single)
                {
                    Scene previous = GetActiveScene();
                    s_ActiveHandle = pending.scene.handle;
                    Time.OnSceneLoaded();
                    activeSceneChanged?.Invoke(previous, scene);
                }
                sceneContentLoading?.Invoke(scene);
                sceneLoaded?.Invoke(scene, pending.mode);
                pending.op.Complete();
            }
        }

        private static void Unload(SceneData data)
        {
            if (data == null || !data.loaded) return;
            EngineLoop.DestroySceneObjects(data.handle);
            data.loaded = false;
            s_LoadOrder.Remove(data.handle);
            if (s_ActiveHandle == data.handle && s_LoadOrder.Count > 0) s_ActiveHandle = s_LoadOrder[0];
            sceneUnloaded?.Invoke(new Scene(data.handle));
        }
    }

    public struct CreateSceneParameters
    {
        public LocalPhysicsMode localPhysicsMode;
        public CreateSceneParameters(LocalPhysicsMode physicsMode) { localPhysicsMode = physicsMode; }
    }
}
