/*
 * Declares what an fx state controller offers: its fx states can be queried, activated under a
 * prediction id with FxStateOption flags, deactivated singly or all at once, and rolled back by
 * that id, while the visual effects system initializes and updates the controller through the last
 * two members.
 */
using UnityEngine;
using UnityEngine.Playables;

namespace LansaLix.Ares
{
    /// <summary>
    /// Owner of an fx state change list: effects and entity controllers whose fx states (intro,
    /// outro, died, ...) can be activated, queried and rolled back by prediction id.
    /// </summary>
    public interface IFxStateController : IHasUnityObjectNullCheck
    {
        IFxStateChangeList FxStateChangeList { get; }
        bool HasIntroState { get; }
        bool IsIntroStateActive { get; }
        bool HasOutroState { get; }
        bool IsWaitingToActivateOutro { get; set; }
        bool IsOutroStateActive { get; }
        bool HasFxState(FxState fxState);
        bool IsFxStateActive(FxState fxState);
        bool IsFxStatePlaying(FxState fxState);
        /// <summary>
        /// With no options given, activation is exclusive; flags combine with |, as in
        /// ExclusiveActivation | OnlyIfNeverActivated.
        /// </summary>
        bool ActivateFxState(FxState fxState, PredictionId predictionId, FxStateOption options = FxStateOption.ExclusiveActivation);
        void OnFxStateActivated(FxState fxState);
        void DeactivateFxState(FxState fxState);
        void DeactivateAllFxStates();
        void OnFxStateDeactivated(FxState fxState);
        bool TryGetFxStateDirector(FxState fxState, out PlayableDirector director);
        bool RollBackFxStateWithPredictionId(PredictionId rollBackId);
        bool IsVisible { get; }
        void SetVisible(bool isVisible);
        Vector3 GetFxPosition();
        Transform GetFxTransform();
        /// <summary>
        /// Both arguments default to null, so a caller may initialize with neither a request nor
        /// components.
        /// </summary>
        void VfxSystemInitController(VisualEffectsSystem.State.IFxRequest fxRequest = null, VisualEffectsSystem.Components comps = null);
        void VfxSystemUpdateController(VisualEffectsSystem.Components comps, float deltaTime);
    }
}
