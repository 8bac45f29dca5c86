using System;
using System.Collections.Generic;
using UnityEngine;
using FixedPointy;
using LansaLix;

namespace LansaLix.Ares.Navigation {
    [AddComponentMenu("Navigation/Artemis NavigationMeshModifier")]
    [AssertNotNullCustom]
    [ExecuteInEditMode]
	public class NavigationMeshModifier : MonoBehaviour
	{
		/// <summary>
		/// Object where this component is attached to won't be used for Navigation Mesh build.
		/// </summary>
		public bool ignoreFromBuild { get { return m_IgnoreFromBuild; } set { m_IgnoreFromBuild = value; } }
		/// <summary>
		/// This object won't be spawned dynamically during gameplay as an Entity.
		/// </summary>
		public bool notSpawnedDynamically { get { return m_NotSpawnedDynamically; } set { m_NotSpawnedDynamically = value; } }
		/// <summary>
		/// Defaults to true.
		/// </summary>
		public bool overrideArea { get { return m_OverrideArea; } set { m_OverrideArea = value; } }
        public DtArea area { get { return m_Area; } set { m_Area = value; } }
        public NavPolyAreas polyArea { get { return m_PolyArea; } set { m_PolyArea = value; } }

		[SerializeField]
		bool m_IgnoreFromBuild;

		[SerializeField]
		[Tooltip("This object wont be spawned dynamically during gameplay as an Entity")]
		bool m_NotSpawnedDynamically = false;
        [SerializeField]
        bool m_OverrideArea = true;   // Whether the area of navmesh surface covered by this component should be overridden 
		[SerializeField]
		DtArea m_Area;
		[SerializeField]
		NavPolyAreas m_PolyArea;

		void OnEnable()
		{
			// Only in play mode, and only the first Collider on this object. It is never
			// re-enabled here.
			if (UnityEngine.Application.isPlaying)
			{
				var collider = GetComponent<Collider>();
				if (collider != null)
				{
					collider.enabled = false;		// disable the collider
				}
			}
		}

		void OnDisable()
		{

		}

		// Create primitive meshes (sphere, cylinder, box, capsule), taking into account relative Transform scale
		public bool GenerateBoxMeshGeometry(BoxCollider boxCollider, Matrix4x4 mat, Fix heightAgent, DtArea area, List<Vector3> vertices, List<int> indices, List<Vector2> uvs)
		{
			var tx = boxCollider.transform;
			float sx = boxCollider.size.x * tx.lossyScale.x;
			float sy = boxCollider.size.y * tx.lossyScale.y;
			float sz = boxCollider.size.z * tx.lossyScale.z;

			// When asking for most likely walkable area
			float offsetY = 0f;
			if (area == DtArea.MostLikelyWalkable)
			{
				// Height is replaced by 1.6 × agent height; an agent height of 2 gives 3.2.
				sy = 1.6f * heightAgent.ToFloat();			// Extrude up agent height
				// Centre height 0.5 with y-scale 2 lowers the result by 1.0. The offset is applied
				// after the matrix, so mat does not scale it.
				offsetY = (boxCollider.center.y) * tx.lossyScale.y;
			}
			// Only the centre's y is used, and only in the walkable case.
			ProceduralMeshUtils.CreateBox(vertices, indices, uvs, sx, sy, sz, 5, 5, 5);

			// Convert from Mesh space to local (spawned inside navmesh root representation) space.
			for (int i = 0; i < vertices.Count; i++)
			{
				Vector3 tmp = mat.MultiplyPoint3x4(vertices[i]);
				tmp.y -= offsetY;
				vertices[i] = tmp;
			}
			return true;
		}

		public bool GenerateCapsuleMeshGeometry(CapsuleCollider capCollider, Matrix4x4 mat, Fix heightAgent, DtArea area, List<Vector3> vertices, List<int> indices, List<Vector2> uvs)
		{
			var tx = capCollider.transform;
			// The larger of the x and z scales sets the radius. Scale (2, 1, 3) with radius 0.5
			// gives 1.5.
			float sx = Mathf.Max(tx.lossyScale.x, tx.lossyScale.z);
			float height = capCollider.height * tx.lossyScale.y;
			float radius = capCollider.radius * sx;

			// When asking for most likely walkable area
			float offsetY = 0f;
			if (area == DtArea.MostLikelyWalkable)
			{
				height = 1.6f * heightAgent.ToFloat();			//	Extrude the mesh up to agent height. 
				offsetY = (capCollider.center.y) * tx.lossyScale.y;
			}

			// The capsule becomes an open cylinder whose height includes the hemispheres.
			ProceduralMeshUtils.CreateCylinder(vertices, indices, uvs, radius, radius, height, 10, 5, false);   // do not draw caps

			// Convert from Mesh space to local (spawned inside navmesh root representation) space.
			for (int i = 0; i < vertices.Count; i++)
			{
				Vector3 tmp = mat.MultiplyPoint3x4(vertices[i]);
				tmp.y -= offsetY;
				vertices[i] = tmp;
			}

			return true;    
		}

		public bool GenerateSphereMeshGeometry(SphereCollider sphereCollider, Matrix4x4 mat, Fix heightAgent, DtArea area, List<Vector3> vertices, List<int> indices, List<Vector2> uvs)
		{
			var tx = sphereCollider.transform;
			float sx = Mathf.Max(tx.lossyScale.x, tx.lossyScale.z);
			float radius = sphereCollider.radius * sx;

			// When asking for most likely walkable area
			float offsetY = 0f;
			if (area == DtArea.MostLikelyWalkable)
			{
				float height = 1.6f * heightAgent.ToFloat();
				offsetY = (sphereCollider.center.y) * tx.lossyScale.y;
				// In the walkable case the sphere becomes an agent-height cylinder with finer
				// segmentation.
				ProceduralMeshUtils.CreateCylinder(vertices, indices, uvs, radius, radius, height, 20, 10, false);
			}
			else
				ProceduralMeshUtils.CreateSphere(vertices, indices, uvs, radius, 5, 5, 0f, 6.28f, 0f, 3.14f);

			for (int i = 0; i < vertices.Count; i++)
			{
				Vector3 tmp = mat.MultiplyPoint3x4(vertices[i]);
				tmp.y -= offsetY;
				vertices[i] = tmp;
			}
			return true; 
		}
	}
}
