/*
 * Movement pip that wraps a scalable visual element and forwards camera binding, init and deinit
 * to it. It positions itself on a radius from a start point. It also writes the combat center into
 * the element's material as a center-mask vector.
 */
using FixedPointy;
using LansaLix.SharedDataLoader;
using UnityEngine;

namespace LansaLix.Ares
{
    [AddComponentMenu("FxElement Movement Pip")]
    public class FxElementMovementPip : FxElement
    {
        [SerializeField]
        [AssertNotNull]
        private FxElementScalable visualElement;
        private bool pipIsActive = false;
        private FixVec2 combatCenter = FixVec2.Zero;
        /// <summary>
        /// Property ID is looked up once for all instances instead of by name on each write.
        /// </summary>
        private static readonly int centerMaskId = Shader.PropertyToID("_CenterMask");

        /// <summary>
        /// Filled lazily by the property below on first use.
        /// </summary>
        RendererMaterial visualElementRendererMaterial;

        RendererMaterial VisualElementRendererMaterial =>
            RendererMaterial.GetOrCreateCanBeNull(ref visualElementRendererMaterial, visualElement.ElementMeshRenderer, true, true);

        public override void BindCamera(Cinemachine.CinemachineVirtualCamera setCamera, Cinemachine.CinemachineBrain worldCameraBrain = null)
        {
            if (this.visualElement != null)
            {
                this.visualElement.BindCamera(setCamera, worldCameraBrain);
            }

            base.BindCamera(setCamera, worldCameraBrain);
        }

        public override void UnbindCamera()
        {
            if (this.visualElement != null)
            {
                this.visualElement.UnbindCamera();
            }

            base.UnbindCamera();
        }

        public override void VfxSystemInitController(FxController parent = null)
        {
            if (this.visualElement != null)
            {
                this.visualElement.VfxSystemInitController(parent);
            }

            base.VfxSystemInitController(parent);
        }

        public override void VfxSystemDeinitController()
        {
            if (this.visualElement != null)
            {
                this.visualElement.VfxSystemDeinitController();
            }
            
            VisualElementRendererMaterial?.Destroy();

            base.VfxSystemDeinitController();
        }

        public void UpdateCombatCenter(FixVec2 setCombatCenter)
        {
            // Writes the material only when the center differs from the last value written. The
            // starting value is zero, so a first call with zero writes nothing.
            if (visualElement.ElementMeshRenderer != null && combatCenter != setCombatCenter)
            {
                combatCenter = setCombatCenter;
                VisualElementRendererMaterial.Material.SetVector(centerMaskId, FixedPointyUnityExtensions.FixVec2ToVector3(setCombatCenter));
            }
        }

        public void UpdatePipPositionAndRotation(Vector3 offsetRoot, float radius, Vector3 worldStartPosVec3, Vector3 direction)
        {
            // Example: offset root (0,0,0), start (1,0,1), radius 2 and direction (1,0,0) give
            // (3,0,1), with the pip facing along +x and world up.
            var resultPos = offsetRoot + worldStartPosVec3 + radius * direction;
            this.SetFxPosition(resultPos);
            var lookRotation = Quaternion.LookRotation(direction, Vector3.up);
            this.SetFxRotation(lookRotation);
        }
    }
}
