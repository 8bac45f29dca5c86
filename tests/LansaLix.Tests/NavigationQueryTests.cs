using System.Collections.Generic;
using FixedPointy;
using LansaLix.Ares;
using LansaLix.Ares.Navigation;
using LansaLix.Ares.WorldEditor;
using LansaLix.Ares.WorldHandle;
using Unity.Mathematics;
using Xunit;

namespace LansaLix.Tests
{
    /// <summary>
    /// Builds a cached navmesh tile from walkable triangles, loads it into a NavMesh as
    /// WorldStateNavigation does, and queries it through NavigationQuery.
    /// </summary>
    // Not beside other simulation tests: the navmesh engine's random state is static.
    [Collection("EngineLoop")]
    public class NavigationQueryTests
    {
        static FixVec3 V(int x, int z) => new FixVec3(x, 0, z);

        static readonly DtBoundingBox LBounds = new DtBoundingBox(V(0, 0), new FixVec3(20, 1, 20));

        /// <summary>
        /// An L of three 10 x 10 squares: (0..10, 0..10), (10..20, 0..10), (10..20, 10..20).
        /// </summary>
        static NavMeshBuilder BuildLShape()
        {
            NavMeshBuilder builder = new NavMeshBuilder(NavMeshBuildSettings.Default(), NavAgentSettings.Default());
            using (NavMeshInputDataBuilder input = new NavMeshInputDataBuilder(new NavMeshTileBounds(int2.zero, LBounds)))
            {
                // Two geometry sources, as the editor collects them: the first square, then the other two.
                input.Append(new[] { V(0, 0), V(10, 0), V(10, 10), V(0, 10) }, new[] { 0, 1, 2, 0, 2, 3 }, DtArea.Walkable);
                input.Append(new[] { V(10, 0), V(20, 0), V(20, 10), V(10, 10), V(20, 20), V(10, 20) },
                    new[] { 0, 1, 2, 0, 2, 3, 3, 2, 4, 3, 4, 5 }, DtArea.Walkable);
                Assert.True(builder.BuildFromSingleInput(input.ToBuildInputData()));
            }
            return builder;
        }

        static NavMesh CreateLShapedNavMesh()
        {
            NavMeshBuilder builder = BuildLShape();
            NavMesh navMesh = new NavMesh(DtNavMeshParams.Default(), DtTileCacheParams.Default(), LBounds, "test-chunk", new EntityHandle(7), true);
            foreach (NavMeshCachedTile tile in builder.CachedTileSet.Values)
            {
                Assert.True(navMesh.AddOrReplaceCachedTile(tile));
            }
            return navMesh;
        }

        [Fact]
        public void PathTurnsTheCornerInsideTheMesh()
        {
            using NavMesh navMesh = CreateLShapedNavMesh();
            using NavigationQuery query = new NavigationQuery(navMesh, 1024, new Handle<WorldNav>(2));

            FixVec3[] points = new FixVec3[16];
            Assert.True(query.TryFindPath(NavQuerySettings.Default, V(2, 5), V(15, 18), points, out int count));

            Assert.True(count >= 3);
            Assert.Equal(V(2, 5), points[0]);
            Assert.Equal(V(15, 18), points[count - 1]);
            // The straight line from start to end crosses the empty corner, so the path bends.
            DtRaycastResult ray = new DtRaycastResult();
            query.Raycast(NavQuerySettings.Default, V(2, 5), V(15, 18), ref ray);
            Assert.True(ray.Hit);
        }

        [Fact]
        public void ObstacleCutsThePathAndRemovingItRestoresIt()
        {
            using NavMesh navMesh = CreateLShapedNavMesh();
            EntityHandle blocker = new EntityHandle(42);
            FixVec3[] points = new FixVec3[16];

            Assert.True(navMesh.AddBoxObstacle(blocker, V(15, 5), new FixVec3(5, 1, 5), Fix.Zero));
            using (NavigationQuery query = new NavigationQuery(navMesh, 1024, new Handle<WorldNav>(2)))
            {
                Assert.False(query.TryFindPath(NavQuerySettings.Default, V(2, 5), V(15, 18), points, out _));
            }

            Assert.True(navMesh.RemoveObstacle(blocker));
            using (NavigationQuery query = new NavigationQuery(navMesh, 1024, new Handle<WorldNav>(2)))
            {
                Assert.True(query.TryFindPath(NavQuerySettings.Default, V(2, 5), V(15, 18), points, out _));
            }
        }

        [Fact]
        public void NearestPointAndRandomPointsStayOnTheMesh()
        {
            using NavMesh navMesh = CreateLShapedNavMesh();
            using NavigationQuery query = new NavigationQuery(navMesh, 10, new Handle<WorldNav>(2));

            // (5, 15) is in the missing corner; the nearest walkable point is on its lower edge.
            Assert.True(query.GetLocation(V(5, 15), (Fix)6, out FixVec3 nearest));
            Assert.Equal(V(5, 10), nearest);
            Assert.False(query.GetLocation(V(5, 15), (Fix)2, out _));

            NavMeshEngine.SetRandSeed(1234);
            List<FixVec3> first = new List<FixVec3>();
            for (int i = 0; i < 8; i++)
            {
                Assert.True(query.GetRandomPosition(out FixVec3 point));
                Assert.True(navMesh.Bounds.ContainsPoint(new FixVec2(point.X, point.Z)));
                Assert.False(point.X < 10 && point.Z > 10, $"{point} is in the missing corner");
                first.Add(point);
            }

            // The same seed gives the same points.
            NavMeshEngine.SetRandSeed(1234);
            for (int i = 0; i < 8; i++)
            {
                Assert.True(query.GetRandomPosition(out FixVec3 point));
                Assert.Equal(first[i], point);
            }
        }
        [Fact]
        public void BakedNavMeshLoadsAtItsChunkPositionAndAnswersThere()
        {
            // Saved as the editor bakes it, loaded as world generation loads a chunk's navmesh: shifted to
            // the chunk, disabled, then enabled.
            NavMeshBuilder builder = BuildLShape();
            builder.CachedTileSet.geomBounds = LBounds;
            string guid = "nav-test-" + System.Guid.NewGuid().ToString("N");
            System.IO.Directory.CreateDirectory(WorldStateNavigation.NavDataRootPath);
            Assert.True(WorldStateNavigation.SaveNavMeshCachedTileSet(guid, builder.CachedTileSet));
            try
            {
                using WorldStateNavigation navigation = new WorldStateNavigation(new Handle<WorldNav>(3));
                EntityHandle chunk = new EntityHandle(9);
                Assert.True(navigation.LoadNavMeshAsset(guid, chunk, V(100, 50), false));
                // Loaded disabled, it answers no bounds lookup until its chunk enables it.
                Assert.False(navigation.TryGetNavMeshInstanceWithPointInBounds(new FixVec2(102, 55), out _));
                Assert.True(navigation.EnableNavMeshInstance(chunk, true));

                Assert.True(navigation.TryGetNavMeshInstanceWithPointInBounds(new FixVec2(102, 55), out EntityHandle found));
                Assert.Equal(chunk, found);
                List<FixVec2> path = new List<FixVec2>();
                Assert.True(navigation.TryFindPath(new FixVec2(102, 55), new FixVec2(115, 68), path));
                Assert.Equal(new FixVec2(102, 55), path[0]);
                Assert.Equal(new FixVec2(115, 68), path[path.Count - 1]);
                // The baked, unshifted place is no longer on it.
                Assert.False(navigation.TryFindPath(chunk, new FixVec2(2, 5), new FixVec2(15, 18), path));
            }
            finally
            {
                System.IO.File.Delete(WorldStateNavigation.GetNavMeshAssetFilePath(guid));
            }
        }
    }
}
