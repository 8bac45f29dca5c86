/*
 * A single filigree piece whose size, offset and material depend on a range tier: small below
 * mediumThreshold, medium below largeThreshold, otherwise large. CreateMesh records the radius and
 * builds the plane for that tier on the TargetAsset under an ability id. SetMaterial later reads
 * the stored radius, so it belongs after CreateMesh.
 */
using UnityEngine;

namespace LansaLix
{

	public class TargetingFiligree : MonoBehaviour
	{
		[SerializeField] private float mediumThreshold = 3f;
		[SerializeField] private float largeThreshold = 7f;
		
		[Space]
		[SerializeField]
		[Header("Offsets")]
		private Vector2 smOffset = new Vector2(0, 0.5f);
		[SerializeField] private Vector2 medOffset = new Vector2(0f, 0.5f);
		[SerializeField] private Vector2 lgOffset = new Vector2(0f, 0.5f);
		
		[Space]
		[SerializeField]
		[Header("sized")]
		private Vector2 smSize = Vector2.one;
		[SerializeField] private Vector2 medSize = Vector2.one;
		[SerializeField] private Vector2 lgSize = Vector2.one;
		
		[SerializeField] private TargetAsset targetAsset;
		
		[Space]
		[SerializeField]
		[Header("ActiveMaterials Materials")]
		private Material smMaterialActive;
		[SerializeField] private Material medMaterialActive;
		[SerializeField] private Material lgMaterialActive;
		
		[Space]
		[SerializeField]
		[Header("Inactive Materials")]
		private Material smMaterialInactive;
		[SerializeField] private Material medMaterialInactive;
		[SerializeField] private Material lgMaterialInactive;

		/// <summary>
		/// CreateMesh sets this value. Until then it stays 0, which selects the small tier.
		/// </summary>
		private float range;
		
		public TargetAsset TargetAsset { get { return targetAsset; } }
    
		public void SetMaterial(bool isInRange)
		{
			if (range < mediumThreshold)
			{
				targetAsset.RendererMaterial.Material = isInRange ? smMaterialActive : smMaterialInactive;
			}
			else if (range < largeThreshold)
			{
				targetAsset.RendererMaterial.Material = isInRange ? medMaterialActive : medMaterialInactive;
			}
			else
			{
				targetAsset.RendererMaterial.Material = isInRange ? lgMaterialActive : lgMaterialInactive;
			}
		}
		
		public void CreateMesh(string abilityId, float radius, Vector2? additionalOffset = null)
		{
			range = radius;
			// With the default thresholds, a radius of 2 is small, 5 is medium and exactly 7 is
			// large.
			var size = radius < mediumThreshold ? smSize : radius < largeThreshold ? medSize : lgSize;
			var offset = radius < mediumThreshold ? smOffset : radius < largeThreshold ? medOffset : lgOffset;
			if (additionalOffset != null)
			{
				// The extra offset is added on top of the tier offset: (0, 0.5) plus (0, 1) gives
				// (0, 1.5).
				offset += additionalOffset.Value;
			}

			var filigreeMesh = new Mesh();
			ProceduralMeshUtils.CreatePlane(filigreeMesh, -size.x, size.y, 1, 1, offset);
			targetAsset.SetMesh(filigreeMesh, abilityId);
		}
	}
}
