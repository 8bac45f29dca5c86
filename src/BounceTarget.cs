/*
 * Draws a straight targeting line from an owner toward a target point, ending in a flat filigree
 * piece. GenerateTargetingAssets builds both meshes and stores them on their TargetAsset under an
 * ability id. UpdateBounceTarget then places and turns this object and the filigree each time the
 * target moves, and shows the object. AddAssets and SetInRange pass the two assets on to a shared
 * list or to their material switch.
 */
using System.Collections.Generic;
using UnityEngine;

namespace LansaLix
{

	public class BounceTarget : MonoBehaviour
	{
		[SerializeField] private float filigreeOffset = 0.5f;
		[SerializeField] private Vector2 filigreeSize = new Vector2(0.5f, 0.5f);
		[SerializeField] private float startOffset = 0.5f;
		[SerializeField] private float forcedVisibleLength = 0.5f;
		[SerializeField] private float lineWidth = 0.05f;
		[SerializeField] private float arrowLineOffset = 0.5f;
		
		[AssertNotNull]
		[SerializeField] private TargetAsset lineAsset;
		[AssertNotNull]
		[SerializeField] private TextureSlicedMesh slicedLineMesh;
		[AssertNotNull]
		[SerializeField] private TargetAsset filigreeAsset;

		public void GenerateTargetingAssets(string abilityId)
		{
			int segments = 1;
			int xSegments = 1;
			// Only a one-by-one sliced mesh is built here; its length is changed later through
			// slicedLineMesh.AdjustSize in UpdateBounceTarget.
			lineAsset.SetMesh(slicedLineMesh.GenerateMesh(xSegments, segments), abilityId);

			var filigreeMesh = new Mesh();
			ProceduralMeshUtils.CreatePlane(filigreeMesh, -filigreeSize.x, filigreeSize.y, 1, 1, new Vector2(0f, -filigreeSize.y / 2f));
			filigreeAsset.SetMesh(filigreeMesh, abilityId);
		}
		
		public void AddAssets(List<TargetAsset> targetAssets)
		{
			targetAssets.Add(lineAsset);
			targetAssets.Add(filigreeAsset);
		}

		public void SetInRange(bool isInRange)
		{
			lineAsset.SetInRange(isInRange);
			filigreeAsset.SetInRange(isInRange);
		}

		public void UpdateBounceTarget(Vector3 targetPos, Vector3 ownerPos)
		{
			Vector3 direction = targetPos - ownerPos;
			float dist = direction.magnitude;
			direction.Normalize();

			transform.position = ownerPos + direction * startOffset;
			
			Quaternion rotation = Quaternion.LookRotation(direction, Vector3.up);
			transform.rotation = rotation;

			// Worked example with every offset at 0.5 and a target 4 units away: the object sits
			// 0.5 out, adjustedDist is 3.5, the line gets 2.5 and the filigree sits at 3.5. For a
			// target 0.2 away, the forcedVisibleLength floor gives a line of 0 and puts the
			// filigree at 0.5.
			float adjustedDist = Mathf.Max(dist - startOffset, forcedVisibleLength);
			// The line is resized only once GenerateTargetingAssets or another SetMesh has given
			// it a mesh.
			if (lineAsset.SharedMesh != null)
			{
				slicedLineMesh.AdjustSize(lineAsset.SharedMesh, lineWidth, Mathf.Max(adjustedDist - filigreeOffset - arrowLineOffset, 0f));
			}
			
			var filigreeTrans = filigreeAsset.ElementMeshRenderer.transform;
			filigreeTrans.position = ownerPos + direction * Mathf.Max(dist - filigreeOffset, forcedVisibleLength + startOffset - filigreeOffset);
			filigreeTrans.rotation = rotation;

			SetElementActive(true);
		}

		public void SetElementActive(bool isActive)
		{
			gameObject.SetActive(isActive);
		}
	}
}
