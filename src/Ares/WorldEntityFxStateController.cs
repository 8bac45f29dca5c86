/*
 * Drives the visual state of one world entity by linking its entity controller, the VFX system, an
 * animation service and a serialized FxStateChangeList. OnEntityControllerFullyInitialized wires
 * up data viewers, equipment notifications, highlight renderers, the change list and the animation
 * service. VfxSystemInitController stores the FX request and allows spawning, and Spawn then
 * activates the Spawn state. Each VfxSystemUpdateController call advances the change list and then
 * notifies registered callbacks. State queries, activations and rollbacks go to the change list
 * first and then to the bound motion FX instance. Intro, outro and motion FX instances are
 * registered as handles and resolved lazily through the FX request.
 */
using Cinemachine;

using System;
using System.Collections.Generic;

using LansaLix;
using LansaLix.EcsEventSystem;
using LansaLix.Playables;
using LansaLix.SharedDataLoader;

using UnityEngine;
using UnityEngine.Playables;

namespace LansaLix.Ares
{
    [AddComponentMenu("World Entity FxState Controller")]
    [AssertNotNullCustom]
    public class WorldEntityFxStateController : MonoBehaviour, IDataViewerFxStateController, IFxStateController
    {
        /// <summary>
        /// Only exposed through AllowDefaultFx; nothing in this class branches on it.
        /// </summary>
        [SerializeField, Tooltip("Automatically attach default Intro/Outro FX if no custom variants are slotted (where applicable)"), Space()]
        bool allowDefaultFx = true;

        /// <summary>
        /// Fallback highlight path: SetHighlight toggles it only when fxHighlight is absent or
        /// declines the request, and UpdateHighlightRenderers feeds it renderers and the entity
        /// handle.
        /// </summary>
        [SerializeField]
        protected Highlighters.Highlighter highlighter;

        /// <summary>
        /// These three asset references are surfaced only as GUID strings through the AssetGuid*Fx
        /// properties, which yield an empty string when a reference is null.
        /// </summary>
        [SerializeField, Space, Tooltip("Optional asset for custom Intro visuals")]
        ArtemisAssetReferenceT<FxIntro> assetCustomSpawnFx = null;

        [SerializeField, Tooltip("Optional asset for custom Outro visuals")]
        ArtemisAssetReferenceT<FxOutro> assetCustomDespawnFx = null;

        [Tooltip("Optional asset for custom Motion visuals")]
        [SerializeField]
        ArtemisAssetReferenceT<FxStateMotion> assetCustomMotionFx = null;

        /// <summary>
        /// The AnimatorUpdater is looked up on this Animator's GameObject; if the Animator or that
        /// component is missing, InitAnimationService never initializes the animation service.
        /// </summary>
        [SerializeField, Tooltip("Optional Animator that state changes are applied to")]
        Animator optionalAnimator;

        /// <summary>
        /// Backing store for the virtual FxStateChangeList property; every call in this class goes
        /// through the property, so an override redirects all of them.
        /// </summary>
        [SerializeField] FxStateChangeList<FxStateChange> fxStateChangeList = new FxStateChangeList<FxStateChange>();

        /// <summary>
        /// Enabled and disabled along with this component; it is only initialized by
        /// InitAnimationService once an AnimatorUpdater exists.
        /// </summary>
        protected AnimationClipStateService fxAnimationService = new AnimationClipStateService();
        /// <summary>
        /// Cache for the default branch of TryGetFxConstraintLocation, refilled from children
        /// whenever it is empty and cleared on entity deinit so the next lookup rescans.
        /// </summary>
        protected List<FxConstraintHelperSourceLocator> attachmentLocators = new List<FxConstraintHelperSourceLocator>();

        protected bool didStartBehaviour;
        protected ApplicationBinding appBinding;
        /// <summary>
        /// Set on VFX init and cleared on VFX deinit; the Bound* getters need it to turn handles
        /// into instances.
        /// </summary>
        protected VisualEffectsSystem.State.IFxRequest vfxRequest;
        /// <summary>
        /// Stays null until entity init gathers it, and SetHighlight does nothing while it is null.
        /// </summary>
        protected List<Renderer> renderers;
        protected FxElementHighlight fxHighlight;
        AnimatorUpdater optionalAnimatorUpdater;

        /// <summary>
        /// Each handle pairs with a cached instance below: Register*FxInstance stores a handle and
        /// clears the cache, and the Bound* getters fill the cache on demand.
        /// </summary>
        FxHandle handleIntroFx;
        FxHandle handleOutroFx;
        FxHandle handleMotionFx;
        FxIntro instanceIntroFx;
        FxOutro instanceOutroFx;
        FxStateMotion instanceMotionFx;
        /// <summary>
        /// Dispatched once per VFX update; all listeners are removed on VFX deinit, so callers must
        /// register again after a reinit.
        /// </summary>
        Signal<VisualEffectsSystem.Components> onVfxSystemUpdateCallbacks = new Signal<VisualEffectsSystem.Components>();

        public bool DidStartBehaviour => didStartBehaviour;
        public IEntityController IEntityController { get; set; }
        public VisualEffectsSystem.State.IFxRequest VfxRequest => vfxRequest;
        public AnimationClipStateService AnimationService => fxAnimationService;
        /// <summary>
        /// Resolves lazily: with no cached instance, a valid handle and an FX request, it asks the
        /// request for the spawned instance and caches it. A failed lookup returns null and is
        /// retried on the next read. Once cached, the instance is returned without rechecking the
        /// handle until a register, despawn or VFX deinit clears it.
        /// </summary>
        public FxIntro BoundIntroFxController
        {
            get
            {
                if (instanceIntroFx == null &&
                    handleIntroFx.IsValid() &&
                    vfxRequest != null &&
                    vfxRequest.TryGetSpawnedFxInstance<FxIntro>(handleIntroFx, out var fx))
                {
                    instanceIntroFx = fx;
                }
                return instanceIntroFx;
            }
            // Used by VFX deinit to drop the cached instance after despawning it.
            protected set => instanceIntroFx = value;
        }
        public FxOutro BoundOutroFxController
        {
            get
            {
                if (instanceOutroFx == null &&
                    handleOutroFx.IsValid() &&
                    vfxRequest != null &&
                    vfxRequest.TryGetSpawnedFxInstance<FxOutro>(handleOutroFx, out var fx))
                {
                    instanceOutroFx = fx;
                }
                return instanceOutroFx;
            }
            protected set => instanceOutroFx = value;
        }
        public FxStateMotion BoundMotionFxController
        {
            get
            {
                if (instanceMotionFx == null &&
                    handleMotionFx.IsValid() &&
                    vfxRequest != null &&
                    vfxRequest.TryGetSpawnedFxInstance<FxStateMotion>(handleMotionFx, out var fx))
                {
                    instanceMotionFx = fx;
                }
                return instanceMotionFx;
            }
            protected set => instanceMotionFx = value;
        }

        #region MonoBehaviour

        /// <summary>
        /// Keeps the animation service's enabled state in step with this component.
        /// </summary>
        private void OnEnable()
        {
            fxAnimationService.OnEnable();
        }

        private void OnDisable()
        {
            fxAnimationService.OnDisable();
        }

        /// <summary>
        /// Set once and never reset here; exposed as DidStartBehaviour.
        /// </summary>
        private void Start()
        {
            didStartBehaviour = true;
        }

        #endregion

        #region Events/Callbacks

        /// <summary>
        /// The this == null check uses Unity's destroyed-object equality, so a destroyed component
        /// skips registration. Registration is deferred to the callback that runs once the binding
        /// reports the app bound.
        /// </summary>
        protected void RegisterDataViewers()
        {
            if (this == null)
            {
                return;
            }

            appBinding = gameObject.FindApplicationBinding(expectToFind: true);
            if (appBinding != null)
            {
                appBinding.NotifyWhenAppBound(() =>
                {
                    appBinding.RegisterViewer<IDataViewerFxStateController>(this);
                });
            }
        }

        /// <summary>
        /// Runs only if RegisterDataViewers found a binding; appBinding itself is kept afterwards.
        /// </summary>
        protected void UnregisterDataViewers()
        {
            if (appBinding != null)
            {
                appBinding.UnRegisterAllViewers<WorldEntityFxStateController>(this);
            }
        }

        /// <summary>
        /// Listeners receive the VFX components each update, after the change list has processed
        /// them.
        /// </summary>
        public void RegisterVfxSystemUpdateCallback(Action<VisualEffectsSystem.Components> callback)
        {
            onVfxSystemUpdateCallbacks.AddListener(callback);
        }

        #endregion

        #region Visual

        /// <summary>
        /// Guards run in order: no renderers gathered yet, a destroyed component, or a GameObject
        /// tagged NoHighlight all make this a no-op. An FxElementHighlight that returns true
        /// handles the request alone. Otherwise the highlighter's enabled flag is written only when
        /// it differs from the requested state.
        /// </summary>
        public void SetHighlight(bool active)
        {
            if (renderers == null)
            {
                return;
            }
            if (this == null)
            {
                return;
            }
            if (gameObject.CompareTag("NoHighlight"))
            {
                return;
            }

            if (fxHighlight != null && fxHighlight.SetHighlight(active))
            {
                return;
            }

            if ( highlighter != null && highlighter.enabled != active )
            {
                highlighter.enabled = active;
            }
        }

        /// <summary>
        /// Uses TryGetComponent, so only an EquipmentVisualController on this same GameObject is
        /// subscribed, not one on a child.
        /// </summary>
        private void RegisterForEquipmentChangedNotification()
        {
            if (this == null)
            {
                return;
            }

            if (gameObject.TryGetComponent<EquipmentVisualController>(out var equipment))
            {
                equipment.onVisualEquipmentChanged += OnEquipmentChanged;
            }
        }

        /// <summary>
        /// Mirrors the subscription; it must find the same component to detach the handler.
        /// </summary>
        private void UnregisterForEquipmentChangedNotification()
        {
            if (this == null)
            {
                return;
            }

            if (gameObject.TryGetComponent<EquipmentVisualController>(out var equipment))
            {
                equipment.onVisualEquipmentChanged -= OnEquipmentChanged;
            }
        }

        /// <summary>
        /// Re-gathers the outline renderers and pushes them to the highlighter, so highlighting
        /// follows the new equipment visuals.
        /// </summary>
        private void OnEquipmentChanged()
        {
            renderers = EquipmentVisualHelper.GatherRenderersForOutline(gameObject);

            UpdateHighlightRenderers();
        }

        #endregion

        #region Camera

        /// <summary>
        /// Public virtual entry points forward to protected *Internal methods, so an override can
        /// add behaviour and still reach the base step; camera binding itself belongs to the change
        /// list.
        /// </summary>
        public virtual void BindCamera(CinemachineBrain worldCameraBrain, CinemachineVirtualCamera worldVirtualCamera = null)
        {
            BindCameraInternal(worldCameraBrain, worldVirtualCamera);
        }

        protected void BindCameraInternal(CinemachineBrain worldCameraBrain, CinemachineVirtualCamera worldVirtualCamera)
        {
            FxStateChangeList.BindCamera(worldCameraBrain, worldVirtualCamera);
        }

        public virtual void UnbindCamera()
        {
            UnbindCameraInternal();
        }

        protected void UnbindCameraInternal()
        {
            FxStateChangeList.UnbindCamera();
        }

        #endregion

        #region IFxStateController

        /// <summary>
        /// Falls back to "(null)" once the component is destroyed, so logging never touches a dead
        /// gameObject.
        /// </summary>
        public string DebugName => (this != null) ? gameObject.name : "(null)";
        /// <summary>
        /// GroundCenter yields this transform and true. AttachedFxSource scans the active
        /// FxController instances for this entity and returns the first locator whose option
        /// matches; the finally block disposes the enumerator even on that early return. Any other
        /// option scans child locators, including inactive ones. Any miss jumps to the None case,
        /// which still assigns this transform but returns false, so callers get a usable fallback
        /// along with the failure flag.
        /// </summary>
        public virtual bool TryGetFxConstraintLocation(FxConstraintLocationOption option, out Transform location)
        {
            switch (option)
            {
                case FxConstraintLocationOption.GroundCenter:
                    location = transform;
                    return true;

                case FxConstraintLocationOption.AttachedFxSource:
                    if (VfxRequest != null && EntityHandle.IsValid)
                    {
                        var enumerator = VfxRequest.GetActiveFxInstancesEnumerator<FxController>();
                        try
                        {
                            while (enumerator.MoveNext(EntityHandle))
                            {
                                foreach (FxConstraintHelperSourceLocator locator in enumerator.Current.AttachmentLocators)
                                {
                                    if (locator.attachmentOption == option)
                                    {
                                        location = locator.transform;
                                        return true;
                                    }
                                }
                            }
                        }
                        finally { enumerator.Dispose(); }
                    }
                    goto case FxConstraintLocationOption.None;

                default:
                    if (attachmentLocators.Count == 0)
                    {
                        GetComponentsInChildren(true, attachmentLocators);
                    }
                    foreach (FxConstraintHelperSourceLocator locator in attachmentLocators)
                    {
                        if (locator.attachmentOption == option)
                        {
                            location = locator.transform;
                            return true;
                        }
                    }
                    goto case FxConstraintLocationOption.None;

                case FxConstraintLocationOption.None:
                    location = transform;
                    return false;
            }
        }

        public string AssetGuidIntroFx => assetCustomSpawnFx?.AssetGUID ?? string.Empty;
        public string AssetGuidOutroFx => assetCustomDespawnFx?.AssetGUID ?? string.Empty;
        public string AssetGuidMotionFx => assetCustomMotionFx?.AssetGUID ?? string.Empty;
        /// <summary>
        /// An entity cannot be interacted with while an intro is active in either the change list
        /// or the motion FX.
        /// </summary>
        public virtual bool CanInteract
        {
            get
            {
                if (IsIntroStateActive)
                {
                    return false;
                }

                return true;
            }
        }

        /// <summary>
        /// The Unity instance ID serves as the spawn id, or 0 once the component is destroyed.
        /// </summary>
        public int SpawnId => (this != null) ? gameObject.GetInstanceID() : 0;
        /// <summary>
        /// Invalid until assigned; it is copied into the change list during entity init and reset
        /// to invalid on deinit.
        /// </summary>
        public EntityHandle EntityHandle { get; set; } = EntityHandle.InvalidEntity;
        public bool AllowDefaultFx => allowDefaultFx;

        public bool IsVfxInitialized { get; set; } = false;
        public bool CanSpawn { get; set; } = false;
        public bool IsSpawned { get; set; } = false;
        /// <summary>
        /// Playback needs both VFX init and the GameObject being active in the hierarchy; IsPlaying
        /// returns false without asking the change list when it can't play.
        /// </summary>
        public bool CanPlay => IsVfxInitialized && IsVisible;
        public bool IsPlaying => CanPlay ? FxStateChangeList.IsPlaying : false;
        public bool IsWaitingToPlay { get; set; } = false;
        public bool IsVisible => (this != null) ? gameObject.activeInHierarchy : false;
        public Transform RootTransform => transform;

        /// <summary>
        /// A new handle invalidates the cached instance, so the next Bound* read resolves the
        /// instance behind the new handle.
        /// </summary>
        public void RegisterIntroFxInstance(FxHandle handleSpawnFx)
        {
            handleIntroFx = handleSpawnFx;
            instanceIntroFx = null;
        }
        public void RegisterOutroFxInstance(FxHandle handleDespawnFx)
        {
            handleOutroFx = handleDespawnFx;
            instanceOutroFx = null;
        }
        public void RegisterMotionFxInstance(FxHandle handleMotionFx)
        {
            this.handleMotionFx = handleMotionFx;
            instanceMotionFx = null;
        }

        /// <summary>
        /// Empty in the base class; a subclass may override it.
        /// </summary>
        public virtual void RegisterTargetingFxInstance(FxHandle handleTargetingFx)
        {
        }
        /// <summary>
        /// Visibility goes through the entity controller, and the call is skipped when
        /// IsNullOrDestroyed reports the controller gone.
        /// </summary>
        public void SetVisible(bool isVisible)
        {
            if (!IEntityController.IsNullOrDestroyed())
            {
                IEntityController.SetEntityVisible(isVisible);
            }
        }

        /// <summary>
        /// The IsSpawned guard keeps a repeated Spawn from resetting the change list and restarting
        /// the Spawn state.
        /// </summary>
        public virtual void Spawn()
        {
            if (!IsSpawned)
            {
                OnSpawnInternal();
            }
        }
        /// <summary>
        /// Marks the entity spawned, blocks further spawns, clears previous state, then activates
        /// Spawn with no prediction id and FxStateOption.None rather than the default exclusive
        /// activation.
        /// </summary>
        protected void OnSpawnInternal()
        {
            IsSpawned = true;
            CanSpawn = false;
            FxStateChangeList.Reset();

            ActivateFxState(FxState.Spawn, PredictionId.Invalid, FxStateOption.None);
        }

        public virtual void Despawn()
        {
            if (IsSpawned)
            {
                OnDespawnInternal();
            }
        }
        /// <summary>
        /// Handles are invalidated and caches dropped before the change list is cleared, so the
        /// Bound* getters return null until new handles arrive. The instances are not despawned
        /// here. IsSpawned is cleared last, after the camera is unbound and the entity hidden.
        /// </summary>
        protected void OnDespawnInternal()
        {
            Stop();
            handleIntroFx.Invalidate();
            handleOutroFx.Invalidate();
            handleMotionFx.Invalidate();
            instanceIntroFx = null;
            instanceOutroFx = null;
            instanceMotionFx = null;

            FxStateChangeList.DeactivateAllFxStates();

            UnbindCamera();

            SetVisible(false);
            IsSpawned = false;
        }

        public virtual void Respawn()
        {
            OnRespawnInternal();
        }
        /// <summary>
        /// Despawn is a no-op when the entity isn't spawned; either way CanSpawn is raised so a
        /// later Spawn can proceed.
        /// </summary>
        protected void OnRespawnInternal()
        {
            Despawn();
            CanSpawn = true;
        }

        public virtual void Play()
        {
            OnPlayInternal();
        }
        /// <summary>
        /// In the base class, playing only makes the entity visible.
        /// </summary>
        protected void OnPlayInternal()
        {
            SetVisible(true);
        }

        /// <summary>
        /// OnStopInternal is empty, so Stop does nothing unless a subclass overrides it.
        /// </summary>
        public virtual void Stop()
        {
            OnStopInternal();
        }
        protected void OnStopInternal()
        {
        }

        public virtual void OnEntityControllerFullyInitialized()
        {
            OnEntityControllerFullyInitializedInternal();
        }
        /// <summary>
        /// Order matters here. EntityHandle must already be valid, or UpdateHighlightRenderers
        /// pushes nothing. The change list is initialized before InitAnimationService, because a
        /// successful init registers the service with that list.
        /// </summary>
        protected void OnEntityControllerFullyInitializedInternal()
        {
            RegisterDataViewers();

            RegisterForEquipmentChangedNotification();

            renderers = EquipmentVisualHelper.GatherRenderersForOutline(gameObject);
            UpdateHighlightRenderers();

            FxStateChangeList.Initialize(this, DebugName);
            FxStateChangeList.EntityHandle = EntityHandle;

            InitAnimationService();
        }
        /// <summary>
        /// All three must hold; with an invalid entity handle the highlighter is left untouched
        /// even when renderers exist.
        /// </summary>
        private void UpdateHighlightRenderers()
        {
            if (highlighter != null && renderers != null && EntityHandle != EntityHandle.InvalidEntity)
            {
                highlighter.SetRenderers(renderers);
                highlighter.SetupHighlighter(EntityHandle.Handle);
            }
        }
        public virtual void OnEntityControllerDeinitialized()
        {
            OnEntityControllerDeinitializedInternal();
        }
        /// <summary>
        /// VFX deinit runs first so the FX request can still resolve and despawn bound instances.
        /// The renderer list is emptied but not nulled. The entity controller and handle are
        /// released last, after every subsystem has been torn down.
        /// </summary>
        protected void OnEntityControllerDeinitializedInternal()
        {
            VfxSystemDeinitController();

            renderers?.Clear();

            FxStateChangeList.Deinitialize();
            DeinitAnimationService();

            UnregisterDataViewers();
            UnregisterForEquipmentChangedNotification();

            attachmentLocators.Clear();

            IEntityController = null;

            EntityHandle = EntityHandle.InvalidEntity;
        }

        public virtual void VfxSystemInitController(VisualEffectsSystem.State.IFxRequest fxRequest = null, VisualEffectsSystem.Components comps = null)
        {
            OnVfxSystemInitInternal(fxRequest, comps);
        }
        /// <summary>
        /// Idempotent through IsVfxInitialized; the flag is set even when fxRequest is null, and
        /// CanSpawn is raised on that first call.
        /// </summary>
        protected void OnVfxSystemInitInternal(VisualEffectsSystem.State.IFxRequest fxRequest, VisualEffectsSystem.Components comps)
        {
            if (IsVfxInitialized)
            {
                return;
            }
            IsVfxInitialized = true;

            fxHighlight = GetComponentInChildren<FxElementHighlight>(includeInactive: true);
            if (fxHighlight != null)
            {
                fxHighlight.VfxSystemInitController();
            }

            CanSpawn = true;
            vfxRequest = fxRequest;
        }

        public virtual void VfxSystemDeinitController()
        {
            OnVfxSystemDeinitInternal();
        }
        /// <summary>
        /// The flag is cleared first, so a second call returns early. Listeners are removed last,
        /// after the instances are despawned and the request is dropped.
        /// </summary>
        protected void OnVfxSystemDeinitInternal()
        {
            if (!IsVfxInitialized)
            {
                return;
            }
            IsVfxInitialized = false;

            // vfxRequest is cleared only after the Bound* getters below are read, so an instance
            // that was never cached is still resolved from its handle and despawned.
            BoundIntroFxController?.Despawn(true);
            BoundIntroFxController = null;

            BoundOutroFxController?.Despawn(true);
            BoundOutroFxController = null;

            BoundMotionFxController?.Despawn(true);
            BoundMotionFxController = null;

            vfxRequest = null;

            onVfxSystemUpdateCallbacks.RemoveAllListeners();
        }

        /// <summary>
        /// Empty hooks in the base class; a subclass may override them to react to ECS events and
        /// turn phases.
        /// </summary>
        public virtual void NotifyEcsEvent(LansaLix.EcsEventSystem.Event evt, WorldState.IReadonly worldStateRo, AssetLibrary assetLibrary)
        {
        }
        public virtual void NotifyTurnPhaseAdvanced(TurnPhase newTurnPhase, VisualEffectsSystem.Components comps)
        {
        }

        #endregion

        #region IFxStateElement

        public virtual IFxStateChangeList FxStateChangeList => fxStateChangeList;
        public AnimationClipStateService FxStateAnimationService => fxAnimationService;
        /// <summary>
        /// Fetched lazily from the optional Animator's GameObject and cached once found; a missing
        /// Animator or component keeps returning null.
        /// </summary>
        public virtual AnimatorUpdater FxStateAnimatorUpdater
        {
            get
            {
                if (optionalAnimatorUpdater == null && optionalAnimator != null)
                {
                    optionalAnimatorUpdater = optionalAnimator.GetComponent<AnimatorUpdater>();
                }
                return optionalAnimatorUpdater;
            }
        }

        /// <summary>
        /// This and the following state queries check the change list first, then fall back to the
        /// bound motion FX, and return false when neither has a motion instance or match.
        /// </summary>
        public virtual bool HasIntroState
        {
            get
            {
                if (FxStateChangeList.HasIntroState)
                {
                    return true;
                }

                return BoundMotionFxController?.HasIntroState ?? false;
            }
        }
        public virtual bool IsIntroStateActive
        {
            get
            {
                if (FxStateChangeList.IsIntroStateActive)
                {
                    return true;
                }

                return BoundMotionFxController?.IsIntroStateActive ?? false;
            }
        }
        /// <summary>
        /// Deactivating Intro reaches both the change list and the motion FX, which clears
        /// IsIntroStateActive and lets CanInteract become true.
        /// </summary>
        public virtual void SetIntroStateCompleted()
        {
            DeactivateFxState(FxState.Intro);
        }

        public virtual bool HasOutroState
        {
            get
            {
                if (FxStateChangeList.HasOutroState)
                {
                    return true;
                }

                return BoundMotionFxController?.HasOutroState ?? false;
            }
        }
        public virtual bool IsOutroStateActive
        {
            get
            {
                if (FxStateChangeList.IsOutroStateActive)
                {
                    return true;
                }

                return BoundMotionFxController?.IsOutroStateActive ?? false;
            }
        }
        public virtual void SetOutroStateCompleted()
        {
            DeactivateFxState(FxState.Outro);
        }
        /// <summary>
        /// A plain settable flag; nothing in this class reads it.
        /// </summary>
        public virtual bool IsWaitingToActivateOutro { get; set; } = false;

        public virtual bool HasFxState(FxState fxState)
        {
            if (FxStateChangeList.HasFxState(fxState))
            {
                return true;
            }

            return BoundMotionFxController?.HasFxState(fxState) ?? false;
        }
        public virtual bool IsFxStateActive(FxState fxState)
        {
            if (FxStateChangeList.IsFxStateActive(fxState))
            {
                return true;
            }

            return BoundMotionFxController?.IsFxStateActive(fxState) ?? false;
        }
        public bool IsFxStatePlaying(FxState fxState)
        {
            if (FxStateChangeList.IsFxStatePlaying(fxState))
            {
                return true;
            }

            return BoundMotionFxController?.IsFxStatePlaying(fxState) ?? false;
        }
        /// <summary>
        /// Unlike the other queries, timelines are looked up only in the change list, never in the
        /// motion FX.
        /// </summary>
        public bool HasFxStateTimeline(FxState fxState)
        {
            if (FxStateChangeList.HasFxStateTimeline(fxState))
            {
                return true;
            }

            return false;
        }

        #endregion

        #region Animation

        /// <summary>
        /// Returns false if the service is already initialized, no AnimatorUpdater exists, or the
        /// service fails to initialize. On success it registers the service with the change list,
        /// subscribes the five clip and state handlers, and then calls the
        /// OnAnimationServiceInitialized hook.
        /// </summary>
        public bool InitAnimationService()
        {
            if (fxAnimationService.IsInitialized)
            {
                return false;
            }

            if (FxStateAnimatorUpdater != null)
            {
                FxStateAnimatorUpdater.Initialize();
                fxAnimationService.Initialize(FxStateAnimatorUpdater, DebugName, EntityHandle.Handle);
                if (fxAnimationService.IsInitialized)
                {
                    FxStateChangeList.RegisterAnimationService(fxAnimationService);
                    FxStateAnimationService.NotifyClipStarted.AddListener(OnAnimationServiceClipStarted);
                    FxStateAnimationService.NotifyClipAnimationEvent.AddListener(OnAnimationServiceAnimEvent);
                    FxStateAnimationService.NotifyClipFinished.AddListener(OnAnimationServiceClipFinished);
                    FxStateAnimationService.NotifyClipPlaybackAllDone.AddListener(OnAnimationServiceAllClipsFinished);
                    FxStateAnimationService.NotifyAnimatorStateChanged.AddListener(OnAnimationServiceAnimatorStateStarted);

                    OnAnimationServiceInitialized();
                    return true;
                }
            }

            return false;
        }
        /// <summary>
        /// Unsubscribes the same five handlers and runs the deinit hook before the service shuts
        /// down. The updater is deinitialized even if the service never initialized.
        /// </summary>
        public void DeinitAnimationService()
        {
            if (fxAnimationService.IsInitialized)
            {
                FxStateAnimationService.NotifyClipStarted.RemoveListener(OnAnimationServiceClipStarted);
                FxStateAnimationService.NotifyClipAnimationEvent.RemoveListener(OnAnimationServiceAnimEvent);
                FxStateAnimationService.NotifyClipFinished.RemoveListener(OnAnimationServiceClipFinished);
                FxStateAnimationService.NotifyClipPlaybackAllDone.RemoveListener(OnAnimationServiceAllClipsFinished);
                FxStateAnimationService.NotifyAnimatorStateChanged.RemoveListener(OnAnimationServiceAnimatorStateStarted);

                OnAnimationServiceDeinitialized();

                fxAnimationService.Deinitialize();
            }
            if (FxStateAnimatorUpdater != null)
            {
                FxStateAnimatorUpdater.Deinitialize();
            }
        }

        /// <summary>
        /// Empty hooks, called right after init succeeds and just before the service deinitializes.
        /// </summary>
        public virtual void OnAnimationServiceInitialized()
        {
        }
        public virtual void OnAnimationServiceDeinitialized()
        {
        }

        protected virtual void OnAnimationServiceClipStarted(string stateName, AnimationClip clip)
        {
            OnAnimationServiceClipStartedInternal(stateName, clip);
        }
        /// <summary>
        /// Clip starts are forwarded only to the motion FX; nothing is sent to the ECS.
        /// </summary>
        protected void OnAnimationServiceClipStartedInternal(string stateName, AnimationClip clip)
        {
            BoundMotionFxController?.OnAnimationServiceClipStarted(clip);
        }

        protected virtual void OnAnimationServiceAnimEvent(AnimationEvent unityAnimEvent)
        {
            OnAnimationServiceAnimEventInternal(unityAnimEvent);
        }
        /// <summary>
        /// A Unity animation event becomes an ECS event only when a binding exists, the entity
        /// handle is valid and UnitAnimationSystem can translate it; otherwise it is dropped.
        /// </summary>
        protected void OnAnimationServiceAnimEventInternal(AnimationEvent unityAnimEvent)
        {
            if (appBinding != null)
            {
                if (EntityHandle.IsValid &&
                    UnitAnimationSystem.TryGetEcsAnimationEvent(unityAnimEvent, EntityHandle, out var evt))
                {
                    appBinding.SendEvent(evt);
                }
            }
        }

        protected virtual void OnAnimationServiceClipFinished(string stateName, AnimationClip clip)
        {
            OnAnimationServiceClipFinishedInternal(stateName, clip);
        }
        /// <summary>
        /// Each finished clip sends one EventAnimationComplete when a binding and a valid handle
        /// exist. The motion FX is told regardless of the binding.
        /// </summary>
        protected void OnAnimationServiceClipFinishedInternal(string stateName, AnimationClip clip)
        {
            if (appBinding != null)
            {
                if (EntityHandle.IsValid)
                {
                    appBinding.SendEvent(EventAnimationComplete.Create(EntityHandle));
                }
            }

            BoundMotionFxController?.OnAnimationServiceClipFinished(stateName, clip);
        }

        protected virtual void OnAnimationServiceAllClipsFinished()
        {
            OnAnimationServiceAllClipsFinishedInternal();
        }
        /// <summary>
        /// After every clip finishes during an outro, the entity is hidden only when no outro FX
        /// instance is bound; with one bound, visibility is left unchanged.
        /// </summary>
        protected void OnAnimationServiceAllClipsFinishedInternal()
        {
            if (IsOutroStateActive)
            {
                if (BoundOutroFxController == null)
                {
                    SetVisible(false);
                }
            }
        }

        protected virtual void OnAnimationServiceAnimatorStateStarted(int stateShortNameHash, int stateFullPathHash, AnimationClip clip, bool looped)
        {
            OnAnimationServiceAnimatorStateStartedInternal(stateShortNameHash, stateFullPathHash, clip, looped);
        }
        protected void OnAnimationServiceAnimatorStateStartedInternal(int stateShortNameHash, int stateFullPathHash, AnimationClip clip, bool looped)
        {
            BoundMotionFxController?.OnAnimationServiceAnimatorStateStarted(stateShortNameHash, stateFullPathHash, clip, looped);
        }

        #endregion

        #region State Change

        /// <summary>
        /// The |= operator does not short-circuit, so both the change list and the motion FX always
        /// receive the activation. The result is true if either changed: for example, list false
        /// and motion true give true.
        /// </summary>
        public virtual bool ActivateFxState(FxState fxState, PredictionId predictionId, FxStateOption options = FxStateOption.ExclusiveActivation)
        {
            bool changed = false;

            changed |= FxStateChangeList.ActivateFxState(fxState, predictionId, options);

            changed |= BoundMotionFxController?.ActivateFxState(fxState, predictionId, options) ?? false;

            return changed;
        }

        /// <summary>
        /// Empty hooks in the base class for activation and deactivation notifications.
        /// </summary>
        public virtual void OnFxStateActivated(FxState fxState)
        {
        }

        /// <summary>
        /// Deactivation reaches both targets; a missing motion FX is skipped.
        /// </summary>
        public void DeactivateFxState(FxState fxState)
        {
            FxStateChangeList.DeactivateFxState(fxState);

            BoundMotionFxController?.DeactivateFxState(fxState);
        }
        public void DeactivateAllFxStates()
        {
            FxStateChangeList.DeactivateAllFxStates();

            BoundMotionFxController?.DeactivateAllFxStates();
        }
        public virtual void OnFxStateDeactivated(FxState fxState)
        {
        }
        /// <summary>
        /// Directors come only from the change list.
        /// </summary>
        public bool TryGetFxStateDirector(FxState fxState, out PlayableDirector director)
        {
            return FxStateChangeList.TryGetFxStateDirector(fxState, out director);
        }
        /// <summary>
        /// Same both-targets pattern as ActivateFxState: each rollback runs, and the results are
        /// OR-ed.
        /// </summary>
        public bool RollBackFxStateWithPredictionId(PredictionId rollBackId)
        {
            bool changed = false;

            changed |= FxStateChangeList.RollBackFxStateWithPredictionId(rollBackId);

            changed |= BoundMotionFxController?.RollBackFxStateWithPredictionId(rollBackId) ?? false;

            return changed;
        }

        #endregion

        #region IFxTransformHandlers

        /// <summary>
        /// All three transform handlers report the root transform of this GameObject.
        /// </summary>
        public Vector3 GetFxPosition()
        {
            return transform.position;
        }

        public Quaternion GetFxRotation()
        {
            return transform.rotation;
        }

        public Transform GetFxTransform()
        {
            return transform;
        }

        #endregion

        #region VFX ECS Hook

        public virtual void VfxSystemUpdateController(VisualEffectsSystem.Components comps, float deltaTime)
        {
            OnVfxSystemUpdateControllerInternal(comps, deltaTime);
        }
        /// <summary>
        /// The change list updates before callbacks dispatch, so listeners observe the state after
        /// this frame's update.
        /// </summary>
        protected void OnVfxSystemUpdateControllerInternal(VisualEffectsSystem.Components comps, float deltaTime)
        {
            FxStateChangeList.UpdateFxState(comps);

            onVfxSystemUpdateCallbacks.Dispatch(comps);
        }

        #endregion

        #region Readonly

        /// <summary>
        /// Read-only surface offering interactivity and a per-state activity query.
        /// </summary>
        public interface IReadonly
        {
            bool CanInteract { get; }
            bool IsEntityFxStateActive(FxState fxState);
        }

        #endregion
    }
}
