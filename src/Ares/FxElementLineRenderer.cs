/*
 * Draws a two-point world-space line whose ends follow bound transforms, falling back to fixed
 * positions when a transform is unset. It starts hidden and is positioned each update only while
 * visible. On despawn it drops its bindings, so a line returned to a pool keeps no stale targets.
 */
using UnityEngine;

namespace LansaLix.Ares
{
    [AddComponentMenu("FxElement LineRenderer")]
    public class FxElementLineRenderer : FxElement
    {
        [Tooltip("")]
        [SerializeField]
        private LineRenderer lineRenderer;

        public LineRenderer LineRenderer => lineRenderer;

        // TARGETING PROPERTIES

        public Transform TargetingTransformOrigin { get; set; }

        public Transform TargetingTransformDestination { get; set; }

        public Vector3 TargetingPositionOrigin { get; set; }

        public Vector3 TargetingPositionDestination { get; set; }

        // SET VISIBLE

        public override void SetVisible(bool isVisible)
        {
            // Toggles the renderer together with the base visibility state, which gates the
            // update.
            if (lineRenderer != null)
            {
                lineRenderer.enabled = isVisible;
            }

            base.SetVisible(isVisible);
        }

        // TARGETING COMMANDS

        public void UnbindTargetingParams()
        {
            TargetingTransformOrigin = null;
            TargetingTransformDestination = null;
            TargetingPositionOrigin = Vector3.zero;
            TargetingPositionDestination = Vector3.zero;
        }

        // COMMON INTERFACE

        public override void Spawn(bool isVisible = true)
        {
            base.Spawn(isVisible);
        }

        public override void Despawn()
        {
            UnbindTargetingParams();
            SetVisible(false);
            base.Despawn();
        }

        // INIT

        public override void VfxSystemInitController(FxController parent = null)
        {
            if (lineRenderer != null)
            {
                // World space lets endpoint positions be written directly, without converting to
                // the renderer's local space.
                lineRenderer.useWorldSpace = true;
                lineRenderer.enabled = false;
            }

            base.VfxSystemInitController(parent);
        }

        // UPDATE

        public override void VfxSystemUpdateController(VisualEffectsSystem.Components comps, float deltaTime)
        {
            if (IsVisible && lineRenderer != null)
            {
                // Each end prefers its transform. An origin transform at (1,2,3) draws from there;
                // with none, the line draws from TargetingPositionOrigin, which is zero after
                // unbinding.
                lineRenderer.SetPosition(0, TargetingTransformOrigin != null ? TargetingTransformOrigin.position : TargetingPositionOrigin);
                lineRenderer.SetPosition(1, TargetingTransformDestination != null ? TargetingTransformDestination.position : TargetingPositionDestination);
            }
        }
    }
}
