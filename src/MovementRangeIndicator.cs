/*
 * Shows a movement range band on the ground as three procedural ring meshes: a filled band between
 * an inner and an outer radius, and a thin ring on each edge. UpdateVisuals turns the mana cost
 * into the two radii. Through UpdateRadius it rebuilds all three meshes only when a radius
 * changes. It then writes the combat center under _CenterMask into each of the three materials
 * that exists. This component owns the meshes and the per-renderer material handles and releases
 * them in VfxSystemDeinitController.
 */
using FixedPointy;
using UnityEngine;

namespace LansaLix
{
	public class MovementRangeIndicator : Ares.FxElement
	{
		[SerializeField] private float lineWidth = 0.05f;
		[SerializeField] private float rangeIndicatorRingLineWidth = 0.05f;
		[SerializeField] private int segmentFidelity = 7;
		[SerializeField] private MeshFilter meshFilterOuterGradient;
		[SerializeField] private MeshRenderer meshRendererOuterGradient;
		[SerializeField] private MeshFilter innerRingMeshFilter;
		[SerializeField] private MeshRenderer innerRingMeshRenderer;
		[SerializeField] private MeshFilter outerRingMeshFilter;
		[SerializeField] private MeshRenderer outerRingMeshRenderer;

		/// <summary>
		/// These meshes are built by UpdateRadius. Each one is assigned to its filter and destroyed
		/// before it is replaced.
		/// </summary>
		private Mesh outerGradientBaseMesh;
		private Mesh innerRingBaseMesh;
		private Mesh outerRingBaseMesh;
		/// <summary>
		/// These per-renderer material handles are cached through the GetOrCreate properties below
		/// and destroyed on deinit.
		/// </summary>
		private RendererMaterial rendererMaterial;
		private RendererMaterial innerRingRendererMaterial;
		private RendererMaterial outerRingRendererMaterial;

		private static readonly int centerMaskId = Shader.PropertyToID("_CenterMask");

		/// <summary>
		/// Both radii start at 0, so a first active UpdateVisuals that yields 0 and 0 (mana cost 0
		/// and dead zone 0) builds no mesh.
		/// </summary>
		private float outerRadius;
		private float innerRadius;
		
		private RendererMaterial RendererMaterial
		{ get { return RendererMaterial.GetOrCreate(ref rendererMaterial, meshRendererOuterGradient); } }
		private RendererMaterial InnerRingRendererMaterial
		{ get { return RendererMaterial.GetOrCreate(ref innerRingRendererMaterial, innerRingMeshRenderer); } }
		private RendererMaterial OuterRingRendererMaterial
		{ get { return RendererMaterial.GetOrCreate(ref outerRingRendererMaterial, outerRingMeshRenderer); } }
		
		/// <summary>
		/// Releases the material handles first. It then destroys each mesh and clears its filter so
		/// no renderer keeps a destroyed mesh, and finally calls the base deinit.
		/// </summary>
		public override void VfxSystemDeinitController()
		{
			rendererMaterial?.Destroy();
			innerRingRendererMaterial?.Destroy();
			outerRingRendererMaterial?.Destroy();
			
			if (outerGradientBaseMesh != null)
			{
				DestroyImmediate(outerGradientBaseMesh, true);
				meshFilterOuterGradient.sharedMesh = null;
			}

			if (innerRingBaseMesh != null)
			{
				DestroyImmediate(innerRingBaseMesh, true);
				innerRingMeshFilter.sharedMesh = null;
			}

			if (outerRingBaseMesh != null)
			{
				DestroyImmediate(outerRingBaseMesh, true);
				outerRingMeshFilter.sharedMesh = null;
			}
			
			base.VfxSystemDeinitController();
		}

		private void UpdateRadius()
		{
			if (outerGradientBaseMesh != null)
			{
				DestroyImmediate(outerGradientBaseMesh, true);
				meshFilterOuterGradient.sharedMesh = null;
			}

			if (innerRingBaseMesh != null)
			{
				DestroyImmediate(innerRingBaseMesh, true);
				innerRingMeshFilter.sharedMesh = null;
			}

			if (outerRingBaseMesh != null)
			{
				DestroyImmediate(outerRingBaseMesh, true);
				outerRingMeshFilter.sharedMesh = null;
			}
			
			// This is integer division: the default fidelity of 7 gives 51 segments for the full
			// circle.
			var segments = 360 / segmentFidelity;
			
			// Outer
			outerGradientBaseMesh = new Mesh();
			// The band spans from innerRadius out to outerRadius plus lineWidth, the same outer
			// edge as the outer ring below.
			ProceduralMeshUtils.CreateRing(outerGradientBaseMesh, innerRadius, outerRadius + lineWidth, segments, segments, Mathf.Deg2Rad, 2 * Mathf.PI, true);
			meshFilterOuterGradient.sharedMesh = outerGradientBaseMesh;
			
			// Inner ring
			innerRingBaseMesh = new Mesh();
			ProceduralMeshUtils.CreateRing(innerRingBaseMesh, innerRadius, innerRadius + rangeIndicatorRingLineWidth + lineWidth, segments, segments, Mathf.Deg2Rad, 2 * Mathf.PI, true);
			innerRingMeshFilter.sharedMesh = innerRingBaseMesh;
			
			// Outer ring
			outerRingBaseMesh = new Mesh();
			// The outer ring straddles outerRadius: it starts rangeIndicatorRingLineWidth inside
			// it and ends lineWidth outside it.
			ProceduralMeshUtils.CreateRing(outerRingBaseMesh, (outerRadius - rangeIndicatorRingLineWidth), outerRadius + lineWidth, segments, segments, Mathf.Deg2Rad, 2 * Mathf.PI, true);
			outerRingMeshFilter.sharedMesh = outerRingBaseMesh;
		}

		/// <summary>
		/// Meshes are rebuilt only when a radius actually changes. The center mask is pushed on
		/// every call, so a new center with unchanged radii is applied too.
		/// </summary>
		public void UpdateVisuals(bool isActive, int manaCost, float distancePerUnit, FixVec2 setCombatCenter, float deadZone)
		{
			// An inactive call skips all the updates below, so the radii and the center keep their
			// last values until the next active call.
			gameObject.SetActive(isActive);
			
			if (isActive)
			{
				// Worked example: manaCost 3, distancePerUnit 2 and deadZone 1 give inner 2*2+1 =
				// 5 and outer 3*2+1 = 7. A manaCost of 0 or less makes inner 0 and outer deadZone.
				var inner = manaCost > 0 ? (manaCost - 1) * distancePerUnit + deadZone : 0f;
				var outer = manaCost > 0 ? manaCost * distancePerUnit + deadZone : deadZone;

				// Update radius
				if (!Mathf.Approximately(inner, innerRadius) || !Mathf.Approximately(outer, outerRadius))
				{
					innerRadius = inner;
					outerRadius = outer;
					UpdateRadius();
				}

				if (RendererMaterial.Material != null)
				{
					RendererMaterial.Material.SetVector(centerMaskId, setCombatCenter.FixVec2ToVector3());
				}

				if (InnerRingRendererMaterial.Material != null)
				{
					InnerRingRendererMaterial.Material.SetVector(centerMaskId, setCombatCenter.FixVec2ToVector3());
				}

				if (OuterRingRendererMaterial.Material != null)
				{
					OuterRingRendererMaterial.Material.SetVector(centerMaskId, setCombatCenter.FixVec2ToVector3());
				}
			}
		}
	}
}
