/*
 * Spawns the parent cosmetic's optional effect at this component's position each time the bound
 * unit reports a footstep. The callback is registered on bind and removed on unbind through the
 * parent's bound unit, before the base unbinding runs.
 */
using UnityEngine;

namespace LansaLix.Ares {
    [AddComponentMenu("FxExtension Cosmetic Footsteps")]
    public class FxExtensionCosmeticFootsteps : FxExtensionCosmetic {
        public override void OnBindEntityController(WorldUnitController unitCtrlOwner) {
            OnBindEntityControllerInternal(unitCtrlOwner);
            unitCtrlOwner.AddFootstepCallback(OnFootstep);
        }

        public override void OnUnbindEntityController() {
            if (parentFxCosmetic != null && parentFxCosmetic.BoundUnitController != null) {
                parentFxCosmetic.BoundUnitController.RemoveFootstepCallback(OnFootstep);
            }
            base.OnUnbindEntityController();
        }

        private void OnFootstep(FootstepSoundType type) {
            // Each spawned effect auto-releases; the footstep type is not used.
            if ((vfxRequest != null) && vfxRequest.TrySpawnFx<FxController>(FxAssetCategory.Cosmetics, parentFxCosmetic.AssetAddressOptionalSpawnableFx,
                FxDespawnMode.AutoRelease, PredictionId.Invalid, out var handle, out var fx)) {
                fx.Play();
                fx.SetFxPosition(transform.position);
            }
        }
    }
}
