/*
 * Draws an optional line between an animated interaction's origin and target, tinted with the
 * bound unit's thematic colors. Init caches the parent interaction and turns the three configured
 * color property names into shader ids. Binding places the line and may anchor its start to a
 * constraint point on the bound unit; OnPlay colors and shows it, and OnKill or OnStop hide it.
 * Every line-renderer call sits behind a null check, so the extension works with no line renderer
 * assigned.
 */
using UnityEngine;

namespace LansaLix.Ares {
    [AddComponentMenu("FxExtension AnimatedInteraction Voting")]
    public class FxExtensionAnimatedInteractionVoting : FxExtension {
        [SerializeField]
        [Space]
        [Tooltip("")]
        private string primaryColorPropertyName = string.Empty;

        [Tooltip("")]
        [SerializeField]
        private string secondaryColorPropertyName = string.Empty;
        [SerializeField]
        [Tooltip("")]
        private string tertiaryColorPropertyName = string.Empty;
        [SerializeField]
        [Space]
        [Tooltip("")]
        private FxElementLineRenderer optionalLineRenderer;
        /// <summary>
        /// Set only when the init parent is an FxAnimatedInteraction; cleared on deinit.
        /// </summary>
        protected FxAnimatedInteraction parentFxInteraction;
        /// <summary>
        /// Shader property ids filled in during init; a name left empty leaves its id unassigned.
        /// </summary>
        protected int primaryPropertyId;
        protected int secondaryPropertyId;
        protected int tertiaryPropertyId;

        public override void OnBindTargetingParams(Vector3 originPosition, Vector3 targetPosition) {
            OnBindTargetParamsInternal(originPosition, targetPosition);
            if (optionalLineRenderer != null) {
                optionalLineRenderer.TargetingPositionOrigin = originPosition;
                optionalLineRenderer.TargetingPositionDestination = targetPosition;
                // The start is attached to a constraint transform only when the interaction's root
                // option is not RootCenter and the bound unit provides that location; otherwise
                // the line keeps the plain origin position.
                if (!(parentFxInteraction == (Object)null) && !(parentFxInteraction.BoundUnitController == null) &&
                    parentFxInteraction.ConstraintLocationRoot != FxConstraintLocationOption.RootCenter &&
                    parentFxInteraction.BoundUnitController.TryGetFxConstraintLocation(parentFxInteraction.ConstraintLocationRoot, out Transform constraintTransfrom)) {
                    optionalLineRenderer.TargetingTransformOrigin = constraintTransfrom;
                }
            }
        }

        public override void OnUnbindTargetingParams() {
            optionalLineRenderer?.UnbindTargetingParams();
            OnUnbindTargetingParamsInternal();
        }

        public override void OnSpawn(bool isVisible = true) {
            OnSpawnInternal(isVisible);
            optionalLineRenderer?.Spawn();
        }

        public override void OnDespawn() {
            optionalLineRenderer?.Despawn();
            OnDespawnInternal();
        }

        public override void OnPlay() {
            // Colors are applied only when there is a line renderer, a bound unit and an fx
            // request, and the thematic color lookup succeeds.
            if (optionalLineRenderer != null && optionalLineRenderer.LineRenderer != null && boundUnitController != null
                && vfxRequest != null && vfxRequest.TryGetUnitThematicColors(boundUnitController, out Color primaryColor, out Color secondaryColor, out Color tertiaryColor)) {
                // Renderer.materials gives this renderer its own material instances, so the tint
                // does not change shared materials; each color is set only on materials whose
                // shader has that property.
                foreach (var material in optionalLineRenderer.LineRenderer.materials) {
                    if (material.HasColor(primaryPropertyId)) {
                        material.SetColor(primaryPropertyId, primaryColor);
                    }

                    if (material.HasColor(secondaryPropertyId)) {
                        material.SetColor(secondaryPropertyId, secondaryColor);
                    }

                    if (material.HasColor(tertiaryPropertyId)) {
                        material.SetColor(tertiaryPropertyId, tertiaryColor);
                    }
                }
            }

            // The line is shown even when coloring was skipped, keeping its existing colors.
            optionalLineRenderer?.SetVisible(true);
        }

        public override void OnKill(ParticleSystemStopBehavior behavior = ParticleSystemStopBehavior.StopEmitting) {
            optionalLineRenderer?.SetVisible(false);
        }

        public override void OnStop() {
            optionalLineRenderer?.SetVisible(false);
        }

        public override void OnVfxSystemInitController(FxController parent, VisualEffectsSystem.State.IFxRequest fxRequest = null, VisualEffectsSystem.Components comps = null) {
            OnVfxSystemInitInteractionInternal(parent, fxRequest, comps);
        }

        protected void OnVfxSystemInitInteractionInternal(FxController parent, VisualEffectsSystem.State.IFxRequest fxRequest, VisualEffectsSystem.Components comps) {
            if (parent is FxAnimatedInteraction fxAnimatedInteraction) {
                parentFxInteraction = fxAnimatedInteraction;
            }

            if (!string.IsNullOrEmpty(primaryColorPropertyName)) {
                primaryPropertyId = Shader.PropertyToID(primaryColorPropertyName);
            }

            if (!string.IsNullOrEmpty(secondaryColorPropertyName)) {
                secondaryPropertyId = Shader.PropertyToID(secondaryColorPropertyName);
            }

            if (!string.IsNullOrEmpty(tertiaryColorPropertyName)) {
                tertiaryPropertyId = Shader.PropertyToID(tertiaryColorPropertyName);
            }

            optionalLineRenderer?.VfxSystemInitController(null);

            // The general init runs last, after the parent and property ids are cached.
            OnVfxSystemInitInternal(parent, fxRequest, comps);
        }

        public override void OnVfxSystemDeinitController() {
            OnVfxSystemDeinitInteractionInternal();
        }

        protected void OnVfxSystemDeinitInteractionInternal() {
            // The parent reference is dropped before the general deinit runs.
            parentFxInteraction = null;

            OnVfxSystemDeinitInternal();
        }

        public override void OnVfxSystemUpdateController(VisualEffectsSystem.Components comps, float deltaTime) {
            VfxSystemUpdateControllerInternal(comps, deltaTime);
            // The line renderer is updated after the base update each frame.
            optionalLineRenderer?.VfxSystemUpdateController(comps, deltaTime);
        }
    }
}
