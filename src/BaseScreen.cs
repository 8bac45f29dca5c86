using System;
using System.Collections;
using System.Collections.Generic;
using LansaLix.Ares;
using LansaLix.EcsEventSystem;
using LansaLix.Logging;

namespace LansaLix
{
    /// <summary>
    /// Holds what every screen shares whatever its visual: the Components bundle each screen
    /// extends. BaseScreen&lt;TVisual, TComps&gt;.Components names this same class.
    /// </summary>
    public abstract class BaseScreen
    {
        public abstract class Components : EcsComponents
        {
            public EventSystemState                       events;
            public InputSystem.State                      input;
            public ScreenSystem.State                     screens;
            public NetworkSystem.State.IReadonly          networkRo;
            public LocalizationSystem.State.IReadonly     localizationRo;
            public ResourceRegistrySystem.State.IReadonly resources;
            public OfflineModeSystem.State                offline;
            public AudioSystem.State.IAudioRequest        audioRequest;
            public GamepadUIContextSystem.State           gamepadUIContextSystem;
            public CameraSystem.State.ICameraRequest       camera;
            public AnalyticsIdentity                      analyticsIdentity;

            /// <summary>
            /// The shared fields are set before InitInternal, so a screen's own fields can be
            /// read from them.
            /// </summary>
            public sealed override void Init(ClientApplicationState appState, GameState gameState)
            {
                events                 = appState.EventSystemState;
                input                  = appState.Input;
                screens                = appState.Screens;
                networkRo              = appState.GetNetworkRo();
                localizationRo         = appState.Localization;
                resources              = appState.GetResourceRegistryRo();
                offline                = appState.OfflineMode;
                audioRequest           = appState.GetAudioSystemRequest();
                gamepadUIContextSystem = appState.GamepadUIContextSystem;
                camera                 = appState.GetCameraSystemRequest();
                analyticsIdentity      = appState.AnalyticsIdentity;

                InitInternal(appState, gameState);
            }

            public virtual void InitInternal(ClientApplicationState appState, GameState gameState)
            {
            }

            public sealed override void Deinit()
            {
                DeinitInternal();
            }

            public virtual void DeinitInternal()
            {
            }
        }
    }

    /// <summary>
    /// Logic half of a screen. The visual half is a BaseScreenVisual that registers itself in the
    /// resource registry under GetVisualResourceName once its scene is loaded; the screen picks
    /// it up from there. Work requested by the visual (button callbacks) goes through AddCallback
    /// and runs in the screen's next Update with fresh Components.
    /// </summary>
    public abstract class BaseScreen<TVisual, TComps> : BaseScreen, IScreen
        where TVisual : BaseScreenVisual
        where TComps : BaseScreen<TVisual, TComps>.Components, new()
    {
        protected readonly ScreenStateHelper screenStateHelper = new ScreenStateHelper();

        protected EventHandlers<TComps> EventHandlers { get; private set; }

        private readonly DeferredCallbacks<TComps> _deferredCallbacks = new DeferredCallbacks<TComps>();

        private ClientApplicationState _appState;
        private TVisual _visual;
        /// <summary>
        /// Whether the screen counts as open; a screen may clear it in OpenInternal and set it later,
        /// then call RefreshVisualVisible.
        /// </summary>
        protected bool _open;
        private bool _isInteractable;
        private int _sortingOrder;
        private bool _inputDetected;

        protected static LoadingScreen.DisplayParams DefaultFullScreenFadeTransition
        {
            get { return LoadingScreen.DisplayParams.CreateDefault(LoadingScreen.DisplayStyle.FullScreen); }
        }

        //---
        //Specific screen functions

        public abstract ScreenName GetScreenName();

        public abstract string GetVisualResourceName();

        /// <summary>
        /// Scene holding the visual, loaded on Initialize when it isn't loaded yet. Null for visuals
        /// that live in a scene loaded by someone else (persistent scenes, the World scene's HUD).
        /// </summary>
        public virtual string GetVisualSceneToLoad()
        {
            return null;
        }

        public virtual ScreenName GetSortScreenName()
        {
            return GetScreenName();
        }

        protected virtual SystemId EventSystemId => SystemId.ScreenSystem;

        protected virtual bool UseStandardUpdateWithVisual => false;

        /// <summary>
        /// Open, and shown once it has a visual: a screen that hides its visual itself (screenStateHelper) counts as
        /// closed until it shows it again.
        /// </summary>
        public virtual bool IsOpen()
        {
            return _open && (_visual == null || _visual.IsVisible());
        }

        /// <summary>
        /// An open screen blocks the interactions of the screens below it and of the world.
        /// </summary>
        public virtual bool DoesBlockInteractions()
        {
            return IsOpen();
        }

        public virtual bool IsConsumingInputs()
        {
            return false;
        }

        public virtual bool ShouldDrawWorldBehind()
        {
            return true;
        }

        /// <summary>
        /// Style of the loading screen shown while DoFadeTransitionToCloseScreen runs; NONE closes
        /// without a fade.
        /// </summary>
        protected virtual LoadingScreen.DisplayParams GetFadeTransitionParams()
        {
            return new LoadingScreen.DisplayParams();
        }

        protected virtual void InitializeInternal(TComps comps, IScreenOpenParams screenParams = null)
        {
        }

        protected virtual void DeinitializeInternal(TComps comps)
        {
        }

        protected virtual void OpenInternal(TComps comps, IScreenOpenParams screenParams = null)
        {
        }

        protected virtual void CloseInternal(TComps comps)
        {
        }

        protected virtual void UpdateInternal(TComps comps)
        {
        }

        protected virtual void UpdateInternalWithVisual(TVisual visual, TComps comps)
        {
        }

        protected virtual void OnRegisterVisual(TVisual visual, TComps comps)
        {
        }

        protected virtual void OnUnRegisterVisual(TComps comps)
        {
        }

        /// <summary>
        /// Runs as a coroutine once the visual's scene is requested. Nothing to do by default: the
        /// visual registers itself when its scene is loaded, and OnResourceRegistered picks it up.
        /// </summary>
        protected virtual IEnumerator LoadVisualInternal(ClientApplicationState appState)
        {
            yield break;
        }

        //---
        //IScreen

        public void Initialize(ClientApplicationState appState, IScreenOpenParams screenParams = null)
        {
            _appState = appState;
            EventHandlers = new EventHandlers<TComps>(EventSystemId, true, LogGroups.UI, GetScreenName().ToString());

            using (ComponentsUtil.GetCompsFromPool(appState, out TComps comps))
            {
                InitializeInternal(comps, screenParams);
            }

            // A visual whose scene stayed loaded is already registered, and no registered event
            // will come for it.
            string resourceName = GetVisualResourceName();
            if (!string.IsNullOrEmpty(resourceName) && appState.GetResourceRegistryRo().HasResource(resourceName))
            {
                OnResourceRegistered(resourceName);
                return;
            }

            // Screens sharing a scene load it once; it is unloaded by the screen that closes it.
            string sceneName = GetVisualSceneToLoad();
            if (!string.IsNullOrEmpty(sceneName) && !appState.GetScenesRo().HasScene(sceneName))
            {
                appState.EventSystemState.AddEvent(EventLoadScene.Create(sceneName));
            }
            GlobalMonoBehavior.Inst.StartCoroutine(LoadVisualInternal(appState));
        }

        public void Deinitialize(ClientApplicationState appState)
        {
            using (ComponentsUtil.GetCompsFromPool(appState, out TComps comps))
            {
                DeinitializeInternal(comps);
                EventHandlers.UnsubscribeAll(comps.events);
            }

            _deferredCallbacks.Clear();
            _open = false;
            _visual = null;
            _appState = null;
        }

        public void Open(ClientApplicationState appState, IScreenOpenParams screenParams = null)
        {
            _open = true;
            using (ComponentsUtil.GetCompsFromPool(appState, out TComps comps))
            {
                OpenInternal(comps, screenParams);
            }

            RefreshVisualVisible();
        }

        public void Close(ClientApplicationState appState)
        {
            _open = false;
            using (ComponentsUtil.GetCompsFromPool(appState, out TComps comps))
            {
                CloseInternal(comps);
            }

            RefreshVisualVisible();
        }

        /// <summary>
        /// Callbacks run first, then UpdateInternal, then the open screen's visual gets the
        /// frame's inputs, then UpdateInternalWithVisual.
        /// </summary>
        public void Update(ClientApplicationState appState)
        {
            using (ComponentsUtil.GetCompsFromPool(appState, out TComps comps))
            {
                _deferredCallbacks.InvokeAll(comps);

                UpdateInternal(comps);

                // A visual can be registered before the screen knows its name (a dialog takes a
                // pooled instance that stayed registered), so the registry is checked as well.
                if (_visual == null)
                {
                    string resourceName = GetVisualResourceName();
                    if (!string.IsNullOrEmpty(resourceName) && comps.resources.HasResource(resourceName))
                    {
                        OnResourceRegistered(resourceName);
                    }
                }

                TVisual visual = GetVisualSpecific();
                if (visual == null)
                {
                    return;
                }

                if (IsOpen() && _isInteractable && visual.IsVisible())
                {
                    ApplyInputs(visual, comps);
                }

                if (UseStandardUpdateWithVisual && !StandardUpdateWithVisual(visual, comps))
                {
                    return;
                }
                UpdateInternalWithVisual(visual, comps);
            }
        }

        public void OnResourceRegistered(string resourceName)
        {
            if (_appState == null || _visual != null || resourceName != GetVisualResourceName())
            {
                return;
            }

            TVisual visual = _appState.GetResourceRegistryRo().GetResource<TVisual>(resourceName);
            if (visual == null)
            {
                Log.Error(LogGroups.UI, $"{GetScreenName()}: resource {resourceName} is not a {typeof(TVisual)}");
                return;
            }

            _visual = visual;
            using (ComponentsUtil.GetCompsFromPool(_appState, out TComps comps))
            {
                OnRegisterVisual(visual, comps);
            }

            // The visual takes the state the screen already has.
            visual.SetSortingOrder(_sortingOrder);
            visual.SetInteractable(_isInteractable);
            visual.SetVisible(_open);
        }

        public void OnResourceUnregistered(string resourceName)
        {
            if (_appState == null || _visual == null || resourceName != GetVisualResourceName())
            {
                return;
            }

            using (ComponentsUtil.GetCompsFromPool(_appState, out TComps comps))
            {
                OnUnRegisterVisual(comps);
            }
            _visual = null;
        }

        public IScreenVisual GetVisual()
        {
            return _visual;
        }

        public IScreenVisualReadonly GetVisualRo()
        {
            return _visual;
        }

        public bool HasVisual()
        {
            return _visual != null;
        }

        public TVisual GetVisualSpecific()
        {
            return _visual;
        }

        public void SetInteractable(bool interactable)
        {
            _isInteractable = interactable;
            if (_visual != null)
            {
                _visual.SetInteractable(interactable);
            }
        }

        public void SetSortingOrder(int sortingOrder)
        {
            _sortingOrder = sortingOrder;
            if (_visual != null)
            {
                _visual.SetSortingOrder(sortingOrder);
            }
        }

        public bool HasInputDetected()
        {
            return _inputDetected;
        }

        public void ClearInputDetected()
        {
            _inputDetected = false;
        }

        //---
        //Helpers for the screens

        /// <summary>
        /// Runs the callback in the screen's next Update, with that Update's Components.
        /// </summary>
        public void AddCallback(Action<TComps> callback)
        {
            _deferredCallbacks.AddCallback(callback);
        }

        /// <summary>
        /// Hides the visual when the screen asked for it (screenStateHelper.SetMustClose),
        /// releases an expired lock and handles the queued events. Returns whether the screen is
        /// still open.
        /// </summary>
        protected bool StandardUpdateWithVisual(TVisual visual, TComps comps)
        {
            screenStateHelper.CloseScreenIfMust(visual);
            screenStateHelper.UnlockIfTimerExpired(visual);
            EventHandlers.HandleEvents(comps.events, comps);
            return _open;
        }

        /// <summary>
        /// Fades the loading screen in with GetFadeTransitionParams and runs the callback once it
        /// covers the screen.
        /// </summary>
        protected void DoFadeTransitionToCloseScreen(TComps comps, Action<TComps> onFadedCallback)
        {
            LoadingScreen.DisplayParams fadeParams = GetFadeTransitionParams();
            if (fadeParams.style == LoadingScreen.DisplayStyle.NONE)
            {
                AddCallback(onFadedCallback);
                return;
            }

            comps.screens.LoadingQueue.AddTask(new LoadInstantly(fadeParams, LoadingScreen.Tags.None, () =>
            {
                AddCallback(onFadedCallback);
            }));
        }

        /// <summary>
        /// Shows the visual while _open is set, hides it otherwise (IsOpen may depend on the
        /// visual itself).
        /// </summary>
        protected void RefreshVisualVisible()
        {
            if (_visual != null)
            {
                _visual.SetVisible(_open);
            }
        }

        /// <summary>
        /// Forgets the visual without notifying anyone; for screens that release their visual
        /// themselves.
        /// </summary>
        protected void ClearVisual()
        {
            _visual = null;
        }

        /// <summary>
        /// Signals are offered from a copy, since a consumed signal also removes the signals
        /// related to it.
        /// </summary>
        private void ApplyInputs(TVisual visual, TComps comps)
        {
            if (comps.input.inputSignals == null || comps.input.inputSignals.Count == 0)
            {
                return;
            }

            using (GenericPools.GetList(out List<InputSignal> signals))
            {
                signals.AddRange(comps.input.inputSignals);
                foreach (InputSignal inputSignal in signals)
                {
                    if (!comps.input.inputSignals.Contains(inputSignal))
                    {
                        continue;
                    }

                    if (visual.ApplyScreenInput(inputSignal, comps))
                    {
                        _inputDetected = true;
                        comps.input.ConsumeInput(inputSignal.InputAction);
                    }
                }
            }
        }
    }
}
