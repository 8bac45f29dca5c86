/*
 * Base for ability effect coordinators. It tracks whether a cast is waiting for its animation
 * impact marker and whether fire and impact events have arrived. It also exposes empty hooks for
 * ECS events and for combat entry and exit, which subclasses override. OnAbilityCastPlay raises
 * the wait flag, and OnAnimImpactMarker or Despawn lowers it.
 */
using LansaLix.EcsEventSystem;
using LansaLix.SharedDataLoader;
using UnityEngine;

namespace LansaLix.Ares
{
    [AddComponentMenu("")]
    public class FxAbilityCoordinator : FxController
    {
        // EVENTS

        public virtual void NotifyEcsEvent(
            LansaLix.EcsEventSystem.Event evt,
            WorldState.IReadonly worldStateRo,
            AssetLibrary assetLibrary)
        {
        }

        // STATE PROPERTIES

        public bool ReceivedFireEvent { get; set; }
        public bool ReceivedImpactEvent { get; set; }
        public bool IsWaitingForImpactEvent { get; set; }
        public int TrackedStatusEffectStackCount { get; set; }

        // FX CAST EVENTS

        public virtual void OnAbilityCastPlay(
            FxAbilityCast fxAbilityCastInstance)
        {
            IsWaitingForImpactEvent = true;
        }

        public virtual void OnAnimImpactMarker()
        {
            OnAnimImpactMarkerAbilityCoordinatorInternal();
        }

        /// <summary>
        /// Kept apart from the virtual method so that overrides can still clear the wait flag.
        /// </summary>
        protected void OnAnimImpactMarkerAbilityCoordinatorInternal()
        {
            IsWaitingForImpactEvent = false;
        }

        public virtual void OnEnterCombat()
        {
        }

        public virtual void OnExitCombat()
        {
        }

        // FX COMMON INTERFACE

        public override void Despawn(
            bool isVisible = true)
        {
            DespawnAbilityCoordinatorInternal(isVisible);
        }

        /// <summary>
        /// Clears all three event flags before the shared despawn, so the next cast starts from a
        /// clean state. Subclass Despawn overrides call this rather than base.Despawn.
        /// </summary>
        protected void DespawnAbilityCoordinatorInternal(
            bool isVisible)
        {
            IsWaitingForImpactEvent = false;
            ReceivedFireEvent = false;
            ReceivedImpactEvent = false;
            DespawnInternal(isVisible);
        }
    }
}
