/*
 * Connects scene objects to application services. ApplicationBinding sits on a scene's root
 * GameObject and receives the viewer registry, event queue, resources, input, audio, effects,
 * localization, platform, gamepad context and screens through SetApplication. Components gathers
 * those references from the ClientApplicationState in Init, and SetApplicationBindings passes one
 * filled Components to the binding on each root object. Objects in the scene reach their binding
 * with FindApplicationBinding, then register viewers or resources, send events or read the
 * services. Before binding, each service getter returns null and each forwarding call does
 * nothing.
 */
using System;
using LansaLix.Ares;
using LansaLix.Ares.SharedSOs;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace LansaLix
{
    public static class DataViewerSourceExtensions
    {
        /// <summary>
        /// Checks only root objects, and only for a component on the root itself, so a binding
        /// placed on a child object is never bound by this call.
        /// </summary>
        static public void SetApplicationBindings(this Scene scene, ApplicationBinding.Components comps)
        {
            foreach (GameObject go in scene.GetRootGameObjects())
            {
                ApplicationBinding applicationBinding = go.GetComponent<ApplicationBinding>();
                if (applicationBinding != null)
                {
                    applicationBinding.SetApplication(comps);
                }
            }
        }

        public static ApplicationBinding FindApplicationBinding(this GameObject gameObjectSelf, bool expectToFind = true)
        {
            // transform.root is the top of the hierarchy, so this looks where
            // SetApplicationBindings binds. Passing expectToFind as false only silences the error,
            // and null is returned either way.
            ApplicationBinding applicationBinding = gameObjectSelf.transform.root.gameObject.GetComponent<ApplicationBinding>();
            if (applicationBinding == null && expectToFind)
            {
                Log.Error(LogGroups.Engine, "FindApplicationBinding failed to find an ApplicationBinding component " + GameObjectUtil.GetPath(gameObjectSelf) + ".  To fix this, add an ApplicationBinding component to the root of the scene.");
            }
            return applicationBinding;
        }
    }

    public sealed class ApplicationBinding : MonoBehaviour
    {
        public class Components : EcsComponents
        {
            public AppViewersDB                  appViewersDB;
            public EcsEventSystem.EventDB        eventDB;
            public ResourceRegistrySystem.State  resources;
            public InputSystem.State.IGameUIAccess input;
            public VisualEffectsSystem.State.IFxRequest vfxRequest;
            public AudioSystem.State.IAudioRequest      audioRequest;
            public GlobalGameData                       globalGameData;
            public LocalizationSystem.State.IReadonly   localizationRo;
            public IPlatformSystemStateGameUIAccess     platform;
            public GamepadUIContextSystem.State.IReadonly  gamepadUIContextRo;
            public ScreenSystem.State                   screen;

            /// <summary>
            /// Fills every field from the application state. The audio and effects fields take the
            /// state objects through their request interfaces.
            /// </summary>
            public override void Init(ClientApplicationState appState, GameState gameState)
            {
                appViewersDB     = appState.AppViewersDB;
                eventDB          = appState.EventSystemState.GetEventDB();
                resources        = appState.ResourceRegistry;
                input            = appState.Input;
                audioRequest     = appState.AudioState;
                vfxRequest       = appState.VisualEffectsState;
                globalGameData   = appState.AssetLibrary.GetOrLoadGlobalGameData();
                localizationRo   = appState.Localization;
                platform         = appState.Platform;
                gamepadUIContextRo = appState.GetGamepadUIContextSystemRo();
                screen           = appState.Screens;
            }
        }

        /// <summary>
        /// Set by SetApplication and never cleared, so from then on NotifyWhenAppBound runs
        /// callbacks at once.
        /// </summary>
        private bool _isAppBound;
        private AppViewersDB                  _appViewersDB;
        /// <summary>
        /// Holds callbacks queued by NotifyWhenAppBound before binding. SetApplication dispatches
        /// it.
        /// </summary>
        private readonly Signal               _signalNotifyWhenBound = new Signal();
        private EcsEventSystem.EventDB        _eventDB;
        private ResourceRegistrySystem.State  _resourceRegistry;
        private InputSystem.State.IGameUIAccess _input;
        private VisualEffectsSystem.State.IFxRequest _vfxRequest;
        private AudioSystem.State.IAudioRequest      _audioRequest;
        private GlobalGameData                       _globalGameData;
        private LocalizationSystem.State.IReadonly  _localizationRo;
        private IPlatformSystemStateGameUIAccess    _platform;
        private GamepadUIContextSystem.State.IReadonly _gamepadUIContextRo;
        private ScreenSystem.State                 _screenSystem;

        public bool IsApplicationBound()
        {
            return _isAppBound;
        }

        public AppViewersDB AppViewersDB()
        {
            return _appViewersDB;
        }

        public VisualEffectsSystem.State.IFxRequest VfxRequest()
        {
            return _vfxRequest;
        }

        public AudioSystem.State.IAudioRequest AudioRequest()
        {
            return _audioRequest;
        }
        public GlobalGameData GetGlobalGameData()
        {
            return _globalGameData;
        }

        public LocalizationSystem.State.IReadonly GetLocalizationSystemRo()
        {
            return _localizationRo;
        }

        public GamepadUIContextSystem.State.IReadonly GetGamepadUIContextSystemRo()
        {
            return _gamepadUIContextRo;
        }

        public ScreenSystem.State GetScreenSystem()
        {
            return _screenSystem;
        }

        public IPlatformSystemStateGameUIAccess GetPlatform()
        {
            return _platform;
        }

        /// <summary>
        /// If the binding already exists, the callback runs synchronously inside this call.
        /// Otherwise it is queued and runs during SetApplication. Viewer and resource registration
        /// fits here, because those calls are dropped before binding.
        /// </summary>
        public void NotifyWhenAppBound( Action callback )
        {
            if( IsApplicationBound() )
            {
                callback();
            }
            else
            {
                _signalNotifyWhenBound.AddOneTimeListener( callback );
            }
        }

        /// <summary>
        /// Assigns every reference before dispatching, so queued callbacks already see filled
        /// getters. A second call overwrites the references and dispatches again.
        /// </summary>
        public void SetApplication( Components comps )
        {
            _isAppBound        = true;
            _appViewersDB      = comps.appViewersDB;
            _eventDB           = comps.eventDB;
            _resourceRegistry  = comps.resources;
            _input             = comps.input;
            _vfxRequest        = comps.vfxRequest;
            _audioRequest      = comps.audioRequest;
            _globalGameData    = comps.globalGameData;
            _localizationRo    = comps.localizationRo;
            _platform          = comps.platform;
            _gamepadUIContextRo = comps.gamepadUIContextRo;
            _screenSystem      = comps.screen;
            _signalNotifyWhenBound.Dispatch();
        }

        public InputSystem.State.IGameUIAccess GetInputSystemGameUIAccess()
        {
            return _input;
        }

        public int SendEvent( EcsEventSystem.Event eventNew )
        {
            // Returns AddEvent's result, or -1 when no event database has been bound.
            return _eventDB?.AddEvent(eventNew) ?? -1;
        }

        public void RegisterViewer<T>( T viewer ) where T : IDataViewer
        {
            // The null-conditional makes this call, and each registration call below, a silent
            // no-op before binding. The viewer is not remembered for later.
            _appViewersDB?.RegisterViewer( viewer );
        }

        public void UnRegisterViewer<T>( T viewer ) where T : IDataViewer
        {
            _appViewersDB?.UnRegisterViewer( viewer );
        }

        public void RegisterAllViewers<T>( T viewer ) where T : IDataViewer
        {
            _appViewersDB?.RegisterAllViewers( viewer );
        }

        public void UnRegisterAllViewers<T>( T viewer ) where T : IDataViewer
        {
            _appViewersDB?.UnRegisterAllViewers( viewer );
        }

        public void RegisterResource( string resourceName, object resource )
        {
            // Passes the name and object to the resource registry, and does nothing before
            // binding.
            _resourceRegistry?.RegisterResource( resourceName, resource );
        }

        public void UnRegisterResource( string resourceName, object resource )
        {
            _resourceRegistry?.UnRegisterResource( resourceName, resource );
        }
    }
}
