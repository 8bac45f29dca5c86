/*
 * Draws one thin ring of a given radius on the ground and masks it by a combat center passed to
 * its material. UpdateRadius rebuilds the ring only when the radius changes, and UpdateVisuals
 * pushes the center only when it changes. VfxSystemDeinitController destroys the owned mesh and
 * material handle.
 */
using FixedPointy;
using UnityEngine;

namespace LansaLix
{
	public class MovementRingIndicator : Ares.FxElement
	{
		[SerializeField] private float lineWidth = 0.05f;
		[SerializeField] private int segmentFidelity = 7;
		[SerializeField] private MeshFilter meshFilter;
		[SerializeField] private MeshRenderer meshRenderer;

		private int ringIndex;
		
		private float currentRadius;
		private Mesh baseMesh;
		private FixVec2 combatCenter = FixVec2.Zero;
		private RendererMaterial rendererMaterial;

		private static readonly int centerMaskId = Shader.PropertyToID("_CenterMask");

		private RendererMaterial RendererMaterial
		{ get { return RendererMaterial.GetOrCreate(ref rendererMaterial, meshRenderer); } }
		
		public override void VfxSystemDeinitController()
		{
			rendererMaterial?.Destroy();

			if (baseMesh != null)
			{
				DestroyImmediate(baseMesh, true);
				meshFilter.sharedMesh = null;
			}
			
			base.VfxSystemDeinitController();
		}

		public void UpdateRadius(float setRadius)
		{
			// currentRadius starts at 0, so a first call with a radius of about 0 builds no mesh.
			if (Mathf.Approximately(setRadius, currentRadius))
			{
				return;
			}
			
			currentRadius = setRadius;
			if (baseMesh != null)
			{
				DestroyImmediate(baseMesh, true);
				meshFilter.sharedMesh = null;
			}

			baseMesh = new Mesh();
			var segments = 360 / segmentFidelity;
			ProceduralMeshUtils.CreateRing(baseMesh, currentRadius, currentRadius + lineWidth, segments, segments, Mathf.Deg2Rad, 2 * Mathf.PI, true);
			meshFilter.sharedMesh = baseMesh;
		}

		public void UpdateVisuals(FixVec2 setCombatCenter)
		{
			// combatCenter starts at zero, so a zero center is not pushed until a different center
			// has been set.
			if (RendererMaterial.Material != null && setCombatCenter != combatCenter)
			{
				combatCenter = setCombatCenter;
				RendererMaterial.Material.SetVector(centerMaskId, setCombatCenter.FixVec2ToVector3());
			}
		}
	}
}
