/*
 * Wraps one mesh renderer used by targeting visuals and stores a separate generated mesh per
 * ability id, so switching abilities swaps meshes without rebuilding them. SetMesh stores a mesh
 * and shows it, LoadAbilityMesh shows a stored one, and the clear and destroy methods free the
 * stored meshes. This component takes ownership of each mesh passed to SetMesh. The material
 * switches between in-range and out-of-range versions through a cached RendererMaterial.
 */
using FixedPointy;

namespace LansaLix
{
	using System.Collections.Generic;
	using UnityEngine;


	public class TargetAsset : MonoBehaviour
	{
		[AssertNotNull]
		[SerializeField] private MeshFilter elementMeshFilter;
		[SerializeField][AssertNotNull]
		private MeshRenderer elementMeshRenderer;
		[SerializeField] private Material inRangeMaterial;
		[SerializeField] private Material notInRangeMaterial;

		private readonly Dictionary<string, Mesh> abilityMeshes = new Dictionary<string, Mesh>();

		private RendererMaterial elementRendererMaterial;

		private static readonly int centerMaskId = Shader.PropertyToID("_CenterMask");
		
		public MeshRenderer ElementMeshRenderer { get { return elementMeshRenderer; } }
		/// <summary>
		/// Null means no mesh is shown. The other targeting classes here skip placing an element
		/// whose SharedMesh is null.
		/// </summary>
		public Mesh SharedMesh { get { return elementMeshFilter.sharedMesh; } }
		public RendererMaterial RendererMaterial { get { return RendererMaterial.GetOrCreate(ref elementRendererMaterial, elementMeshRenderer); } }

		public void ClearAbilities()
		{
			foreach (var pair in abilityMeshes)
			{
				DestroyImmediate(pair.Value, true);
			}

			elementMeshFilter.sharedMesh = null;
			abilityMeshes.Clear();
		}

		public void ClearAbilityId(string abilityId)
		{
			if (abilityMeshes.TryGetValue(abilityId, out var mesh))
			{
				// This is checked before the destroy, so the filter is cleared only when it is
				// showing this ability's mesh.
				var isCurrent = elementMeshFilter.sharedMesh == mesh;
				DestroyImmediate(mesh, true);
				if (isCurrent)
				{
					elementMeshFilter.sharedMesh = null;
				}
			}

			abilityMeshes.Remove(abilityId);
		}

		public void SetMesh(Mesh setMesh, string setAbilityId)
		{
			// Replacing an ability's mesh destroys the earlier one, so building again for the same
			// id does not pile up meshes.
			if (abilityMeshes.TryGetValue(setAbilityId, out var mesh))
			{
				DestroyImmediate(mesh, true);
			}
			
			abilityMeshes[setAbilityId] = setMesh;
			elementMeshFilter.sharedMesh = setMesh;
		}

		public void LoadAbilityMesh(string setAbilityId)
		{
			if (abilityMeshes.TryGetValue(setAbilityId, out var mesh))
			{
				elementMeshFilter.sharedMesh = mesh;
			}
			else
			{
				// An unknown id leaves the element showing nothing, rather than another ability's
				// mesh.
				elementMeshFilter.sharedMesh = null;
			}
		}

		public void SetInRange(bool isInRange)
		{
			RendererMaterial.Material = isInRange ? inRangeMaterial : notInRangeMaterial;
		}

		public void SetCombatCenter(Vector3 combatCenter)
		{
			if (RendererMaterial.Material != null)
			{
				RendererMaterial.Material.SetVector(centerMaskId, combatCenter);
			}
		}

		public void DestroyElement()
		{
			foreach (var kv in abilityMeshes)
			{
				DestroyImmediate(kv.Value, true);
			}

			abilityMeshes.Clear();
				
			if (elementMeshFilter.sharedMesh != null)
			{
				elementMeshFilter.sharedMesh = null;
			}
			
			elementRendererMaterial?.Destroy();
		}
	}
}
