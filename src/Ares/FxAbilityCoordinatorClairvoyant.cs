/*
 * Hides the owning unit's equipped weapon while it is in combat and has a tracked totem, and shows
 * the weapon again after combat unless that totem's outro is still playing. Combat entry and exit
 * arrive as ECS events through NotifyEcsEvent, and the totem is set and cleared from outside. The
 * per-frame update compares these against the last requested weapon state, so each visibility
 * request is sent once per change.
 */
using LansaLix.SharedDataLoader;
using UnityEngine;

namespace LansaLix.Ares
{
    using EcsEventSystem;

    [AddComponentMenu("FxAbilityCoordinator Clairvoyant")]
    public class FxAbilityCoordinatorClairvoyant : FxAbilityCoordinator
    {
        // PROPERTIES

        private WorldTotemController trackedTotemController;
        private bool isInCombat = false;
        /// <summary>
        /// Last visibility requested for the weapon. It starts false, so if an update runs out of
        /// combat before any combat entry, a show request is sent.
        /// </summary>
        private bool isEquippedWeaponVisible = false;

        public WorldTotemController TrackedTotemController =>
            trackedTotemController;

        // EVENTS

        public void TrackTotemController(
            WorldTotemController totemController)
        {
            trackedTotemController = totemController;
        }

        /// <summary>
        /// Clears only when the handle matches the current totem, so a notice about some other
        /// totem leaves the tracked one in place.
        /// </summary>
        public void ClearTrackedTotemController(
            EntityHandle totemHandle)
        {
            if (trackedTotemController != null &&
                trackedTotemController.EntityHandle == totemHandle)
            {
                trackedTotemController = null;
            }
        }

        // ENTER/EXIT COMBAT

        public override void OnEnterCombat()
        {
            isInCombat = true;
            // Marks the weapon as shown so that the next update with a tracked totem sends a
            // single hide request.
            isEquippedWeaponVisible = true;
        }

        public override void OnExitCombat()
        {
            isInCombat = false;
        }

        // ECS EVENTS

        public override void NotifyEcsEvent(
            Event evt,
            WorldState.IReadonly worldStateRo,
            AssetLibrary assetLibrary)
        {
            // Events of any other type are ignored.
            if (evt is EventOnUnitEnterCombat)
            {
                OnEnterCombat();
                return;
            }

            if (evt is EventOnUnitExitCombat)
            {
                OnExitCombat();
                return;
            }
        }

        // FX COMMON INTERFACE

        public override void Despawn(
            bool isVisible = true)
        {
            trackedTotemController = null;
            DespawnAbilityCoordinatorInternal(isVisible);
        }

        public override void VfxSystemUpdateController(
            VisualEffectsSystem.Components comps,
            float deltaTime)
        {
            if (isInCombat)
            {
                if (isEquippedWeaponVisible)
                {
                    if (trackedTotemController != null)
                    {
                        isEquippedWeaponVisible = false;

                        VfxRequest?.SetUnitWeaponVisible(
                            VisualEffectsSystem.State.RequestContext.ClassBehavior,
                            BoundViewerEntityHandle,
                            false);
                    }
                }
            }
            else
            {
                if (isEquippedWeaponVisible == false)
                {
                    bool setVisibleWeapon = true;

                    // Example: combat ends while the tracked totem is in its outro. The weapon
                    // stays hidden, and this check repeats each frame until the outro ends or the
                    // totem is cleared; then the weapon is shown.
                    if (trackedTotemController != null &&
                        trackedTotemController.TotemFxStateController != null &&
                        trackedTotemController.TotemFxStateController.IsOutroStateActive)
                    {
                        setVisibleWeapon = false;
                    }

                    if (setVisibleWeapon)
                    {
                        isEquippedWeaponVisible = true;

                        VfxRequest?.SetUnitWeaponVisible(
                            VisualEffectsSystem.State.RequestContext.ClassBehavior,
                            BoundViewerEntityHandle,
                            true);
                    }
                }
            }
        }
    }
}
