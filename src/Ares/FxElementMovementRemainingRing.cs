/*
 * Draws a ring that shows how much movement a unit has left. Each call to
 * UpdateMovementRemainingRing moves the ring and hides or shows it. When shown, it writes the
 * remaining diameter, and optionally an alpha, into the material of the child scalable element.
 * UpdateSettings pushes the constant shader settings (thickness, color, fixed opacity) on Awake,
 * and again on every update in the editor when live updates are on. Camera binding and VFX
 * init/deinit are passed to the child element before the base class runs, and deinit calls Destroy
 * on the material wrapper.
 */
using Cinemachine;
using DG.Tweening;
using FixedPointy;
using LansaLix;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;

namespace LansaLix.Ares {
	[AddComponentMenu("FxElement Movement Remaining Ring")]
	public class FxElementMovementRemainingRing : FxElement {
		/// <summary>
		/// Property IDs are resolved once, so the per-frame material writes avoid string lookups.
		/// </summary>
		private static readonly int centerMaskId = Shader.PropertyToID("_CenterMask");
		private static readonly int colorId = Shader.PropertyToID("_Color");
		private static readonly int sizeId = Shader.PropertyToID("_Size");
		private static readonly int ringThicknessId = Shader.PropertyToID("_RingThickness");
		private static readonly int opacityId = Shader.PropertyToID("_Opacity");

		// Subcomponents
		[AssertNotNull]
		[SerializeField]
		private FxElementScalable visualElement;

		// Shader Properties

		[Range(0f, 1f)]
		[SerializeField]
		private float ringThickness = 0.005f;

		[Range(0f, 1f)]
		[SerializeField]
		private float opacity = 1f;

		[SerializeField]
		private Color color = Color.white;


		// Distance Properties
		[SerializeField]
		private float maxRadius = 22f;

		// Live Editor updates.
		[SerializeField]
		private bool liveEditorUpdate;

		[SerializeField]
		private bool alwaysShow;

		[SerializeField]
		private bool scaleAlphaByDistance;

		[SerializeField]
		private AnimationCurve scaleByDistanceCurve = new AnimationCurve();

		private bool pipIsActive;

		/// <summary>
		/// Last center sent to the shader. UpdateCombatCenter skips the write when the new center
		/// equals this value, including the initial zero.
		/// </summary>
		private FixVec2 combatCenter = FixVec2.Zero;

		private RendererMaterial visualElementRendererMaterial;
		/// <summary>
		/// Passes the backing field by reference so the helper can fill it on first use. The result
		/// may be null, so callers check ElementMeshRenderer before using it.
		/// </summary>
		private RendererMaterial VisualElementRendererMaterial {
			get {
				return RendererMaterial.GetOrCreateCanBeNull(ref this.visualElementRendererMaterial, visualElement.ElementMeshRenderer);
			}
		}

		private void Awake() {
			UpdateSettings();
			// The ring object spans maxRadius on X and Z, which is the same length the _Size value
			// is divided by in UpdateMovementRemainingRing.
			transform.localScale = new Vector3(maxRadius, 1f, maxRadius);
		}

		public override void BindCamera(CinemachineVirtualCamera setCamera, CinemachineBrain worldCameraBrain = null) {
			if (visualElement != null) {
				visualElement.BindCamera(setCamera, worldCameraBrain);
			}

			base.BindCamera(setCamera, worldCameraBrain);
		}


		public override void UnbindCamera() {
			if (visualElement != null) {
				visualElement.UnbindCamera();
			}

			base.UnbindCamera();
		}

		public override void VfxSystemInitController(FxController parent = null) {
			if (visualElement != null) {
				visualElement.VfxSystemInitController(parent);
			}

			base.VfxSystemInitController(parent);
		}

		public override void VfxSystemDeinitController() {
			if (visualElement != null) {
				visualElement.VfxSystemDeinitController();
			}

			this.VisualElementRendererMaterial?.Destroy();

			base.VfxSystemDeinitController();
		}

		public void UpdateCombatCenter(FixVec2 setCombatCenter) {
			if (visualElement.ElementMeshRenderer != null && combatCenter != setCombatCenter) {
				combatCenter = setCombatCenter;
				VisualElementRendererMaterial.Material.SetVector(centerMaskId, setCombatCenter.FixVec2ToVector3());
			}
		}


		/// <summary>
		/// The ring stays hidden unless alt is held or alwaysShow is set. Size is the remaining
		/// diameter divided by maxRadius. With maxMovementRadius 10, distanceMoved 4 and maxRadius
		/// 22, size is 12/22 ≈ 0.55. Once the remaining radius is 11 or more, size reaches 1 and
		/// the ring is hidden.
		/// </summary>
		public void UpdateMovementRemainingRing(float distanceMoved, float maxMovementRadius, Vector3 position, bool altIsHeld) {
			if (!altIsHeld && !alwaysShow) {
				if (gameObject.activeInHierarchy) {
					gameObject.SetActive(false);
				}

				return;
			}

			float size = (maxMovementRadius - distanceMoved) * 2f / maxRadius;
			transform.position = position;

			if (liveEditorUpdate && CoreUtilShared.IsEditor()) {
				UpdateSettings();
			}

			if (size >= 1f) {
				if (gameObject.activeInHierarchy) {
					gameObject.SetActive(false);
				}

				return;
			}

			if (!gameObject.activeInHierarchy) {
				gameObject.SetActive(true);
			}

			if (visualElement.ElementMeshRenderer != null) {
				VisualElementRendererMaterial.Material.SetFloat(sizeId, size);
				// The maxMovementRadius check keeps the curve input, distanceMoved /
				// maxMovementRadius, from dividing by zero. While alt is held, the fixed opacity
				// is used instead of the curve.
				if (scaleAlphaByDistance && maxMovementRadius > 0) {
					float alpha = altIsHeld ? opacity : scaleByDistanceCurve.Evaluate(distanceMoved / maxMovementRadius);
					VisualElementRendererMaterial.Material.SetFloat(opacityId, alpha);
				}
			}
		}

		private void UpdateSettings() {
			if (visualElement.ElementMeshRenderer != null) {
				VisualElementRendererMaterial.Material.SetFloat(ringThicknessId, ringThickness);
				// With distance-based alpha, opacity is written on each update instead, so the
				// fixed value is not written here.
				if (!scaleAlphaByDistance) {
					VisualElementRendererMaterial.Material.SetFloat(opacityId, opacity);
				}

				VisualElementRendererMaterial.Material.SetColor(colorId, color);
			}
		}
	}
}
