/*
 * Routes a visual effect's states (spawn, intro, outro and others) through a serialized
 * state-change list, and drives an animation clip state service from an optional Animator's
 * AnimatorUpdater. VfxSystemInitController sets up the list and updater once. Spawn initializes
 * the animation service and registers it with the list, and Despawn or VfxSystemDeinitController
 * tear it down. Play activates Spawn then Intro, Kill activates Outro, and once every clip has
 * finished while outro is active the object hides itself. Nearly every query and transition goes
 * through the virtual FxStateChangeList property, so a subclass can substitute another list.
 */
using DG.Tweening;
using LansaLix.Playables;
using LansaLix.SharedDataLoader;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.Playables;
using LansaLix.Ares;

namespace LansaLix.Ares
{
    [AddComponentMenu("FxState Controller")]
    public class FxStateController : FxController, IFxStateController, IHasUnityObjectNullCheck
    {
        /// <summary>
        /// When left unassigned, FxStateAnimatorUpdater stays null, InitAnimationService returns
        /// false and the updater is never initialized.
        /// </summary>
        [SerializeField, Tooltip("Optional Animator that state changes are applied to")]
        private Animator optionalAnimator;
        /// <summary>
        /// Backing list returned by FxStateChangeList unless a subclass overrides that property.
        /// </summary>
        [SerializeField]
        private FxStateChangeList<FxStateChange> fxStateChangeList = new FxStateChangeList<FxStateChange>();
        /// <summary>
        /// Filled lazily by the FxStateAnimatorUpdater getter rather than at startup.
        /// </summary>
        private AnimatorUpdater optionalAnimationUpdater;
        /// <summary>
        /// Created by the field initializer so it exists before OnEnable forwards the component's
        /// enable and disable to it.
        /// </summary>
        protected AnimationClipStateService fxAnimationService = new AnimationClipStateService();

        private void OnEnable()
        {
            fxAnimationService.OnEnable();
        }

        private void OnDisable()
        {
            fxAnimationService.OnDisable();
        }

        /// <summary>
        /// The internal bind runs first, and only then does the list receive
        /// BoundEntityControllerRenderers and the handle.
        /// </summary>
        public override void BindEntityFxStateController(IDataViewerFxStateController viewerFxStateController, FxHandle handle)
        {
            BindEntityFxStateControllerInternal(viewerFxStateController);
            FxStateChangeList.BindEntityController(viewerFxStateController, BoundEntityControllerRenderers, handle);
        }

        /// <summary>
        /// Undoes the binding in reverse order: the list is unbound before the internal unbind.
        /// </summary>
        public override void UnbindEntityController()
        {
            FxStateChangeList.UnbindEntityController();
            UnbindEntityControllerInternal();
        }

        #region IFxStateController

        public virtual IFxStateChangeList FxStateChangeList => fxStateChangeList;
        public bool HasIntroState => FxStateChangeList.HasIntroState;
        public bool IsIntroStateActive => FxStateChangeList.IsIntroStateActive;
        public bool HasOutroState => FxStateChangeList.HasOutroState;
        /// <summary>
        /// Plain flag that callers set and read; unlike the other members of this region, it is not
        /// backed by the list.
        /// </summary>
        public bool IsWaitingToActivateOutro { get; set; }
        public bool IsOutroStateActive => FxStateChangeList.IsOutroStateActive;
        public bool HasFxState(FxState fxState) => FxStateChangeList.HasFxState(fxState);
        public bool IsFxStateActive(FxState fxState) => FxStateChangeList.IsFxStateActive(fxState);
        public bool IsFxStatePlaying(FxState fxState) => FxStateChangeList.IsFxStatePlaying(fxState);

        public AnimationClipStateService FxStateAnimationService => fxAnimationService;

        /// <summary>
        /// While no updater is cached and an Animator is assigned, each access retries
        /// GetComponent, so an updater found later is still picked up.
        /// </summary>
        public override AnimatorUpdater FxStateAnimatorUpdater
        {
            get
            {
                if (optionalAnimationUpdater == null && optionalAnimator != null)
                {
                    optionalAnimationUpdater = optionalAnimator.GetComponent<AnimatorUpdater>();
                }

                return optionalAnimationUpdater;
            }
        }

        /// <summary>
        /// Returns true only when an updater exists and the service reports IsInitialized after
        /// Initialize; only then is the service registered with the list and the hook called.
        /// </summary>
        public bool InitAnimationService()
        {
            if (FxStateAnimatorUpdater != null)
            {
                fxAnimationService.Initialize(FxStateAnimatorUpdater, "");

                if (fxAnimationService.IsInitialized)
                {
                    FxStateChangeList.RegisterAnimationService(fxAnimationService);
                    OnAnimationServiceInitialized();
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// The guard lets the deinit hook fire only for an initialized service, and it fires before
        /// Deinitialize so overrides can still reach the service.
        /// </summary>
        public void DeinitAnimationService()
        {
            if (fxAnimationService.IsInitialized)
            {
                OnAnimationServiceDeinitialized();

                fxAnimationService.Deinitialize();
            }
        }

        public virtual void OnAnimationServiceInitialized() { }

        public virtual void OnAnimationServiceDeinitialized() { }

        public virtual void OnAnimationServiceClipStarted(AnimationClip clip) { }

        public virtual void OnAnimationServiceClipFinished(string stateName, AnimationClip clip) { }

        /// <summary>
        /// Other active states keep the object visible; only a finished outro hides it.
        /// </summary>
        public virtual void OnAnimationServiceAllClipsFinished()
        {
            if (FxStateChangeList.IsOutroStateActive)
            {
                SetVisible(false);
            }
        }

        public virtual void OnAnimationServiceAnimatorStateStarted(int stateShortNameHash, int stateFullPathHash, AnimationClip clip, bool looped) { }
        /// <summary>
        /// With no options given, activation uses ExclusiveActivation.
        /// </summary>
        public virtual bool ActivateFxState(FxState fxState, PredictionId predictionId, FxStateOption options = FxStateOption.ExclusiveActivation) => FxStateChangeList.ActivateFxState(fxState, predictionId, options);
        public virtual void OnFxStateActivated(FxState fxState) { }

        public void DeactivateFxState(FxState fxState) => FxStateChangeList.DeactivateFxState(fxState);

        public virtual void DeactivateAllFxStates() => FxStateChangeList.DeactivateAllFxStates();

        public virtual void OnFxStateDeactivated(FxState fxState) { }
        public bool TryGetFxStateDirector(FxState fxState, out PlayableDirector director) => FxStateChangeList.TryGetFxStateDirector(fxState, out director);
        public bool RollBackFxStateWithPredictionId(PredictionId rollBackId) => FxStateChangeList.RollBackFxStateWithPredictionId(rollBackId);
        #endregion

        /// <summary>
        /// CanPlay is required; after that, the list, a director or a particle system playing is
        /// enough to count as playing.
        /// </summary>
        public override bool IsPlaying
        {
            get
            {
                return CanPlay
                && (FxStateChangeList.IsPlaying || IsDirectorPlaying() || IsParticleSystemPlaying());
            }
        }

        /// <summary>
        /// The IsSpawned guard makes repeated calls no-ops, and the animation service is
        /// initialized before SpawnInternal runs.
        /// </summary>
        public override void Spawn(bool isVisible = true)
        {
            if (IsSpawned == false)
            {
                InitAnimationService();
                SpawnInternal(isVisible);
            }
        }

        public override void Despawn(bool isVisible = true)
        {
            if (IsSpawned)
            {
                DeinitAnimationService();
                DespawnInternal(isVisible);
            }
        }

        /// <summary>
        /// Both states are activated with PredictionId.Invalid, so RollBackFxStateWithPredictionId
        /// with a real id will not target them.
        /// </summary>
        public override void Play()
        {
            PlayInternal();
            ActivateFxState(FxState.Spawn, PredictionId.Invalid);
            ActivateFxState(FxState.Intro, PredictionId.Invalid);
        }

        /// <summary>
        /// Clears particles immediately and drops every state, whereas Kill by default only stops
        /// emitting and starts the outro.
        /// </summary>
        public override void Stop()
        {
            StopInternal(ParticleSystemStopBehavior.StopEmittingAndClear);
            DeactivateAllFxStates();
        }

        public override void Kill(ParticleSystemStopBehavior behavior = ParticleSystemStopBehavior.StopEmitting)
        {
            KillInternal(behavior);
            ActivateFxState(FxState.Outro, PredictionId.Invalid);
        }

        /// <summary>
        /// Runs only while IsVfxInitialized is false, and hands this controller and DebugName to
        /// the list and DebugName and SpawnId to the updater.
        /// </summary>
        public override void VfxSystemInitController(VisualEffectsSystem.State.IFxRequest fxRequest = null, VisualEffectsSystem.Components comps = null)
        {
            if (IsVfxInitialized == false)
            {
                OnVfxSystemInitInternal(fxRequest, comps, OnCreateBehavior.TrackChildParticleSystems);
                FxStateChangeList.Initialize(this, DebugName);

                if (FxStateAnimatorUpdater != null)
                {
                    FxStateAnimatorUpdater.Initialize(DebugName, SpawnId);
                }
            }
        }

        /// <summary>
        /// Tears down in order: animation service, list, updater, then the base internals.
        /// </summary>
        public override void VfxSystemDeinitController()
        {
            if (IsVfxInitialized)
            {
                DeinitAnimationService();
                FxStateChangeList.Deinitialize();

                if (FxStateAnimatorUpdater != null)
                {
                    FxStateAnimatorUpdater.Deinitialize();
                }

                OnVfxSystemDeinitInternal();
            }
        }

        public override void VfxSystemUpdateController(VisualEffectsSystem.Components comps, float deltaTime)
        {
            UpdateFxStateControllerInternal(comps, deltaTime);
        }

        /// <summary>
        /// The list updates before the base update each frame; this is protected so overrides of
        /// VfxSystemUpdateController can reuse it.
        /// </summary>
        protected void UpdateFxStateControllerInternal(VisualEffectsSystem.Components comps, float deltaTime)
        {
            FxStateChangeList.UpdateFxState(comps);
            VfxSystemUpdateControllerInternal(comps, deltaTime);
        }
    }
}
