/*
 * Static versions of the ring-of-filigrees layout that work directly on TargetAsset arrays. They
 * create plane meshes for the elements inside a half-width angle, then place and turn the elements
 * in equal angular steps around a world-space origin.
 */
using UnityEngine;

namespace LansaLix
{

	public static class TargetingFiligreesHelper
	{
		private const float FILIGREE_KLUDGE = 0.75f;
		
		public static void SetRadialFiligreePositions(Vector3 positionOrigin, Vector3 direction, float maxRange, TargetAsset[] meshFilterFiligrees)
		{
			var direct = direction;
			var initialAngle = 360f / meshFilterFiligrees.Length;
			foreach (var element in meshFilterFiligrees)
			{
				if (element.SharedMesh != null)
				{
					element.ElementMeshRenderer.transform.position = positionOrigin + direct * maxRange;
				}

				// The direction advances for each element, so an element without a mesh still
				// keeps its slot on the circle.
				direct = Quaternion.Euler(0, initialAngle, 0) * direct;
			}
		}

		public static void SetRadialFiligreeRotations(Quaternion initialRotation, TargetAsset[] meshFilterFiligrees)
		{
			var initialAngle = 360 / meshFilterFiligrees.Length;
			foreach (var element in meshFilterFiligrees)
			{
				if (element.SharedMesh != null)
				{
					element.ElementMeshRenderer.transform.rotation = initialRotation;
				}

				initialRotation *= Quaternion.Euler(Vector3.up * initialAngle);
			}
		}
    
		public static void CreateRadialFiligrees(string abilityId, float halfWidth, TargetAsset[] filigrees, Vector2 filigreeSize, Vector2 offset)
		{
			int index = 0;
			var initialAngle = 360f / filigrees.Length;
			foreach (var filigree in filigrees)
			{
				// This is the same selection as in TargetingFiligrees: with eight elements and
				// halfWidth 60, elements 0, 1 and 7 get a mesh, and a halfWidth of about 103 or
				// more selects all of them.
				if ((index * initialAngle) <= halfWidth * FILIGREE_KLUDGE || (index * initialAngle) >= 360 - (halfWidth * FILIGREE_KLUDGE) || (halfWidth + (halfWidth * FILIGREE_KLUDGE) >= 180))
				{
					var filigreeMesh = new Mesh();
					ProceduralMeshUtils.CreatePlane(filigreeMesh, -filigreeSize.x, filigreeSize.y, 1, 1, offset);
					filigree.SetMesh(filigreeMesh, abilityId);
				}
				index++;
			}
		}
	}
}
