/*
 * Places a one-shot ability impact effect when the ability's origin and target are bound. Its
 * position comes from a serialized positioning option, and it always faces along the
 * origin-to-target direction. Spawn and Despawn keep the visuals root hidden and Play reveals it,
 * so the visuals show only from Play until despawn. Size-specific asset roots are toggled so that
 * at most the one matching the entity size is active, and a channeled status change can move the
 * effect onto a targeted unit's locator.
 */
using UnityEngine;
using UnityEngine.Serialization;


namespace LansaLix.Ares
{
    using SharedSOs;

    [AddComponentMenu("FxAbilityImpact")]
    public sealed class FxAbilityImpact : FxAbility
    {
        /// <summary>
        /// Unity stores these values by number, so renumbering them would change which option
        /// existing assets load.
        /// </summary>
        public enum PositioningOption
        {
            AtAbilityTargetedPosition = 0,
            AtInstigatorOriginPosition = 2,
            AtInstigatorOriginPositionLookOffset = 3,
            AtInstigatorConstraintLocator = 4,
            AtTargetedUnitPosition = 5,
            AtTargetedUnitConstraintLocator = 6
        }

        /// <summary>
        /// Keeps values that were stored under the former field name.
        /// </summary>
        [SerializeField] [FormerlySerializedAs("splashPositioningOption")]
        private PositioningOption impactPositioningOption;

        /// <summary>
        /// Distance along the origin-to-target direction. Only AtInstigatorOriginPositionLookOffset
        /// uses it.
        /// </summary>
        [FormerlySerializedAs("splashPositionOffset")]
        [Range(0f, 4f)]
        [SerializeField]
        [Tooltip("")]
        private float impactPositionOffset;

        [Space]
        [SerializeField]
        [Tooltip("Root for embedded visual assets")]
        [AssertNotNull]
        private Transform visualsRoot;

        [Space]
        [SerializeField]
        [Tooltip("Optional Assets for Small sized Fx should be embedded under this root (toggled on when spawned)")]
        private Transform smallAssetsRoot;

        [SerializeField]
        [Tooltip("Optional Assets for Medium sized Fx are embedded under this root (toggled on when spawned)")]
        private Transform mediumAssetsRoot;

        [SerializeField]
        [Tooltip("Optional Assets for Large sized Fx are embedded under this root (toggled on when spawned)")]
        private Transform largeAssetsRoot;

        [SerializeField]
        [Tooltip("Optional Assets for XLarge sized Fx are embedded under this root (toggled on when spawned)")]
        private Transform extraLargeAssetsRoot;

        [SerializeField]
        [Tooltip("Optional Assets for XXLarge sized Fx are embedded under this root (toggled on when spawned)")]
        private Transform extraExtraLargeAssetsRoot;

        public PositioningOption PositioningStyle
        {
            get { return impactPositioningOption; }
        }

        // TARGET INFO

        public override void BindAbilityTargetParams(
            Vector3 abilityOriginPosition,
            Vector3 abilityTargetPosition,
            TargetInfo.IReadonly targetInfo,
            VisualEffectsSystem.AbilityPlayedInfo.TargetUnitInfo targetedUnitData)
        {
            // Detach and Reset Before Spawn
            FxControllerAttachmentTransform = null;

            // The rotation always points toward the target, whichever position option is chosen.
            var dirToTarget = (abilityTargetPosition - abilityOriginPosition).normalized;
            var lookToTargetRotation = Quaternion.LookRotation(dirToTarget);

            BindAbilityTargetParamsInternal(abilityOriginPosition, abilityTargetPosition, lookToTargetRotation, targetInfo);

            // Defaults to the target position, so a case whose locator or unit lookup fails keeps
            // this value.
            var impactPosition = abilityTargetPosition;

            switch (impactPositioningOption)
            {
                case PositioningOption.AtAbilityTargetedPosition:
                    impactPosition = abilityTargetPosition;
                    break;

                case PositioningOption.AtInstigatorOriginPosition:
                    impactPosition = abilityOriginPosition;
                    break;

                case PositioningOption.AtInstigatorOriginPositionLookOffset:
                    // Example: origin (0,0,0), target (10,0,0) and offset 2 give (2,0,0).
                    impactPosition = abilityOriginPosition + (dirToTarget * impactPositionOffset);
                    break;

                case PositioningOption.AtInstigatorConstraintLocator:
                    // Uses the owner's locator as it stands now. Play reads it again and flattens
                    // its height.
                    if (BoundViewerFxStateController.IsNullOrDestroyed() == false &&
                        BoundViewerFxStateController.TryGetFxConstraintLocation(constraintLocationRoot, out var constraintLocationPosition))
                    {
                        impactPosition = constraintLocationPosition.position;
                    }

                    break;

                case PositioningOption.AtTargetedUnitPosition:
                    if (targetedUnitData.TryGetTargetWorldPosition(out var target_pos))
                    {
                        impactPosition = target_pos;
                    }

                    break;

                case PositioningOption.AtTargetedUnitConstraintLocator:
                    impactPosition = abilityTargetPosition;
                    // Without a controller the effect stays at the targeted position.
                    if (targetedUnitData.controller != null)
                    {
                        // A failed locator lookup keeps the targeted position.
                        if (targetedUnitData.controller.TryGetFxConstraintLocation(constraintLocationRoot, out var marker_target))
                        {
                            impactPosition = marker_target.position;
                        }
                    }

                    break;
            }

            // Audio plays from the same resolved point as the visuals.
            AudioEventPosition = impactPosition;

            SetFxPosition(impactPosition);
            SetFxRotation(lookToTargetRotation);
        }

        // COMMON COMMANDS

        public override void Spawn(
            bool isVisible = true)
        {
            // Hidden on spawn so that nothing shows between spawning and Play.
            if (visualsRoot != null)
            {
                visualsRoot.gameObject.SetActive(false);
            }

            SpawnAbilityInternal(isVisible);
        }

        public override void Despawn(
            bool isVisible)
        {
            // Hidden again on despawn, so Play remains the only step that reveals the visuals.
            if (visualsRoot != null)
            {
                visualsRoot.gameObject.SetActive(false);
            }

            DespawnAbilityInternal(isVisible);
        }

        public override void Play()
        {
            // Re-reads the owner's locator at play time, then zeroes its height: a locator at (3,
            // 1.5, 4) puts the effect at (3, 0, 4). Other options keep the bound position.
            if (impactPositioningOption == PositioningOption.AtInstigatorConstraintLocator &&
                BoundViewerFxStateController.IsNullOrDestroyed() == false &&
                BoundViewerFxStateController.TryGetFxConstraintLocation(constraintLocationRoot, out var constraintLocationPosition))
            {
                var forcedHeightPosition = constraintLocationPosition.position;
                forcedHeightPosition.y = 0f;

                SetFxPosition(forcedHeightPosition);
            }

            if (visualsRoot != null)
            {
                visualsRoot.gameObject.SetActive(true);
            }

            PlayAbilityInternal();
        }

        public override void SetGenericFxSize(GenericEntitySize size)
        {
            // At most one root is switched on, the one for the given size. Every other assigned
            // root is switched off, and unassigned roots are skipped.
            smallAssetsRoot?.gameObject.SetActive(size == GenericEntitySize.Small);
            mediumAssetsRoot?.gameObject.SetActive(size == GenericEntitySize.Medium);
            largeAssetsRoot?.gameObject.SetActive(size == GenericEntitySize.Large);
            extraLargeAssetsRoot?.gameObject.SetActive(size == GenericEntitySize.ExtraLarge);
            extraExtraLargeAssetsRoot?.gameObject.SetActive(size == GenericEntitySize.ExtraExtraLarge);
        }

        /// <summary>
        /// Only the targeted-unit-locator option reacts. It moves the effect once to the unit's
        /// locator, or to the unit's own transform if the locator is missing. The stack count is
        /// not used here.
        /// </summary>
        public override void OnChanneledStatusEffectChange(int currentStackCount, WorldUnitController targetUnitController = null)
        {
            if (targetUnitController != null)
            {
                switch (impactPositioningOption)
                {
                    case PositioningOption.AtTargetedUnitConstraintLocator:
                        TargetingTransformDestination = targetUnitController.transform;

                        if (targetUnitController.TryGetFxConstraintLocation(constraintLocationRoot, out var constraintLocationPosition))
                        {
                            TargetingTransformDestination = constraintLocationPosition;
                        }

                        SetFxPosition(TargetingTransformDestination.position);
                        break;
                }
            }
        }
    }
}
