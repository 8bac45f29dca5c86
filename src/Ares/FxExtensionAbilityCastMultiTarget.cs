/*
 * Animates one ability cast's projectiles across several targets in Volley, Chained or Ricochet
 * style. PrepareCustomProjectiles builds projectiles from the played ability's target list and
 * sets each one's origin, destination and start delay. FireCustomProjectiles then starts them from
 * the inherited activeProjectileFx list. OnProjectileArrived decides whether an arriving
 * projectile flies on to another target, turns back to the caster or stops.
 * CalculatedTotalFlightTime estimates the whole flight's length from the same list. The parent
 * cast supplies the caster transform, the return and trigger options and, for Ricochet, the
 * AbilityPlayed info whose next-target lookup runs on each bounce.
 */
using UnityEngine;

namespace LansaLix.Ares {
    [AddComponentMenu("FxExtension AbilityCast Multi Target")]
    [DisallowMultipleComponent]
    public class FxExtensionAbilityCastMultiTarget : FxExtensionAbilityCast {
        [Space]
        [Tooltip("")]
        [SerializeField]
        private FxProjectile spawnableProjectileVisuals;
        [Space]
        [Tooltip("")]
        [SerializeField]
        private FxTargetingStyles targetingStyle = FxTargetingStyles.Volley;
        /// <summary>
        /// Bounds of the random gap drawn between consecutive Volley or Chained projectiles;
        /// Random.Range on floats can return either bound.
        /// </summary>
        [Range(0.0f, 2f)]
        [SerializeField]
        [Tooltip("")]
        private float spawnDelayMin;
        [Tooltip("")]
        [SerializeField]
        [Range(0.0f, 2f)]
        private float spawnDelayMax;

        public override FxProjectile SpawnableProjectileVisuals => spawnableProjectileVisuals;

        /// <summary>
        /// The parent cast is told of every arrival first, whatever the style.
        /// </summary>
        protected override void OnProjectileArrived(FxProjectile projectile) {
            parentFxAbilityCast.OnProjectileArrived(projectile);
            switch (targetingStyle) {
                case FxTargetingStyles.Volley:
                    // The IsReturningHome check makes a projectile that reaches the caster on its
                    // way back stop here instead of being sent home again; the flight back starts
                    // from the target it just hit.
                    if (parentFxAbilityCast.ProjectileReturnOption == FxAbilityCast.FxProjectileReturnOptions.ReturnToCaster && projectile.CanReturnHome && !projectile.IsReturningHome) {
                        projectile.IsReturningHome = true;
                        projectile.TargetingTransformOrigin = projectile.TargetingTransformDestination;
                        projectile.TargetingTransformDestination = parentFxAbilityCast.TargetingTransformOrigin;
                        projectile.Play();
                    }

                    break;
                case FxTargetingStyles.Chained:
                    // Same rule as Volley, but PrepareCustomProjectiles sets CanReturnHome only on
                    // the last link, so at most that projectile flies back.
                    if (parentFxAbilityCast.ProjectileReturnOption == FxAbilityCast.FxProjectileReturnOptions.ReturnToCaster && projectile.CanReturnHome && !projectile.IsReturningHome) {
                        projectile.IsReturningHome = true;
                        projectile.TargetingTransformOrigin = projectile.TargetingTransformDestination;
                        projectile.TargetingTransformDestination = parentFxAbilityCast.TargetingTransformOrigin;
                        projectile.Play();
                    }

                    break;
                case FxTargetingStyles.Ricochet:
                    var abilityPlayed = parentFxAbilityCast.AbilityPlayed;
                    // Each arrival asks for the next target, so the single projectile bounces from
                    // target to target, each new leg starting where the last one ended.
                    if (abilityPlayed != null && abilityPlayed.TryGetNextTarget(out VisualEffectsSystem.AbilityPlayedInfo.TargetUnitInfo nextTarget)) {
                        projectile.TargetedUnitData = nextTarget;
                        projectile.TargetingTransformOrigin = projectile.TargetingTransformDestination;
                        projectile.TargetingTransformDestination = nextTarget.targetingDestination;
                        projectile.Play();

                        // When the projectile is still not moving after Play, movement is started
                        // with the flight time of the new leg.
                        if (projectile.IsMoving == false) {
                            projectile.StartMoving(projectile.GetTargetedFlightTime());
                        }
                    } else if (parentFxAbilityCast.ProjectileReturnOption == FxAbilityCast.FxProjectileReturnOptions.ReturnToCaster && projectile.CanReturnHome && !projectile.IsReturningHome) {
                        projectile.IsReturningHome = true;
                        projectile.TargetingTransformOrigin = projectile.TargetingTransformDestination;
                        projectile.TargetingTransformDestination = parentFxAbilityCast.TargetingTransformOrigin;
                        projectile.Play();
                    }

                    break;
            }
        }

        /// <summary>
        /// Sets up one projectile per target for Volley and Chained, but only one for Ricochet.
        /// Targets whose spawn fails are skipped, so there can be fewer projectiles than targets.
        /// Nothing is spawned when the parent cast has no projectile trigger option.
        /// </summary>
        protected override void PrepareCustomProjectiles(VisualEffectsSystem.AbilityPlayedInfo abilityPlayed) {
            if (parentFxAbilityCast.ProjectileTriggerOption == FxAbilityCast.FxProjectileTriggerOption.None) {
                return;
            }

            // The gap is stored on the next spawned projectile, so the first projectile always
            // gets 0.
            var spawnTimeDelay = 0.0f;
            switch (targetingStyle) {
                case FxTargetingStyles.Volley:
                    for (var i = 0; i < abilityPlayed.targets.Count; i++) {
                        var info = abilityPlayed.targets[i];
                        var newProjectile = SpawnProjectile();

                        if (newProjectile != null) {
                            parentFxAbilityCast.SetProjectileParams(newProjectile, info);
                            newProjectile.TargetedUnitData = info;
                            newProjectile.TargetingTransformOrigin = parentFxAbilityCast.TargetingTransformOrigin;
                            newProjectile.TargetingTransformDestination = info.targetingDestination;
                            newProjectile.StartDelayTime = spawnTimeDelay;
                            // The draw happens only after a successful spawn, so a target whose
                            // spawn failed takes no gap, and the value lands on the next
                            // projectile, not this one. Example: with min 0.1 and max 0.3,
                            // projectile 0 keeps StartDelayTime 0 and projectile 1 gets a value
                            // from 0.1 to 0.3.
                            spawnTimeDelay = Random.Range(spawnDelayMin, spawnDelayMax);
                        }
                    }

                    break;
                case FxTargetingStyles.Chained:
                    for (var i = 0; i < abilityPlayed.targets.Count; i++) {
                        var info = abilityPlayed.targets[i];
                        // Previous target in list order, used as this link's start point;
                        // TargetUnitInfo.Null for the first link, which starts at the caster
                        // instead.
                        var lastInfo = i > 0
                            ? abilityPlayed.targets[i - 1]
                            : VisualEffectsSystem.AbilityPlayedInfo.TargetUnitInfo.Null;
                        var newProjectile = SpawnProjectile();

                        if (newProjectile != null) {
                            parentFxAbilityCast.SetProjectileParams(newProjectile, info);
                            // Only the projectile aimed at the final target may return home; since
                            // this compares against the target count, a failed spawn for the last
                            // target leaves no projectile with the flag.
                            newProjectile.CanReturnHome = i == (abilityPlayed.targets.Count - 1);
                            newProjectile.TargetedUnitData = info;
                            // The origin comes from the previous target's destination even when
                            // that target's own projectile failed to spawn, so the chain still
                            // starts from the right point.
                            newProjectile.TargetingTransformOrigin = i == 0
                                ? parentFxAbilityCast.TargetingTransformOrigin
                                : lastInfo.targetingDestination;
                            newProjectile.TargetingTransformDestination = info.targetingDestination;
                            newProjectile.StartDelayTime = spawnTimeDelay;
                            spawnTimeDelay = Random.Range(spawnDelayMin, spawnDelayMax);
                        }
                    }

                    break;
                case FxTargetingStyles.Ricochet:
                    // Only one projectile is built; later targets are reached from
                    // OnProjectileArrived, and no start delay is set because FireCustomProjectiles
                    // plays it at once.
                    if (abilityPlayed.TryGetFirstTarget(out var firstInfo)) {
                        var newProjectile = SpawnProjectile();

                        if (newProjectile != null) {
                            parentFxAbilityCast.SetProjectileParams(newProjectile, firstInfo);
                            newProjectile.TargetedUnitData = firstInfo;
                            newProjectile.TargetingTransformOrigin = parentFxAbilityCast.TargetingTransformOrigin;
                            newProjectile.TargetingTransformDestination = firstInfo.targetingDestination;
                        }
                    }

                    break;
            }
        }

        protected override void FireCustomProjectiles() {
            // Running delay: each projectile waits for the total that the projectiles before it in
            // the list have added.
            float accumulatedFxTime = 0.0f;
            FxProjectile projectile;
            switch (targetingStyle) {
                case FxTargetingStyles.Volley:
                    for (int i = 0; i < activeProjectileFx.Count; i++) {
                        projectile = activeProjectileFx[i];
                        projectile.PlayDelayed(accumulatedFxTime);
                        // Projectile i plays after the sum of the StartDelayTime values of
                        // projectiles 0 to i-1; with stored delays 0, 0.2 and 0.3, the three play
                        // at 0, 0 and 0.2.
                        accumulatedFxTime += projectile.StartDelayTime;
                    }

                    break;
                case FxTargetingStyles.Chained:
                    for (int i = 0; i < activeProjectileFx.Count; i++) {
                        projectile = activeProjectileFx[i];
                        projectile.PlayDelayed(accumulatedFxTime);
                        // Each link also waits out the earlier links' flight times. Example:
                        // flight times 1.0 and 0.8 with stored delays 0 and 0.2 start the first
                        // two links at 0 and 1.0, and a third at 1.0 + 0.8 + 0.2 = 2.0.
                        accumulatedFxTime += projectile.GetTargetedFlightTime() + projectile.StartDelayTime;
                    }

                    break;
                case FxTargetingStyles.Ricochet:
                    // Only the single prepared projectile is started; its bounces come from
                    // arrivals.
                    if (activeProjectileFx.Count > 0) {
                        projectile = activeProjectileFx[0];
                        projectile.Play();
                    }

                    break;
            }
        }

        /// <summary>
        /// Volley lasts as long as its slowest projectile, Chained as long as all links end to end,
        /// and Ricochet as the sum of the legs from the caster through each target in list order.
        /// </summary>
        protected override float CalculatedTotalFlightTime() {
            var result = 0.0f;
            float currentFlightTime;
            switch (targetingStyle) {
                case FxTargetingStyles.Volley:
                    foreach (var projectile in activeProjectileFx) {
                        currentFlightTime = projectile.GetTargetedFlightTime();
                        if (currentFlightTime > result) {
                            result = currentFlightTime;
                        }
                    }

                    break;
                case FxTargetingStyles.Chained:
                    foreach (var projectile in activeProjectileFx) {
                        currentFlightTime = projectile.GetTargetedFlightTime();
                        result += currentFlightTime;
                    }

                    break;
                case FxTargetingStyles.Ricochet:
                    var abilityPlayed = parentFxAbilityCast.AbilityPlayed;
                    if (abilityPlayed != null && activeProjectileFx.Count > 0) {
                        var projectile = activeProjectileFx[0];
                        // The first leg is measured from the caster's origin transform, or from
                        // the world origin when the parent has none.
                        var lastTargetPosition = parentFxAbilityCast.TargetingTransformOrigin?.position ?? Vector3.zero;
                        for (int i = 0; i < abilityPlayed.targets.Count; i++) {
                            var targetInfo = abilityPlayed.targets[i];
                            // Targets without a controller are skipped, and the next leg is
                            // measured from the last counted position.
                            if (targetInfo.controller != null) {
                                var targetPosition = targetInfo.controller.transform.position;
                                // The destination transform wins over the controller's own
                                // position, matching the point that bounces aim at.
                                if (targetInfo.targetingDestination != null) {
                                    targetPosition = targetInfo.targetingDestination.position;
                                }

                                result += projectile.GetFlightTime(lastTargetPosition, targetPosition);
                                lastTargetPosition = targetPosition;
                            }
                        }
                    }

                    break;
            }

            // The estimate is scaled to 90 percent. Example: Volley flights of 1.0 and 1.5 give
            // 1.35, while Chained would give (1.0 + 1.5) * 0.9 = 2.25.
            result *= 0.9f;

            return result;
        }

        /// <summary>
        /// The base update runs first, then projectile visuals advance in the same frame.
        /// </summary>
        public override void OnVfxSystemUpdateController(VisualEffectsSystem.Components comps, float deltaTime) {
            VfxSystemUpdateControllerInternal(comps, deltaTime);
            UpdateProjectileVisuals(comps, deltaTime);
        }

        public enum FxTargetingStyles {
            Volley,
            Chained,
            Ricochet
        }
    }
}
