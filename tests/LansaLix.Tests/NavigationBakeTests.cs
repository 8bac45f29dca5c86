// The bake is an editor tool: calls to it are kept only where UNITY_EDITOR is defined.
#define UNITY_EDITOR
using System.Collections.Generic;
using FixedPointy;
using LansaLix.Ares;
using LansaLix.Ares.Navigation;
using LansaLix.Ares.WorldHandle;
using UnityEngine;
using UnityEngine.AI;
using Xunit;

namespace LansaLix.Tests
{
    /// <summary>
    /// The navigation tool bakes a chunk's walkable meshes into its tile file, and the world's navigation loads that
    /// file and paths across it.
    /// </summary>
    [Collection("EngineLoop")]
    public class NavigationBakeTests
    {
        static Mesh Ground(Vector3[] vertices, int[] triangles)
        {
            Mesh mesh = new Mesh { vertices = vertices, triangles = triangles };
            mesh.RecalculateBounds();
            return mesh;
        }

        [Fact]
        public void BakedChunkIsLoadedByTheWorldAndPathedAcross()
        {
            // An L of three 10 x 10 squares in two walkable meshes: (0..10, 0..10), then (10..20, 0..20) less its
            // upper left, which lies at x 10 in the chunk.
            GameObject chunk = new GameObject("Chunk");
            NavigationSurfaceController surface = chunk.AddComponent<NavigationSurfaceController>();
            surface.UseGeometry = NavMeshCollectGeometry.RenderMeshes;
            GameObject first = new GameObject("First");
            first.transform.SetParent(chunk.transform);
            first.AddComponent<MeshFilter>().sharedMesh = Ground(
                new[] { new Vector3(0, 0, 0), new Vector3(10, 0, 0), new Vector3(10, 0, 10), new Vector3(0, 0, 10) },
                new[] { 0, 1, 2, 0, 2, 3 });
            GameObject second = new GameObject("Second");
            second.transform.SetParent(chunk.transform);
            second.transform.localPosition = new Vector3(10, 0, 0);
            second.AddComponent<MeshFilter>().sharedMesh = Ground(
                new[] { new Vector3(0, 0, 0), new Vector3(10, 0, 0), new Vector3(10, 0, 10), new Vector3(0, 0, 10), new Vector3(10, 0, 20), new Vector3(0, 0, 20) },
                new[] { 0, 1, 2, 0, 2, 3, 3, 2, 4, 3, 4, 5 });
            GameObject display = new GameObject("Display");
            display.transform.SetParent(chunk.transform);
            display.AddComponent<NavigationDisplay>();
            new GameObject("DisplayMesh").AddComponent<MeshFilter>().transform.SetParent(display.transform);

            string guid = "nav-bake-" + System.Guid.NewGuid().ToString("N");
            System.IO.Directory.CreateDirectory(WorldStateNavigation.NavDataRootPath);
            if (WorldStateNavigation.Client == null)
            {
                WorldStateNavigation.CreateClientInstance();
            }
            try
            {
                surface.BuildNavigationAsset(guid);

                // The tool shows what it baked: the six triangles.
                Assert.Equal(18, display.GetComponent<NavigationDisplay>().DisplayFilter.sharedMesh.triangles.Length);

                using WorldStateNavigation navigation = new WorldStateNavigation(new Handle<WorldNav>(4));
                Assert.True(navigation.LoadNavMeshAsset(guid, new EntityHandle(9), FixVec3.Zero, true));
                List<FixVec2> path = new List<FixVec2>();
                Assert.True(navigation.TryFindPath(new FixVec2(2, 5), new FixVec2(15, 18), path));
                // The straight line crosses the missing corner, so the path turns inside the L.
                Assert.True(path.Count >= 3);
                Assert.Equal(new FixVec2(2, 5), path[0]);
                Assert.Equal(new FixVec2(15, 18), path[path.Count - 1]);
                Assert.False(navigation.TryFindPath(new FixVec2(2, 5), new FixVec2(5, 15), path));
            }
            finally
            {
                System.IO.File.Delete(WorldStateNavigation.GetNavMeshAssetFilePath(guid));
                Object.DestroyImmediate(chunk);
            }
        }
    }
}
