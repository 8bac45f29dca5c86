/*
 * Manages a ring of TargetingFiligree pieces spaced evenly around a circle. CreateRadialFiligrees
 * builds meshes only for the pieces that fall within a half-width angle and sets them to the
 * out-of-range material. The position and rotation setters then walk a direction around the circle
 * in equal steps and place, in world space, only the pieces that hold a mesh.
 */
using System.Collections.Generic;

using UnityEngine;

namespace LansaLix
{

	public class TargetingFiligrees : MonoBehaviour
	{
		private const float FILIGREE_KLUDGE = 0.75f; // would like to be able to round to an integer, but arc can be float up there
		[SerializeField]
		[AssertNotNull]
		private TargetingFiligree[] filigrees;

		public IReadOnlyCollection<TargetingFiligree> Filigrees { get { return filigrees; } }
		
		public void SetInRange(bool isInRange)
		{
			foreach (var filigree in filigrees)
			{
				filigree.SetMaterial(isInRange);
			}
		}
		
		public void SetRadialFiligreePositions(Vector3 positionOrigin, Vector3 direction, float maxRange)
		{
			// Guard clause
			if (filigrees.Length == 0)
			{
				return;
			}

			var direct = direction;
			var initialAngle = 360f / filigrees.Length;
			foreach (var filigree in filigrees)
			{
				if (filigree.TargetAsset.SharedMesh != null)
				{
					filigree.TargetAsset.ElementMeshRenderer.transform.position = positionOrigin + direct * maxRange;
				}

				direct = Quaternion.Euler(0, initialAngle, 0) * direct;
			}
		}

		public void SetRadialFiligreeRotations(Quaternion initialRotation)
		{
			// Guard clause
			if (filigrees.Length == 0)
			{
				return;
			}

			// This is integer division: eight filigrees give 45 degrees per step.
			var initialAngle = 360 / filigrees.Length;
			foreach (var filigree in filigrees)
			{
				if (filigree.TargetAsset.SharedMesh != null)
				{
					filigree.TargetAsset.ElementMeshRenderer.transform.rotation = initialRotation;
				}

				initialRotation *= Quaternion.Euler(Vector3.up * initialAngle);
			}
		}
    
		public void CreateRadialFiligrees(string abilityId, float halfWidth, float radius)
		{
			// Guard clause
			if (filigrees.Length == 0)
			{
				return;
			}

			int index = 0;
			var initialAngle = 360f / filigrees.Length;
			foreach (var filigree in filigrees)
			{
				// Worked example with eight filigrees and halfWidth 60: the limit is 45, so
				// indices 0, 1 (45) and 7 (315) qualify. Once halfWidth reaches about 103,
				// halfWidth times 1.75 passes 180 and every filigree qualifies.
				if (((index * initialAngle) <= halfWidth * FILIGREE_KLUDGE) || ((index * initialAngle) >= 360 - (halfWidth * FILIGREE_KLUDGE)) || ((halfWidth + (halfWidth * FILIGREE_KLUDGE) >= 180)))
				{
					filigree.CreateMesh(abilityId, radius);
					filigree.SetMaterial(false);
				}
				index++;
			}
		}
	}
}
