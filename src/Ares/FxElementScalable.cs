/*
 * Scales its transform so a mesh reaches a requested radius. The first init captures the starting
 * scale and the renderer's world-space bounds, and SetRadius divides the radius by those extents.
 * A radius stored before init is applied when init runs. Start and OnDestroy run init and deinit,
 * so the element also works without a controller.
 */
using FixedPointy;
using UnityEngine;

namespace LansaLix.Ares {
	[AddComponentMenu("FxElement Scalable")]
	public class FxElementScalable : FxElement {

		public MeshRenderer ElementMeshRenderer {
			get { return elementRenderer; }
		}

		public float Radius {
			get { return radius; }
		}

		[SerializeField]
		private MeshRenderer elementRenderer;

		[SerializeField]
		private float radiusAdjustment = 0;

		[SerializeField]
		[Tooltip("Only scale along XZ plane, otherwise XYZ")]
		private bool scaleXZ;

		private bool isCreated;
		private Vector3 elementScaleStart;
		private Bounds elementStartBounds;
		private float radius;

		private void Start() {
			VfxSystemInitController(null);
		}

		private void OnDestroy() {
			VfxSystemDeinitController();
		}

		public override void VfxSystemInitController(FxController parent = null) {
			// isCreated makes init run only once, so the start scale and bounds are captured a
			// single time until deinit clears the flag.
			if (isCreated) {
				return;
			}

			isCreated = true;
			elementScaleStart = transform.localScale;
			elementStartBounds = elementRenderer != null ? elementRenderer.bounds : new Bounds(Vector3.zero, Vector3.one);
			
			if (radius != 0) {
				SetRadius(radius);
			}
		}

		public override void VfxSystemDeinitController() {
			if (!isCreated) {
				return;
			}
			
			isCreated = false;
			radius = 0f;
		}


		public void SetRadius(Fix fixRadius) {
			var floatRadius = fixRadius.ToFloat() + radiusAdjustment;
			SetRadius(floatRadius);
			this.radius = floatRadius;
		}

		public void SetRadius(float radius) {
			this.radius = radius + radiusAdjustment;
			if (!isCreated) {
				return;
			}

			float scaleX, scaleY, scaleZ;
			if (elementRenderer != null) {
				// Example: with bounds extents.x of 0.5 and a radius of 2, scaleX is 4. Without a
				// renderer, the starting local scale is the divisor instead.
				scaleX = radius / elementStartBounds.extents.x;
				scaleZ = radius / elementStartBounds.extents.z;
			} else {
				scaleX = radius / elementScaleStart.x;
				scaleZ = radius / elementScaleStart.z;
			}

			// The 0.01 floor keeps a zero or negative radius from producing a zero or flipped
			// scale.
			scaleX = Mathf.Max(scaleX, 0.01f);
			scaleZ = Mathf.Max(scaleZ, 0.01f);

			// With scaleXZ set, the height keeps its starting scale; otherwise Y follows the
			// larger of X and Z.
			if (scaleXZ) {
				scaleY = elementScaleStart.y;
			} else {
				scaleY = Mathf.Max(scaleX, scaleZ);
			}

			GameObjectUtil.SetScale(transform, scaleX, scaleY, scaleZ);
		}
	}
}
