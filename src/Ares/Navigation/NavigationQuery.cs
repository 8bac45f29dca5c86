namespace LansaLix.Ares.Navigation
{
    using System;
    using FixedPointy;
    using LansaLix.Ares.WorldHandle;

    /// <summary>
    /// A query bound to one loaded navmesh, made for one lookup and disposed after it. It answers
    /// through the engine's query calls on that navmesh, and answers false once invalidated
    /// (its navmesh was unloaded) or disposed.
    /// </summary>
    public class NavigationQuery : IDisposable
    {
        static int nextQueryId = 0;

        private readonly IntPtr dtNavMesh;
        private readonly int maxNodes;
        private bool isValid;

        /// <summary>
        /// Positive and unique in the process, as RegisterQuery requires.
        /// </summary>
        public int QueryId { get; private set; }
        public int NavMeshId { get; private set; }
        public Handle<WorldNav> WorldStateNavigationHandle { get; private set; }

        /// <summary>
        /// maxNodes caps how many polygons a path search may visit.
        /// </summary>
        public NavigationQuery(NavMesh navMesh, int setMaxNodes, Handle<WorldNav> setWorldStateNavigationHandle)
        {
            dtNavMesh = navMesh.DtNavMesh;
            NavMeshId = navMesh.NavMeshId;
            maxNodes = setMaxNodes;
            WorldStateNavigationHandle = setWorldStateNavigationHandle;
            QueryId = System.Threading.Interlocked.Increment(ref nextQueryId);
            isValid = navMesh.IsValid();
        }

        public void Invalidate()
        {
            isValid = false;
        }

        public void Dispose()
        {
            isValid = false;
        }

        /// <summary>
        /// The navmesh point nearest to point, within extent of it along x and z.
        /// </summary>
        public bool GetLocation(FixVec3 point, Fix extent, out FixVec3 result)
        {
            result = point;
            if (!isValid)
            {
                return false;
            }
            return NavMeshEngine.Query.FindNearestPoint(dtNavMesh, point, new FixVec3(extent, extent, extent), out result) == (int)DtError.Success;
        }

        public bool GetRandomPosition(out FixVec3 point)
        {
            point = FixVec3.Zero;
            if (!isValid)
            {
                return false;
            }
            return NavMeshEngine.Query.FindRandomPoint(dtNavMesh, out point) == (int)DtError.Success;
        }

        /// <summary>
        /// Writes the path's corners, start first, into points, at most points.Length of them.
        /// </summary>
        public bool TryFindPath(NavQuerySettings querySettings, FixVec3 start, FixVec3 end, FixVec3[] points, out int pointCount)
        {
            pointCount = 0;
            if (!isValid)
            {
                return false;
            }
            return NavMeshEngine.Query.FindPath(dtNavMesh, start, end, querySettings.FindNearestPolyExtent, maxNodes, points, out pointCount) == (int)DtError.Success
                && pointCount > 0;
        }

        /// <summary>
        /// result.Hit tells whether the line from start to end leaves the navmesh; if so, Position
        /// is where and Normal faces back from the border.
        /// </summary>
        public void Raycast(NavQuerySettings querySettings, FixVec3 start, FixVec3 end, ref DtRaycastResult result)
        {
            result.Hit = false;
            if (!isValid)
            {
                return;
            }
            if (NavMeshEngine.Query.Raycast(dtNavMesh, start, end, querySettings.FindNearestPolyExtent, out bool hit, out FixVec3 position, out FixVec3 normal) == (int)DtError.Success && hit)
            {
                result.Hit = true;
                result.Position = position;
                result.Normal = normal;
            }
        }
    }
}
