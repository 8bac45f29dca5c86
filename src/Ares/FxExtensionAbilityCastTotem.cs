/*
 * Adds a totem to an ability cast's visuals. When the cast plays, a totem effect is spawned on the
 * totem tracked by a Clairvoyant ability coordinator, and if projectilesFireFromTotem is set,
 * projectiles start from that totem. Both steps do nothing when the coordinator is of another type
 * or tracks no totem.
 */
using System;
using UnityEngine;

namespace LansaLix.Ares {
    [AddComponentMenu("FxExtension AbilityCast Totem")]
    [DisallowMultipleComponent]
    public class FxExtensionAbilityCastTotem : FxExtensionAbilityCast {
        [SerializeField]
        [Tooltip("Effect that will spawn on the Totem when the Ability is triggered")]
        private ComponentReferenceFxTotem assetTotemFx;
        [SerializeField]
        [Space]
        private bool projectilesFireFromTotem;

        /// <summary>
        /// Empty when no totem asset reference is assigned.
        /// </summary>
        public string AssetAddressTotemFx => assetTotemFx?.AssetGUID ?? String.Empty;

        /// <summary>
        /// Returns false and spawns nothing when there is no fx request or the spawn fails. On
        /// success the auto-released effect is bound to the totem, given the cast's destination,
        /// targeting info and default target, and played.
        /// </summary>
        public bool TrySpawnTotemFx(WorldTotemController totemController) {
            if (vfxRequest != null && vfxRequest.TrySpawnFx<FxTotem>(FxAssetCategory.Temporary, AssetAddressTotemFx, FxDespawnMode.AutoRelease, PredictionId.Invalid,
                out var handle, out var fx)) {
                fx.BindEntityController(totemController, handle);
                fx.BindTotemTargetParams(totemController.WorldPosition, parentFxAbilityCast.TargetingPositionDestination, parentFxAbilityCast.FxTargetingInfo, parentFxAbilityCast.DefaultTargetedUnitInfo);
                fx.Play();
                return true;
            }

            return false;
        }

        public override void OnAbilityCastPlay() {
            if (parentFxAbilityCast.AbilityCoordinator is FxAbilityCoordinatorClairvoyant coordinator && coordinator.TrackedTotemController != null) {
                TrySpawnTotemFx(coordinator.TrackedTotemController);
            }
        }

        public override void BindAbilityTargetParams(Vector3 abilityOriginPosition, Vector3 abilityTargetPosition,
            LansaLix.Ares.SharedSOs.TargetInfo.IReadonly targetInfo, VisualEffectsSystem.AbilityPlayedInfo abilityPlayed) {
            // The base binding runs first, so the origin set below is applied after it.
            base.BindAbilityTargetParams(abilityOriginPosition, abilityTargetPosition, targetInfo, abilityPlayed);
            if (projectilesFireFromTotem) {
                if (parentFxAbilityCast.AbilityCoordinator is FxAbilityCoordinatorClairvoyant coordinator) {
                    WorldTotemController totemController = coordinator.TrackedTotemController;
                    if (totemController == null) {
                        return;
                    }

                    var projectileSourceConstraint = parentFxAbilityCast.ProjectileSourceConstraint;
                    // Prefers the totem's constraint point named by the cast's projectile source
                    // constraint and falls back to the totem's root transform.
                    if (totemController.TryGetFxConstraintLocation(projectileSourceConstraint, out Transform result)) {
                        parentFxAbilityCast.TargetingTransformOrigin = result;
                    } else {
                        parentFxAbilityCast.TargetingTransformOrigin = totemController.transform;
                    }
                }
            }
        }

        public override void OnVfxSystemInitController(FxController parent, VisualEffectsSystem.State.IFxRequest fxRequest = null, VisualEffectsSystem.Components comps = null) {
            OnVfxSystemInitAbilityExtensionInternal(parent, fxRequest, comps);
        }

        public override void OnVfxSystemDeinitController() {
            OnVfxSystemDeinitAbilityExtensionInternal();
        }

        public override void OnVfxSystemUpdateController(VisualEffectsSystem.Components comps, float deltaTime) {
            VfxSystemUpdateControllerInternal(comps, deltaTime);
        }
    }
}
