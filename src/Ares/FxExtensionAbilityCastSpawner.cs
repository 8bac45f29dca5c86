/*
 * Spawns one projectile per target of a played ability, aimed at the target's fixed world position
 * instead of a moving transform and sized to the ability's targeting size. Nothing is spawned when
 * the parent cast's trigger option is None, and targets whose spawn returns null are skipped.
 */
using UnityEngine;

namespace LansaLix.Ares {
    [DisallowMultipleComponent]
    [AddComponentMenu("FxExtension AbilityCast Spawner")]
    public class FxExtensionAbilityCastSpawner : FxExtensionAbilityCast {
        [SerializeField]
        [Space]
        [Tooltip("")]
        private FxProjectile spawnableProjectileVisuals;

        public override FxProjectile SpawnableProjectileVisuals => spawnableProjectileVisuals;

        protected override void PrepareCustomProjectiles(VisualEffectsSystem.AbilityPlayedInfo abilityPlayed) {
            if (parentFxAbilityCast.ProjectileTriggerOption != FxAbilityCast.FxProjectileTriggerOption.None) {
                for (var i = 0; i < abilityPlayed.targets.Count; i++) {
                    var info = abilityPlayed.targets[i];
                    var newProjectile = SpawnProjectile();
                    if (newProjectile != null) {
                        parentFxAbilityCast.SetProjectileParams(newProjectile, info);
                        newProjectile.TargetingPositionDestination = info.worldPosition.FixVec2ToVector3();
                        // Clears any transform destination, so the converted world position is the
                        // projectile's only destination.
                        newProjectile.TargetingTransformDestination = null;
                        newProjectile.TargetedUnitData = info;
                        newProjectile.SetGenericFxSize(parentFxAbilityCast.AbilityTargetingSize);
                    }
                }
            }
        }
    }
}
