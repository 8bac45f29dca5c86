/*
 * Builds and lays out an arc-shaped targeting shape: an outer ring edge, an optional inner edge
 * and gradient fill, and filigree pieces spaced evenly around the circle. CreateRadialFiligrees
 * makes meshes for the filigrees that fall inside the arc and for the rings, and stores each on
 * its TargetAsset under the ability id. The position and rotation setters then step around the
 * circle and move only the filigrees that hold a mesh. SetInRange swaps materials and picks the
 * gradient material by range tier.
 */
using System.Collections.Generic;
using UnityEngine;

namespace LansaLix
{

	public class RadialFiligrees : MonoBehaviour
	{
		private const float FILIGREE_KLUDGE = 5f; // would like to be able to round to an integer, but arc can be float up there
		
		[SerializeField] private float lineWidth = 0.05f;
		[SerializeField] private int segmentFidelity = 5;
		[SerializeField] private float innerRingOffset = 0.5f;
		[SerializeField] private Vector2 filigreeSize = new Vector2(0.5f, 0.52f);
		[SerializeField] private float filigreeOffset = 0.5f;
		
		[Space]
		[SerializeField] private int mediumRange = 3;
		[SerializeField] private int largeRange = 7;
		
		[AssertNotNull]
		[SerializeField] private TargetAsset[] filigrees;
		[SerializeField] private TargetAsset innerRing;
		[AssertNotNull]
		[SerializeField] private TargetAsset outerRing;

		[SerializeField] private TargetAsset gradientAsset;
		
		[AssertNotNull]
		[SerializeField] private Material[] gradientMaterialsActive;
		[AssertNotNull]
		[SerializeField] private Material[] gradientMaterialsInactive;
    
		public void SetInitialRadialFiligreePositions(Vector3 direction, float maxRange)
		{
			// Guard clause
			if (filigrees.Length == 0)
			{
				return;
			}
			
			// Below mediumRange the filigrees are spaced as if there were four, 90 degrees apart.
			// Otherwise the step is 360 divided by the array length, such as 45 degrees for eight.
			var anglePerFiligreeAdjust = maxRange < mediumRange ? 4 : filigrees.Length;
			var initialAngle = 360f / anglePerFiligreeAdjust;

			var direct = direction;
			foreach (var filigree in filigrees)
			{
				if (filigree == null)
				{
					continue;
				}
				
				if (filigree.SharedMesh != null)
				{
					// This is a local position, relative to this object. Null entries are skipped
					// without advancing the angle, but entries without a mesh still advance it.
					filigree.ElementMeshRenderer.transform.localPosition = direct * maxRange;
				}

				direct = Quaternion.Euler(0, initialAngle, 0) * direct;
				direct.Normalize();
			}
		}

		public void SetInRange(bool isInRange, float maxRange)
		{
			foreach (var filigree in filigrees)
			{
				filigree.SetInRange(isInRange);
			}

			if (innerRing != null)
			{
				innerRing.SetInRange(isInRange);
			}

			outerRing.SetInRange(isInRange);

			if (gradientAsset != null)
			{
				// Tier index: 2 above largeRange, 1 above mediumRange, else 0. With the defaults,
				// a maxRange of 5 picks 1 and a maxRange of exactly 3 picks 0, so both material
				// arrays need at least three entries.
				var index = maxRange > largeRange ? 2 : maxRange > mediumRange ? 1 : 0;
				gradientAsset.RendererMaterial.Material = isInRange ? gradientMaterialsActive[index] : gradientMaterialsInactive[index];
			}
		}

		public void SetInitialRadialFiligreeRotations(Quaternion initialRotation, float maxRange)
		{
			// Guard clause
			if (filigrees.Length == 0)
			{
				return;
			}
			
			var anglePerFiligreeAdjust = maxRange < mediumRange ? 4 : filigrees.Length;
			// This is integer division, so each rotation step is a whole number of degrees.
			var initialAngle = 360 / anglePerFiligreeAdjust;
			foreach (var filigree in filigrees)
			{
				if (filigree == null)
				{
					continue;
				}
				
				if (filigree.SharedMesh != null)
				{
					filigree.ElementMeshRenderer.transform.localRotation = initialRotation;
				}

				initialRotation *= Quaternion.Euler(Vector3.up * initialAngle);
			}
		}
		
		public void AddAssets(List<TargetAsset> targetAssets)
		{
			foreach (var filigree in filigrees)
			{
				targetAssets.Add(filigree);
			}

			if (innerRing != null)
			{
				targetAssets.Add(innerRing);
			}
			
			targetAssets.Add(outerRing);

			if (gradientAsset != null)
			{
				targetAssets.Add(gradientAsset);
			}
		}

		public void UpdateFiligreeVisibility(float arc)
		{
			var halfWidth = arc / 2f;
			var isFullArc = Mathf.Approximately(arc, 360f);
			int index = 0;
			var initialAngle = 360f / filigrees.Length;
			foreach (var filigree in filigrees)
			{
				// Worked example with eight filigrees 45 degrees apart and a 120 degree arc, so
				// halfWidth is 60. Index 0 (0+5 <= 60) and index 1 (50 <= 60) pass on one side,
				// and index 7 (315-5 >= 300) passes on the other. Indices 2 to 6 are hidden.
				if (isFullArc || ((index * initialAngle) + FILIGREE_KLUDGE <= halfWidth || ((index * initialAngle) - FILIGREE_KLUDGE >= 360f - halfWidth)))
				{
					filigree.gameObject.SetActive(true);
				}
				else
				{
					filigree.gameObject.SetActive(false);
				}
				index++;
			}
		}
		
		public void CreateRadialFiligrees(string abilityId, float arc, float minRange, float setMaxRange)
		{
			// Guard clause
			if (filigrees.Length == 0)
			{
				return;
			}
			
			var halfWidth = arc / 2f;
			// One ring segment for each segmentFidelity degrees of arc, at least one: a 120 degree
			// arc with fidelity 5 gives 24.
			var ringResolution = (int)Mathf.Max(arc / segmentFidelity, 1);
			int index = 0;
			var initialAngle = 360f / filigrees.Length;
			var anglePerFiligreeAdjust = setMaxRange < mediumRange ? 4 : filigrees.Length;
			var isFullArc = Mathf.Approximately(arc, 360f);
			foreach (var filigree in filigrees)
			{
				// When the filigrees are spaced as four, only the first four get meshes. The
				// inside-arc test below still uses the true spacing of 360 divided by the array
				// length.
				if (index >= anglePerFiligreeAdjust)
				{
					break;
				}
				
				// A filigree outside the arc gets no new mesh here, so any mesh it already stores
				// for this ability id stays as it was.
				if (isFullArc || ((index * initialAngle) + FILIGREE_KLUDGE <= halfWidth || ((index * initialAngle) - FILIGREE_KLUDGE >= 360f - halfWidth)))
				{
					var filigreeMesh = new Mesh();
					ProceduralMeshUtils.CreatePlane(filigreeMesh, -filigreeSize.x, filigreeSize.y, 1, 1, new Vector2(0f, filigreeOffset));
					filigree.SetMesh(filigreeMesh, abilityId);
				}
				index++;
			}

			// Inner edge
			if (innerRing != null)
			{
				var floatingMesh = new Mesh();
				// The inner edge is a thin ring, 0.55 of lineWidth wide, that sits innerRingOffset
				// inside maxRange. Each ring here gets the same arc, passed in radians and
				// starting at 90 minus halfWidth degrees.
				ProceduralMeshUtils.CreateRing(floatingMesh, setMaxRange - (lineWidth * 0.55f) - innerRingOffset, setMaxRange - innerRingOffset, ringResolution, ringResolution, (-halfWidth + 90) * Mathf.Deg2Rad, arc * Mathf.Deg2Rad);
				innerRing.SetMesh(floatingMesh, abilityId);
			}
			
			var ringMesh = new Mesh();
			ProceduralMeshUtils.CreateRing(ringMesh, setMaxRange - lineWidth, setMaxRange, ringResolution, ringResolution, (-halfWidth + 90) * Mathf.Deg2Rad, arc * Mathf.Deg2Rad);
			outerRing.SetMesh(ringMesh, abilityId);

			if (gradientAsset != null)
			{
				var gradientMesh = new Mesh();
				ProceduralMeshUtils.CreateRing(gradientMesh, minRange, setMaxRange, ringResolution, ringResolution, (-halfWidth + 90) * Mathf.Deg2Rad, arc * Mathf.Deg2Rad);
				gradientAsset.SetMesh(gradientMesh, abilityId);
			}
		}
	}
}
