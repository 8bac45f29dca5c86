/*
 * Runs one persistent app manager per process, which boots the client and relays Unity's lifecycle
 * to it. The first Awake claims the static instance and any later copy destroys its own
 * GameObject. Awake then logs system details, marks the main thread and allocates systems: it
 * keeps the manager across scene loads, sets the cursor, creates and initializes the ClientApp,
 * and spawns or reuses the cross-scene prefabs. Start runs InitializeSystems, Update forwards each
 * frame to the ClientApp, and quitting runs Dispose, which deinitializes before it deallocates.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using UnityEngine;

namespace LansaLix
{
	public class AppManager : MonoBehaviour
	{
        [SerializeField, Tooltip("Prefabs in this list will be automatically spawned into the level on Awake()")]
		private CrossScenePrefabList _crossScenePrefabs;
        [SerializeField]
        private GameObject _performanceGraphPrefab;
        [SerializeField]
        private Texture2D _mouseSprite;

        private static AppManager _instance;
        public static AppManager Inst => _instance;
        public static bool ShouldSetSsId { get; private set; }

        private readonly List<GameObject> _crossSceneInstances = new List<GameObject>(10);
		private ClientApp _clientApp;

		protected virtual void AllocateSystems()
        {
            // Keeps the manager alive through scene loads; together with the duplicate check in
            // Awake, only the first manager survives.
            DontDestroyOnLoad(this);

            Cursor.SetCursor(_mouseSprite, Vector2.zero, CursorMode.Auto);

			_clientApp = new ClientApp();
			// The ClientApp is initialized before the prefab loop because each spawned instance is
			// handed to it for binding.
			_clientApp.Initialize();

            if (_crossScenePrefabs != null)
            {
                foreach (var item in _crossScenePrefabs.toList)
                {
                    if (_crossScenePrefabs.ShouldInstantiatePrefab(item))
                    {
                        // An object already in the scene with the prefab's name is reused rather
                        // than spawned again, so running this twice does not create duplicates.
                        var instance = GameObject.Find(item.prefab.name);
                        if (instance == null)
                        {
                            instance = Instantiate(item.prefab);
                            // Renaming drops the "(Clone)" suffix Unity adds, so a later Find by
                            // the prefab's name matches this instance.
                            instance.name = item.prefab.name;
                        }

                        _crossSceneInstances.Add(instance);
                        DontDestroyOnLoad(instance);
                        _clientApp.NotifyNeedsAppBinding(instance);
                    }
                }
            }
        }

		protected virtual void DeallocateSystems()
		{
        }

        protected virtual void InitializeSystems()
        {
        }

        protected virtual void DeinitializeSystems()
        {
        }

        public virtual void Dispose()
		{
            // Deinitialization runs before deallocation, the reverse of Awake allocating and Start
            // initializing.
            DeinitializeSystems();
            DeallocateSystems();
        }

        /// <summary>
        /// The Conditional attribute removes calls to this method from builds without UNITY_EDITOR.
        /// </summary>
        [Conditional("UNITY_EDITOR")]
        protected virtual void ParseEnvironmentEditorOnly()
        {

        }

        public virtual void Awake()
        {
            if (_instance == null)
            {
                _instance = this;
            }
            else
            {
                // A duplicate removes its whole GameObject and returns before allocating anything,
                // so it never creates a second ClientApp.
                Destroy(gameObject);
                return;
            }

            Log.Info(LogGroups.Engine, "OS: " + SystemInfo.operatingSystem, LogOptions.Essential);
            Log.Info(LogGroups.Engine, $"System Language: {Application.systemLanguage}", LogOptions.Essential);
            Log.Info(LogGroups.Engine, $"CPU: {SystemInfo.processorType} - Cores: {SystemInfo.processorCount} - Freq: {SystemInfo.processorFrequency}", LogOptions.Essential);
            Log.Info(LogGroups.Engine, $"System Memory: {SystemInfo.systemMemorySize}", LogOptions.Essential);
            Log.Info(LogGroups.Engine, $"GPU: {SystemInfo.graphicsDeviceVendor} - {SystemInfo.graphicsDeviceName} - {SystemInfo.graphicsDeviceID} - {SystemInfo.graphicsDeviceVersion} - Shader Level: {SystemInfo.graphicsShaderLevel} - Memory: {SystemInfo.graphicsMemorySize}", LogOptions.Essential);
            Log.Info(LogGroups.Engine, "Date: " + DateTime.UtcNow.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture), LogOptions.Essential);

            // Awake runs on Unity's main thread, so this records that thread.
            ThreadUtil.SetMainThread();
            Log.OnEditorEnteredPlayMode();

            AllocateSystems();
        }

		/// <summary>
		/// Unity runs Start after Awake, so InitializeSystems sees systems AllocateSystems has
		/// already created.
		/// </summary>
		public virtual void Start()
		{
            InitializeSystems();
        }

        public virtual void Update()
        {
            // _clientApp stays null until AllocateSystems runs, hence the null-conditional call.
            _clientApp?.Update();
        }

		private void OnApplicationQuit()
		{
			Dispose();
		}

		public virtual void OnApplicationFocus(bool focus)
		{
			_clientApp?.OnApplicationFocus(focus);
		}
	}
}
