/*
 * Shows a navigation mesh as a generated Unity mesh on a child MeshFilter, in both edit and play
 * mode. Each SetNavMesh overload follows the same steps: activate the object, hide the display,
 * destroy the previously generated mesh, assign a new one and show it. ClearNavMesh runs on
 * enable, on disable and when the display is toggled. ShowNavMesh also repositions this object
 * relative to its parent, and hiding clears the bounding-box gizmo flag.
 */
using System;
using System.Collections.Generic;
using Unity.Mathematics;
using UnityEngine;
using FixedPointy;
using LansaLix;
using LansaLix.Ares;
using LansaLix.Ares.WorldEditor;

namespace LansaLix.Ares.Navigation
{
	[ExecuteAlways]
	[AddComponentMenu("Navigation/Artemis NavMesh Display", 33)]
	public class NavigationDisplay : MonoBehaviour
	{
		/// <summary>
		/// Looks up the filter once, including inactive children, and caches it; the lookup runs
		/// again if the cached filter has been destroyed.
		/// </summary>
		public MeshFilter DisplayFilter
		{
			get
			{
				if (_displayFilter == null)
				{
					_displayFilter = GetComponentInChildren<MeshFilter>(true);
				}
				return _displayFilter;
			}
		}
		
		public bool IsActive => DisplayFilter != null && DisplayFilter.gameObject.activeSelf && DisplayFilter.sharedMesh != null;

		[NonSerialized] private MeshFilter _displayFilter;
		[NonSerialized] public int2 Coord;
		[NonSerialized] public DtBoundingBox dtBounds;
		[NonSerialized] public UnityEngine.Bounds unityBounds;
		private NavigationSurfaceController parentController;
		private ChunkView chunkView; // Cached on enable
		private bool enableBoundingBoxGizmo;

		void OnEnable()
		{
			parentController = GetComponentInParent<NavigationSurfaceController>();
			chunkView = GetComponentInParent<ChunkView>();

			// Only the Y rotation is zeroed; X and Z rotation are kept.
			var pos = transform.eulerAngles;        // get euler
			if (pos.y != 0f)                        // skip work if already zero
			{
				pos.y = 0f;                         // set
				transform.eulerAngles = pos;        // write back
			}

			// Starts with no mesh, so none carries over from an earlier enable.
			ClearNavMesh();
		}

		void OnDisable()
		{
			ClearNavMesh();
		}

		public void EnableDisplay()
		{
			gameObject.SetActive(true);
			ClearNavMesh();
		}
		
		public void DisableDisplay()
		{
			ClearNavMesh();
		}

		public void SetNavMesh(NavMesh navMesh, bool enableBoundingBox = false)
		{
			if (DisplayFilter != null)
			{
				this.gameObject.SetActive(true);
				ShowNavMesh(false);

				DestroyGeneratedMesh();
				DisplayFilter.sharedMesh = NavMeshClientUtils.ToMesh(navMesh);
				// The name marks the mesh as generated, so DestroyGeneratedMesh will free it on
				// the next rebuild or clear.
				DisplayFilter.sharedMesh.name = "GeneratedNavMesh";
				ShowNavMesh(true);
				this.dtBounds = navMesh.Bounds;
				// The bounding-box flag is set after ShowNavMesh(true), because hiding clears it.
				this.unityBounds = navMesh.Bounds.ToUnityBounds(); // Set the bounds for the navmesh display.
				enableBoundingBoxGizmo = enableBoundingBox;
			}
		}

		/// <summary>
		/// Unlike the overload above, this does not update Coord or either bounds field, so they
		/// keep their previous values.
		/// </summary>
		public void SetNavMesh(NavMeshClientUtils data)
		{
			if (DisplayFilter != null)
			{
				this.gameObject.SetActive(true);
				ShowNavMesh(false);

				DestroyGeneratedMesh();
				DisplayFilter.sharedMesh = data.ToMesh();
				DisplayFilter.sharedMesh.name = "GeneratedNavMesh";
				ShowNavMesh(true);
			}
		}

        public void SetNavMesh(NavMeshInputDataBuilder input, UnityEngine.Bounds sourceBounds)
        {
            if (DisplayFilter != null)
            {
                this.gameObject.SetActive(true);
                ShowNavMesh(false);

                DestroyGeneratedMesh();
                DisplayFilter.sharedMesh = NavMeshClientUtils.ToMesh(input);
                DisplayFilter.sharedMesh.name = "GeneratedNavMesh";
                ShowNavMesh(true);

				// Store the original Unity World Bounds from the source representation.
				this.Coord = input.Coord;
				this.dtBounds = input.GeomBounds;
				// The Unity bounds come from the caller rather than being derived from the
				// geometry bounds.
				this.unityBounds = sourceBounds;
            }
        }

		public void SetNavMesh(NavMeshTileSet tiles)
		{
			if (DisplayFilter != null)
			{
				this.gameObject.SetActive(true);
				ShowNavMesh(false);

				DestroyGeneratedMesh();
				DisplayFilter.sharedMesh = NavMeshClientUtils.ToMesh(tiles);
				DisplayFilter.sharedMesh.name = "GeneratedNavMesh";
				ShowNavMesh(true);
			}
			
		}

        public void ClearNavMesh()
        {
            if (DisplayFilter != null)
            {
                ShowNavMesh(false);
                DestroyGeneratedMesh();
                // A mesh not named as generated is detached here but not destroyed.
                DisplayFilter.sharedMesh = null;
            }
           
        }

		private void DestroyGeneratedMesh()
		{
			var mesh = DisplayFilter.sharedMesh;
			if (mesh != null && mesh.name == "GeneratedNavMesh")
			{
				DisplayFilter.sharedMesh = null;
				// Destroy is deferred and only works in play mode, so edit mode uses
				// DestroyImmediate.
				if (Application.isPlaying) Destroy(mesh); else DestroyImmediate(mesh);
			}
		}

        public void ShowNavMesh(bool show)
        {
			if (DisplayFilter != null)
			{
				if (transform.parent != null)
				{
					var pos = transform.parent.transform.position;
					// With parent at (10, 0, 5) and no parent rotation or scale, local becomes
					// (-10, 0.02, -5), placing this object at world (0, 0.02, 0).
					transform.localPosition = new Vector3(-pos.x, -pos.y + 0.02f, -pos.z);
				}
				DisplayFilter.gameObject.SetActive(show);
			}

			// Runs even without a filter, so hiding always clears the gizmo flag.
			if (!show)
            {
                enableBoundingBoxGizmo = false;
            }
		}

		#region Event Callbacks
		private void OnDebugNavDisplayToggled(bool isActive)
		{
			if (isActive)
			{
				Vector3 center = this.parentController != null ? this.parentController.transform.position : this.transform.position;
				// Tries a point lookup at the controller's position first, then falls back to this
				// chunk's id; if neither finds a mesh, the display is left unchanged.
				if (WorldStateNavigation.Client.TryGetNavMeshWithPointInBounds(center.ToFixVec2(), out var navMesh))
				{
					SetNavMesh(navMesh);
				}
				else if (this.chunkView != null && WorldStateNavigation.Client.TryGetNavMesh(this.chunkView.chunkGuid, out navMesh))
				{
					SetNavMesh(navMesh);
				}
			}
			else
			{
				ShowNavMesh(false);
			}
		}

		private void OnNavPathQuery(List<FixVec2> pathResult)
		{
			foreach (var fixVec in pathResult)
			{
				// Each point draws one green segment from its converted position up to the same X
				// and Z at height 2, lasting two seconds.
				Vector3 lastPoint = fixVec.FixVec2ToVector3();

				Vector3 currentPoint = new Vector3(fixVec.X.ToFloat(), 2f, fixVec.Y.ToFloat());

				Debug.DrawLine(lastPoint, currentPoint, Color.green, 2f);
			}
		}
		#endregion
	}
}
