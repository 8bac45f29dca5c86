/*
 * Declares what a controller needs from its list of fx states. It covers set-up and tear-down,
 * binding to an entity's renderers and to cameras, and activating or deactivating FxState entries
 * with a PredictionId and options. It also covers rolling back by PredictionId and a per-update
 * call that takes the visual effects system's components. Intro and outro states have their own
 * queries, separate from the general FxState ones.
 */
using System.Collections.Generic;
using Cinemachine;
using UnityEngine;
using UnityEngine.Playables;
using LansaLix.Playables;

namespace LansaLix.Ares
{
    /// <summary>
    /// The fx states of one controller, whatever kind of entry they hold (see
    /// FxStateChangeList&lt;T&gt;).
    /// </summary>
    public interface IFxStateChangeList
    {
        EntityHandle EntityHandle { get; set; }
        int Count { get; }
        string DebugName { get; }
        AnimationClipStateService AnimationService { get; }
        bool IsPlaying { get; }
        bool HasIntroState { get; }
        bool IsIntroStateActive { get; }
        bool HasOutroState { get; }
        bool IsOutroStateActive { get; }
        bool HasFxState(FxState fxState);
        bool IsFxStateActive(FxState fxState);
        bool IsFxStatePlaying(FxState fxState);
        bool HasFxStateTimeline(FxState fxState);
        void Initialize(IFxStateController parentCtrl, string parentDebugName);
        void Deinitialize();
        void RegisterAnimationService(AnimationClipStateService animationService);
        void Reset();
        void FastForward(FxState fxState);
        bool ActivateFxState(FxState fxState, PredictionId predictionId, FxStateOption options = FxStateOption.None);
        void DeactivateFxState(FxState fxState);
        void DeactivateAllFxStates();
        void BindEntityController(IDataViewerFxStateController viewerFxStateController, List<Renderer> renderersList, FxHandle handle);
        void UnbindEntityController();
        /// <summary>
        /// The cinematic camera defaults to null, so callers may bind only the world brain and
        /// virtual camera.
        /// </summary>
        void BindCamera(CinemachineBrain worldCameraBrain, CinemachineVirtualCamera worldVirtualCamera, CinemachineVirtualCamera optionalCinematicCamera = null);
        void UnbindCamera();
        bool TryGetFxStateDirector(FxState fxState, out PlayableDirector director);
        bool RollBackFxStateWithPredictionId(PredictionId rollBackId);
        void UpdateFxState(VisualEffectsSystem.Components comps);
    }
}
