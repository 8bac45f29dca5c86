/*
 * Draws a line from the owning unit to every unit that carries a given status effect applied by
 * that owner, and removes each line once the effect, its owner or its target is gone. Lines come
 * from a pool built at init and live in a dictionary keyed by target handle. Each update first
 * drops lines whose target no longer qualifies, then adds lines for newly qualifying targets, then
 * moves every line's endpoints. While a cast waits for its impact marker, only the endpoints move;
 * no lines are added or removed mid-cast.
 */
using System.Collections.Generic;
using LansaLix.Ares.SharedSOs;
using LansaLix.SharedDataLoader;
using UnityEngine;

namespace LansaLix.Ares
{
    using EcsEventSystem;

    [AddComponentMenu("FxAbilityCoordinator Weaver")]
    public class FxAbilityCoordinatorWeaver : FxAbilityCoordinator
    {
        [Tooltip("")]
        [SerializeField]
        private FxConstraintLocationOption threadOriginLocator = FxConstraintLocationOption.LeftHand;

        [Tooltip("")]
        [AssertNotNull]
        [SerializeField]
        private FxElementLineRenderer lineElementPrefab;

        [Tooltip("")]
        [AssertNotNull]
        [SerializeField]
        private StatusEffectData trackingStatusEffectData;

        public StatusEffectData StatusEffectData => trackingStatusEffectData;

        // POOL

        private ObjectPoolPrefabs<FxElementLineRenderer> pool;

        // INIT

        public override void VfxSystemInitController(
            VisualEffectsSystem.State.IFxRequest fxRequest = null,
            VisualEffectsSystem.Components comps = null)
        {
            OnVfxSystemInitInternal(fxRequest, comps, OnCreateBehavior.TrackChildParticleSystems);

            // PREFABS

            pool = new ObjectPoolPrefabs<FxElementLineRenderer>(lineElementPrefab, transform, 5u, 1u, 20u, OnCreatedLinePrefab);
        }

        /// <summary>
        /// Unlike Despawn, this also destroys every pooled line and drops the pool. After that,
        /// updates return early until the controller is initialised again.
        /// </summary>
        public override void VfxSystemDeinitController()
        {
            trackedTargetElements.Clear();

            if (pool != null)
            {
                pool.ReleaseAll();
                pool.DestroyAll(OnDestroyedLinePrefab);
                pool = null;
            }

            OnVfxSystemDeinitInternal();
        }

        // DESPAWN

        public override void Despawn(
            bool isVisible = true)
        {
            // Despawn on a coordinator that is not spawned does nothing, so its flags and lines
            // are left as they are.
            if (IsSpawned)
            {
                trackedTargetElements.Clear();

                if (pool != null)
                {
                    // Lines go back to the pool without their own Despawn being called here, and
                    // the pool is kept for the next spawn.
                    pool.ReleaseAll();
                }

                DespawnAbilityCoordinatorInternal(isVisible);
            }
        }

        // UPDATE

        public override void VfxSystemUpdateController(
            VisualEffectsSystem.Components comps,
            float deltaTime)
        {
            if (pool == null)
            {
                return;
            }

            // Both flags belong to the base coordinator. The wait flag rises on cast play and
            // falls on the impact marker or on despawn.
            if (IsWaitingForImpactEvent &&
                ReceivedImpactEvent == false)
            {
                UpdateFxState_UpdateTrackedTargetElement(comps, deltaTime);
                return;
            }

            StatusEffectDB.IReadonly statusEffectDbRo = comps.statusEffectDbRo;
            UnitCombatDB.IReadonly unitCombatDbRo = comps.unitCombatDbRo;

            // The owner of this ability is dead, we should destroy
            // all lines

            if (unitCombatDbRo.GetHasEntity(BoundViewerEntityHandle) &&
                unitCombatDbRo.GetIsDead(BoundViewerEntityHandle))
            {
                // Keys are copied out first because removing from the dictionary while enumerating
                // it would throw.
                foreach (var tracked in trackedTargetElements)
                {
                    removeTargetElements.Add(tracked.Key);
                }

                foreach (var victim in removeTargetElements)
                {
                    UpdateFxState_RemoveTrackedTargetElement(comps, victim);
                }

                removeTargetElements.Clear();
            }
            else
            {
                // Remove any elements that target entities don't exist or do not have
                // status effect used to track characters should have lines

                foreach (var tracked in trackedTargetElements)
                {
                    // A target that is not in the combat database skips the death and pre-spawn
                    // test and is judged by its status effects alone.
                    if (unitCombatDbRo.GetHasEntity(tracked.Key))
                    {
                        if (
                            unitCombatDbRo.GetIsDead(tracked.Key) ||
                            unitCombatDbRo.IsPreSpawned(tracked.Key))
                        {
                            removeTargetElements.Add(tracked.Key);
                            continue;
                        }
                    }

                    if (statusEffectDbRo.GetHasEntity(tracked.Key) == false)
                    {
                        removeTargetElements.Add(tracked.Key);
                        continue;
                    }

                    // Stacks from another source do not count. The target keeps its line only if
                    // at least one entry of this effect with stacks comes from this owner.
                    // Example: a target with 2 stacks from another unit and none from the owner
                    // loses its line.
                    if (statusEffectDbRo.GetNumStacks(tracked.Key, trackingStatusEffectData.Guid) > 0)
                    {
                        bool hasTrackerStatus = false;

                        foreach (var statusState in statusEffectDbRo.GetStatusEffects(tracked.Key))
                        {
                            if (statusState.SourceUnitEntityHandle == BoundViewerEntityHandle &&
                                statusState.Stacks > 0 &&
                                statusState.StatusDataId == trackingStatusEffectData.Guid)
                            {
                                hasTrackerStatus = true;
                            }
                        }

                        if (hasTrackerStatus == false)
                        {
                            removeTargetElements.Add(tracked.Key);
                        }

                        continue;
                    }

                    // Reached when the target has no stacks of the tracking effect at all.
                    removeTargetElements.Add(tracked.Key);
                }

                foreach (var victim in removeTargetElements)
                {
                    UpdateFxState_RemoveTrackedTargetElement(comps, victim);
                }

                removeTargetElements.Clear();

                // Create elements for characters that have the status effect

                using (GenericPools.GetList(out var statusHandles, statusEffectDbRo.GetEntityHandles()))
                {
                    foreach (var handle in statusHandles)
                    {
                        if (unitCombatDbRo.GetHasEntity(handle) &&
                            (unitCombatDbRo.GetIsDead(handle) ||
                            unitCombatDbRo.IsPreSpawned(handle)))
                        {
                            continue;
                        }

                        foreach (StatusEffectState.IReadOnly status in statusEffectDbRo.GetStatusEffects(handle))
                        {
                            // The ContainsKey test and the break after adding keep one line per
                            // target, since Dictionary.Add throws on a duplicate key.
                            if (status.SourceUnitEntityHandle == BoundViewerEntityHandle &&
                                status.Stacks > 0 &&
                                status.StatusDataId == trackingStatusEffectData.Guid &&
                                trackedTargetElements.ContainsKey(handle) == false)
                            {
                                UpdateFxState_AddTrackedTargetElement(comps, BoundViewerEntityHandle, handle);
                                break;
                            }
                        }
                    }
                }
            }

            // Update tracked elements

            UpdateFxState_UpdateTrackedTargetElement(comps, deltaTime);

            // Counts targets that have a line, not the stacks on them. For example, three targets
            // give 3 whatever their stack counts.
            TrackedStatusEffectStackCount = trackedTargetElements.Count;
            VfxSystemUpdateControllerInternal(comps, deltaTime);
        }

        // EVENTS

        private readonly Dictionary<EntityHandle, FxElementLineRenderer> trackedTargetElements = new Dictionary<EntityHandle, FxElementLineRenderer>(8);

        /// <summary>
        /// Scratch list reused across updates to hold keys for removal. It is cleared after each
        /// removal pass.
        /// </summary>
        private readonly List<EntityHandle> removeTargetElements = new List<EntityHandle>(8);

        private void UpdateFxState_AddTrackedTargetElement(VisualEffectsSystem.Components comps, EntityHandle instigator, EntityHandle victim)
        {
            if (pool == null)
            {
                return;
            }

            var instigatorController = comps.entitiesSystem.GetWorldUnitController(instigator);
            var victimController = comps.entitiesSystem.GetWorldUnitController(victim);

            // If either unit has no controller, no line is drawn and the target stays untracked,
            // so the next update tries again.
            if (instigatorController != null && victimController != null)
            {
                victimController.TryGetFxConstraintLocation(FxConstraintLocationOption.Body, out Transform victimMarker);
                instigatorController.TryGetFxConstraintLocation(threadOriginLocator, out Transform instigatorMarker);

                // Endpoints are bound before Spawn, so the first update draws between the two
                // locators.
                var linePrefab = pool.Retrieve();
                linePrefab.TargetingTransformOrigin = instigatorMarker;
                linePrefab.TargetingTransformDestination = victimMarker;
                linePrefab.Spawn(true); // Sets Visible

                trackedTargetElements.Add(victim, linePrefab);
            }
        }

        /// <summary>
        /// Despawns the line, which unbinds its endpoints and hides it, before returning it to the
        /// pool. Removing a handle that is not tracked changes nothing.
        /// </summary>
        private void UpdateFxState_RemoveTrackedTargetElement(VisualEffectsSystem.Components comps, EntityHandle victim)
        {
            if (pool == null)
            {
                return;
            }

            if (trackedTargetElements.TryGetValue(victim, out var linePrefab))
            {
                linePrefab.Despawn();
                pool.Release(linePrefab);
            }

            trackedTargetElements.Remove(victim);
        }

        private void UpdateFxState_UpdateTrackedTargetElement(VisualEffectsSystem.Components comps, float deltaTime)
        {
            foreach (var trackedElements in trackedTargetElements)
            {
                if (trackedElements.Value != null)
                {
                    trackedElements.Value.VfxSystemUpdateController(comps, deltaTime);
                }
            }
        }

        /// <summary>
        /// Pool callback: each new line is initialised when created. OnDestroyedLinePrefab
        /// deinitialises lines before VfxSystemDeinitController destroys them.
        /// </summary>
        private void OnCreatedLinePrefab(FxElementLineRenderer linePrefab)
        {
            linePrefab.VfxSystemInitController();
        }

        private void OnDestroyedLinePrefab(FxElementLineRenderer linePrefab)
        {
            linePrefab.VfxSystemDeinitController();
        }
    }
}
