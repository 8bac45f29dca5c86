/*
 * Shows a ping marker whose Mode picks which visuals group is active, where that group sits and
 * which timeline Director returns. SetMode places the mode's visuals, turns on only that group
 * plus the ring, and picks a size root. PlayNotification acts only in the hotbar and interactable
 * modes. It looks up the party member behind the source entity and sends a localized notification
 * to every registered combat-notification viewer, at the bound controller's position. The
 * interactable, pickup and loot bind overloads gather renderers when binding.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Playables;
using FixedPointy;

namespace LansaLix.Ares
{
    [AddComponentMenu("FxPing")]
    public class FxPing : FxController
    {
        /// <summary>
        /// Each mode except WorldPos has a visuals transform that SetMode moves. WorldPos uses
        /// onGroundVisuals and leaves its position unchanged.
        /// </summary>
        public enum Mode
        {
            WorldPos,
            OnEnemy,
            OnPlayer,
            OnPlayerViaAbilityHotbar,
            OnInteractable,
            OnPickup
        }

        /// <summary>
        /// Only the enemy, player and hotbar modes have timelines.
        /// </summary>
        [Space][Tooltip(""), SerializeField, AssertNotNull] private PlayableDirector timelineOnAbilityHotbar = null;
        [Tooltip(""), SerializeField, AssertNotNull] private PlayableDirector timelineOnEnemy = null;
        [Tooltip(""), SerializeField, AssertNotNull] private PlayableDirector timelineOnPlayer = null;

        [Space][Tooltip(""), SerializeField, AssertNotNull] private Transform onAbilityHotbarVisuals = null;
        [Tooltip(""), SerializeField, AssertNotNull] private Transform onGroundVisuals = null;
        [Tooltip(""), SerializeField, AssertNotNull] private Transform onEnemyVisuals = null;
        [Tooltip(""), SerializeField, AssertNotNull] private Transform onPlayerVisuals = null;
        [Tooltip(""), SerializeField, AssertNotNull] private Transform onInteractableVisuals = null;
        [Tooltip(""), SerializeField, AssertNotNull] private Transform onPickupVisuals = null;
        
        [Space][Tooltip(""), SerializeField, AssertNotNull] private Transform ringVisuals = null;
        [Tooltip("Optional Assets for Small sized Entities should be embedded under this root (toggled on when spawned)"), SerializeField, AssertNotNull] private Transform smallAssetsRoot = null;
        [Tooltip("Optional Assets for Medium sized Entities are embedded under this root (toggled on when spawned)"), SerializeField, AssertNotNull] private Transform mediumAssetsRoot = null;
        [Tooltip("Optional Assets for Large sized Entities are embedded under this root (toggled on when spawned)"), SerializeField, AssertNotNull] private Transform largeAssetsRoot = null;
        [Tooltip("Optional Assets for XLarge sized Entities are embedded under this root (toggled on when spawned)"), SerializeField, AssertNotNull] private Transform extraLargeAssetsRoot = null;
        [Tooltip("Optional Assets for XXLarge sized Entities are embedded under this root (toggled on when spawned)"), SerializeField, AssertNotNull] private Transform extraExtraLargeAssetsRoot = null;

        /// <summary>
        /// Defaults to WorldPos, the first enum value, until SetMode is called. It decides Director
        /// and whether PlayNotification does anything.
        /// </summary>
        private Mode mode;

        public override UnityEngine.Playables.PlayableDirector Director
        {
            get
            {
                // WorldPos, OnInteractable and OnPickup have no timeline, so Director is null in
                // those modes.
                switch (mode)
                {
                    case Mode.OnEnemy:
                        return timelineOnEnemy;
                    case Mode.OnPlayer:
                        return timelineOnPlayer;
                    case Mode.OnPlayerViaAbilityHotbar:
                        return timelineOnAbilityHotbar;
                    default:
                        return null;
                }
            }
        }

        /// <summary>
        /// Uses a zero offset and Small size and skips the height adjustment. Transform.position is
        /// world space, so the mode's visuals are placed at the world origin.
        /// </summary>
        public void SetMode(Mode mode)
        {
            SetModeInternal(mode, Vector3.zero, GenericEntitySize.Small);
        }

        /// <summary>
        /// A height at or below zero is raised to 0.5. For example, (2, -1, 3) becomes (2, 0.5, 3),
        /// while a y of 0.2 is kept.
        /// </summary>
        public void SetMode(Mode mode, Vector3 offsetPos, GenericEntitySize size)
        {
            if (offsetPos.y <= 0)
            {
                offsetPos.y = 0.5f;
            }

            SetModeInternal(mode, offsetPos, size);
        }

        private void SetModeInternal(Mode mode, Vector3 offsetPos, GenericEntitySize size)
        {
            this.mode = mode;

            // Modes without a case, which means WorldPos, leave every position unchanged.
            switch (mode)
            {
                case Mode.OnEnemy:
                    {
                        onEnemyVisuals.position = offsetPos;
                        break;
                    }
                case Mode.OnPlayer:
                    {
                        onPlayerVisuals.position = offsetPos;
                        break;
                    }
                case Mode.OnPlayerViaAbilityHotbar:
                    {
                        onAbilityHotbarVisuals.position = offsetPos;
                        break;
                    }
                case Mode.OnInteractable:
                    {
                        onInteractableVisuals.position = offsetPos;
                        break;
                    }
                case Mode.OnPickup:
                    {
                        onPickupVisuals.position = offsetPos;
                        break;
                    }
            }

            // Activate only visuals used by current mode
            onGroundVisuals.gameObject.SetActive(mode == Mode.WorldPos);
            onEnemyVisuals.gameObject.SetActive(mode == Mode.OnEnemy);
            onPlayerVisuals.gameObject.SetActive(mode == Mode.OnPlayer);
            onAbilityHotbarVisuals.gameObject.SetActive(mode == Mode.OnPlayerViaAbilityHotbar);
            onInteractableVisuals.gameObject.SetActive(mode == Mode.OnInteractable);
            onPickupVisuals.gameObject.SetActive(mode == Mode.OnPickup);

            // Ping visuals always on
            ringVisuals.gameObject.SetActive(true);

            // Activate visuals based on delegate Unit's size
            SetGenericFxSize(size);
        }

        /// <summary>
        /// Does nothing unless the mode is hotbar or interactable and a bound viewer controller
        /// still exists. If no party member matches the source entity, the player name stays empty.
        /// A null message becomes an empty ability name.
        /// </summary>
        public void PlayNotification(EntityHandle sourceEntity, PartySystem.State.IReadonly partySystemRo, LocalizationSystem.State.IReadonly localizationRo, UnitCombatDB.IReadonly unitCombatDbRo, AppViewersDB viewers, string message = null)
        {
            if ((mode == Mode.OnPlayerViaAbilityHotbar || mode == Mode.OnInteractable) && BoundViewerFxStateController.IsNullOrDestroyed() == false)
            {
                var sourceCharacterName = string.Empty;
                foreach (var member in partySystemRo.Members)
                {
                    var entityHandle = unitCombatDbRo.GetEntityHandleByPlayerIdCharacterId(member.playerId, member.characterId);
                    // The IsValid check keeps members without a valid combat entity from matching.
                    if (entityHandle.IsValid && entityHandle == sourceEntity)
                    {
                        sourceCharacterName = member.characterDisplayName;
                        break;
                    }
                }

                // No notification is sent when no combat-notification viewers are registered.
                if (viewers.TryGetViewers(out IList<IDataViewerCombatNotification> notificationViewers))
                {
                    // The text is localized once, with the player and ability names as arguments,
                    // and reused for every viewer.
                    string localizedText = localizationRo.Localize(MsgLocKey.PlayerPings.GetKey(), (MsgLocArg.PlayerName.GetArgName(), sourceCharacterName), (MsgLocArg.AbilityName.GetArgName(), message ?? ""));
                    foreach(var viewer in notificationViewers)
                    {
                        // Each viewer is notified under its own EntityHandle, at the bound
                        // controller's root position.
                        viewer.TriggerRawNotification(viewer.EntityHandle, BoundViewerFxStateController.RootTransform.position.ToFixVec3(), localizedText, false);
                    }
                }
            }
        }

        /// <summary>
        /// Interactables, pickups and loot all bind with gatherRenderers set to true.
        /// </summary>
        public override void BindEntityController(WorldInteractableController iactController, FxHandle handle)
        {
            BindEntityControllerInternal(iactController, handle, gatherRenderers: true);
        }

        public override void BindEntityController(WorldPickupController pickupCtrl, FxHandle handle)
        {
            BindEntityControllerInternal(pickupCtrl, handle, gatherRenderers: true);
        }

        public override void BindEntityController(WorldLootController lootCtrl, FxHandle handle)
        {
            BindEntityControllerInternal(lootCtrl, handle, gatherRenderers: true);
        }

        /// <summary>
        /// At most one of the five roots is left active: the one matching size. The others are
        /// switched off.
        /// </summary>
        public override void SetGenericFxSize(GenericEntitySize size)
        {
            smallAssetsRoot.gameObject.SetActive(size == GenericEntitySize.Small);
            mediumAssetsRoot.gameObject.SetActive(size == GenericEntitySize.Medium);
            largeAssetsRoot.gameObject.SetActive(size == GenericEntitySize.Large);
            extraLargeAssetsRoot.gameObject.SetActive(size == GenericEntitySize.ExtraLarge);
            extraExtraLargeAssetsRoot.gameObject.SetActive(size == GenericEntitySize.ExtraExtraLarge);
        }
    }
}
