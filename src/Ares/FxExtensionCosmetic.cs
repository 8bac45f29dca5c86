/*
 * Base for cosmetic effect extensions: by default every condition passes and any requested effect
 * state is accepted unchanged, and subclasses override these hooks. Init caches the parent when it
 * is an FxStateCosmetic and deinit clears it, each before handing off to the general extension
 * init or deinit.
 */
using LansaLix.SharedDataLoader;
using UnityEngine;

namespace LansaLix.Ares {
    [AddComponentMenu("")]
    public class FxExtensionCosmetic : FxExtension {
        /// <summary>
        /// Null when the parent passed to init is not an FxStateCosmetic, and after deinit.
        /// </summary>
        protected FxStateCosmetic parentFxCosmetic;

        public virtual bool AreAllRequiredConditionsTrue(WorldEngine.IReadonly worldEngineRo, WorldState.IReadonly worldStateRo, AssetLibrary assetLibrary) {
            return true;
        }

        public virtual FxState OnFxStateChangeRequest(FxState newFxState) {
            return newFxState;
        }

        public override void OnVfxSystemInitController(FxController parent, VisualEffectsSystem.State.IFxRequest fxRequest = null, VisualEffectsSystem.Components comps = null) {
            OnVfxSystemInitCosmeticInternal(parent, fxRequest, comps);
        }

        protected void OnVfxSystemInitCosmeticInternal(FxController parent, VisualEffectsSystem.State.IFxRequest fxRequest, VisualEffectsSystem.Components comps) {
            if (parent is FxStateCosmetic fxStateCosmetic) {
                parentFxCosmetic = fxStateCosmetic;
            }

            OnVfxSystemInitInternal(parent, fxRequest, comps);
        }

        public override void OnVfxSystemDeinitController() {
            OnVfxSystemDeinitCosmeticInternal();
        }

        protected void OnVfxSystemDeinitCosmeticInternal() {
            parentFxCosmetic = null;

            OnVfxSystemDeinitInternal();
        }
    }
}
