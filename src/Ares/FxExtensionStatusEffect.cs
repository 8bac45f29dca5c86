using UnityEngine;

namespace LansaLix.Ares
{
    /// <summary>
    /// A child of a status effect's fx with fx states of its own; the status effect activates the
    /// same states on it as on itself, so both stay in step.
    /// </summary>
    [AddComponentMenu("FxExtension StatusEffect")]
    public class FxExtensionStatusEffect : FxExtension
    {
        [SerializeField]
        private FxStateChangeList<FxStateChange> fxStateChangeList = new FxStateChangeList<FxStateChange>();

        public bool ActivateFxState(FxState fxState, PredictionId predictionId, FxStateOption options = FxStateOption.ExclusiveActivation)
        {
            return fxStateChangeList.ActivateFxState(fxState, predictionId, options);
        }

        public void DeactivateAllFxStates()
        {
            fxStateChangeList.DeactivateAllFxStates();
        }

        public override void OnVfxSystemInitController(FxController parent, VisualEffectsSystem.State.IFxRequest fxRequest = null, VisualEffectsSystem.Components comps = null)
        {
            fxStateChangeList.Initialize(parent as IFxStateController, name);
            OnVfxSystemInitInternal(parent, fxRequest, comps);
        }

        public override void OnVfxSystemDeinitController()
        {
            fxStateChangeList.Deinitialize();
            OnVfxSystemDeinitInternal();
        }

        public override void OnVfxSystemUpdateController(VisualEffectsSystem.Components comps, float deltaTime)
        {
            fxStateChangeList.UpdateFxState(comps);
            VfxSystemUpdateControllerInternal(comps, deltaTime);
        }
    }
}
