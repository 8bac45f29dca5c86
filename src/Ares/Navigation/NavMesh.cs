/*
 * Wraps one native navigation mesh, created either as a plain Detour tile set or as a tile-cached
 * set, and keeps managed bookkeeping so tiles and obstacles can be replaced or removed by key. The
 * tile methods take a grid coordinate, from the tile header or from the cached tile, remove
 * whatever tile this wrapper already tracks there, and then hand the bytes to the native side. The
 * obstacle methods map each entity handle to one native obstacle reference and ask the tile cache
 * to rebuild after each change. Dispose releases the native mesh and clears all bookkeeping, after
 * which IsValid reports false.
 */
namespace LansaLix.Ares.Navigation
{
    using System;
    using FixedPointy;
    using System.Collections.Generic;
    using LansaLix.Ares.Navigation.Collections;
    using Unity.Mathematics;

    public class NavMesh : IDisposable
    {
        public float TileSize;
        public float CellSize;

        public const int InvalidId = -1;
        public const int DefaultId = 0;

        /// <summary>
        /// Upper bound on UpdateTileCache calls after adding an obstacle. The loop stops earlier
        /// once upToDate comes back nonzero, so at most 100 calls are made per add.
        /// </summary>
        const int maxObstaclesUpdated = 100;

        public bool IsEnabled { get; set; } = true;
        public DtNavMeshParams DtNavMeshParams { get; private set; }
        public DtTileCacheParams DtTileCacheParams { get; private set; }
        public NavMeshTileSetType NavMeshType { get; private set; }
        public string AssetGuid { get; private set; } = string.Empty;
        public EntityHandle NavMeshHandle { get; private set; } = EntityHandle.InvalidEntity;
        public int NavMeshId { get { return NavMeshHandle.Handle; } }
        public IntPtr DtNavMesh { get; private set; } = IntPtr.Zero;
        public DtBoundingBox Bounds { get; private set; }
        FixedPointy.Fix BoundsTolerance = new Fix(0.05f);

        /// <summary>
        /// Grid coordinates of tiles added through this wrapper, shared by the plain and cached
        /// tile methods. The remove methods only call native removal for coordinates found here.
        /// </summary>
        readonly HashSet<int2> TileCoordinates = new HashSet<int2>();
        /// <summary>
        /// Entity handle to native obstacle reference. Each entity holds at most one obstacle, and
        /// the count is checked against DtTileCacheParams.maxObstacles before any add.
        /// </summary>
        readonly Dictionary<EntityHandle, uint> Obstacles = new Dictionary<EntityHandle, uint>(256);

        /// <summary>
        /// Builds a plain Detour tile set, passing only the tile width to native creation.
        /// DtTileCacheParams is left at its default value, which the obstacle methods read as their
        /// limit.
        /// </summary>
        public NavMesh(DtNavMeshParams nmParams, DtBoundingBox geomBounds, string guid, EntityHandle handle, bool isEnabled)
        {
            IsEnabled = isEnabled;
            NavMeshType = NavMeshTileSetType.DetourTileSet;
            DtNavMeshParams = nmParams;
            Bounds = geomBounds;
            AssetGuid = guid;
            NavMeshHandle = handle;

            this.DtNavMesh = NavMeshEngine.NavMesh.CreateNavmesh((Fix)nmParams.tileWidth);
        }

        /// <summary>
        /// Builds a tile-cached set. The pointers are addresses of this constructor's own by-value
        /// parameters, so they are valid only while the native call runs.
        /// </summary>
        public unsafe NavMesh(DtNavMeshParams nmParams, DtTileCacheParams tcParams, DtBoundingBox geomBounds, string guid, EntityHandle handle, bool isEnabled)
        {
            IsEnabled = isEnabled;
            NavMeshType = NavMeshTileSetType.DetourCachedTileSet;
            DtNavMeshParams = nmParams;
            DtTileCacheParams = tcParams;
            Bounds = geomBounds;
            AssetGuid = guid;
            NavMeshHandle = handle;

            DtNavMesh = NavMeshEngine.NavMesh.CreateNavmeshWithTileCache((IntPtr)(&nmParams), (IntPtr)(&tcParams));
        }

        /// <summary>
        /// Can be called more than once: the native mesh is destroyed only while the pointer is
        /// nonzero, and the pointer is zeroed right after.
        /// </summary>
        public void Dispose()
        {
            if (DtNavMesh != IntPtr.Zero)
            {
                NavMeshEngine.NavMesh.DestroyNavmesh(DtNavMesh);
                DtNavMesh = IntPtr.Zero;
            }

            AssetGuid = string.Empty;
            NavMeshHandle = EntityHandle.InvalidEntity;
            TileCoordinates.Clear();
            Obstacles.Clear();
        }

        public bool IsValid()
        {
            return NavMeshHandle != EntityHandle.InvalidEntity && DtNavMesh != IntPtr.Zero;
        }

        public void AddOrReplaceTiles(List<byte[]> tiles)
        {
            foreach (var tile in tiles)
            {
                AddOrReplaceTile(tile);
            }
        }

        /// <summary>
        /// The data must begin with a DtTileHeader whose x and y give the tile's grid coordinate.
        /// The array is pinned so the GC cannot move it while the header is read and native code
        /// copies the bytes. Returns false when the native add does not report success.
        /// </summary>
        public unsafe bool AddOrReplaceTile(byte[] data)
        {
            fixed (byte* pin = data)
            {
                // Get the tile coord from our data
                var td = (DtTileHeader*)pin;
                var coord = new int2(td->x, td->y);
                // Clears any tracked tile at the same coordinate first, so adding twice at one
                // coordinate replaces the tile instead of stacking it.
                RemoveTile(coord);
                TileCoordinates.Add(coord);

                if (NavMeshEngine.NavMesh.AddTile(DtNavMesh, (IntPtr)pin, data.Length) != (int)DtError.Success)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Returns false for a coordinate this wrapper does not track, and also when the native
        /// removal does not report success.
        /// </summary>
        public bool RemoveTile(int2 coord)
        {
            if (!TileCoordinates.Contains(coord))
            {
                return false;
            }
            TileCoordinates.Remove(coord);

            if (NavMeshEngine.NavMesh.RemoveTile(DtNavMesh, coord) != (int)DtError.Success)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Same replace-then-add order as AddOrReplaceTile, but the coordinate comes from
        /// tile.Coord and the bytes are not parsed here.
        /// </summary>
        public unsafe bool AddOrReplaceCachedTile(NavMeshCachedTile tile)
        {
            fixed (byte* pin = tile.Data)
            {
                var coord = tile.Coord;
                RemoveCachedTile(coord);
                TileCoordinates.Add(coord);

                if (NavMeshEngine.NavMesh.AddCachedTile(DtNavMesh, (IntPtr)pin, tile.Data.Length) != (int)DtError.Success)
                {
                    return false;
                }
            }

            return true;
        }

        public bool RemoveCachedTile(int2 coord)
        {
            if (!TileCoordinates.Contains(coord))
            {
                return false;
            }
            TileCoordinates.Remove(coord);

            // Remove the tile
            if (NavMeshEngine.NavMesh.RemoveCachedTile(DtNavMesh, coord) != (int)DtError.Success)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Refuses when the obstacle limit is reached or the entity already has an obstacle,
        /// logging either case. On native success the reference is recorded first, then the tile
        /// cache is updated repeatedly. It returns false if any update call reports failure, and by
        /// then the obstacle is already recorded.
        /// </summary>
        public unsafe bool AddCapsuleObstacle(EntityHandle entityHandle, FixedPointy.FixVec3 pos, Fix radius, Fix height)
        {
            // Check if we have slots available
            if (Obstacles.Count >= DtTileCacheParams.maxObstacles)
            {
                Log.Warning(LogGroups.GameData, $"[Navigation] Failed to add obstacle, max allowed limit reached");
                return false;
            }

            if (Obstacles.ContainsKey(entityHandle))
            {
                Log.Info(LogGroups.GameData, $"[Navigation] Failed to add obstacle, entity {entityHandle} already instantiated");
                return false;
            }

            if (Obstacles.Count < DtTileCacheParams.maxObstacles)
            {
                uint obstacleRef = 0;
                if (NavMeshEngine.NavMesh.AddObstacle(DtNavMesh, pos, radius, height, (UIntPtr)(&obstacleRef)) == (int)DtError.Success)
                {
                    Obstacles.Add(entityHandle, obstacleRef);
                    // The loop ends after the first update call that leaves this nonzero, or after
                    // maxObstaclesUpdated calls.
                    int upToDate = 1;

                    for (int i = 0; i < maxObstaclesUpdated; i++)
                    {
                        if (NavMeshEngine.NavMesh.UpdateTileCache(DtNavMesh, (IntPtr)(&upToDate)) == (int)DtError.Failure)
                        {
                            return false;
                        }

                        if (upToDate != 0)
                        {
                            break;
                        }
                    }
                }
                else
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Same limit, duplicate and update-loop rules as AddCapsuleObstacle. Both Y values are
        /// zeroed before the native call, so bmin (1,2,1) and bmax (3,5,3) are sent as (1,0,1) and
        /// (3,0,3).
        /// </summary>
        public unsafe bool AddAabbObstacle(EntityHandle entityHandle, FixedPointy.FixVec3 bmin, FixedPointy.FixVec3 bmax)
        {
            if (Obstacles.Count >= DtTileCacheParams.maxObstacles)
            {
                Log.Warning(LogGroups.GameData, $"[Navigation] Failed to add obstacle, max allowed limit reached");
                return false;
            }

            if (Obstacles.ContainsKey(entityHandle))
            {
                Log.Info(LogGroups.GameData, $"[Navigation] Failed to add obstacle, entity {entityHandle} already instantiated");
                return false;
            }

            //flatten in the y axis
            bmin.Y = bmax.Y = Fix.Zero;
            uint obstacleRef = 0;
            if (NavMeshEngine.NavMesh.AddAabbObstacle(DtNavMesh, bmin, bmax, (UIntPtr)(&obstacleRef)) == (int)DtError.Success)
            {
                Obstacles.Add(entityHandle, obstacleRef);
                int upToDate = 1;

                for (int i = 0; i < maxObstaclesUpdated; i++)
                {
                    if (NavMeshEngine.NavMesh.UpdateTileCache(DtNavMesh, (IntPtr)(&upToDate)) == (int)DtError.Failure)
                    {
                        return false;
                    }

                    if (upToDate != 0)
                    {
                        break;
                    }
                }
            }
            else
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Same limit, duplicate and update-loop rules as AddCapsuleObstacle. Unlike
        /// AddAabbObstacle, center, halfExtents and yRadians are passed through unchanged.
        /// </summary>
        public unsafe bool AddBoxObstacle(EntityHandle entityHandle, FixedPointy.FixVec3 center, FixedPointy.FixVec3 halfExtents, FixedPointy.Fix yRadians)
        {
            if (Obstacles.Count >= DtTileCacheParams.maxObstacles)
            {
                Log.Warning(LogGroups.GameData, $"[Navigation] Failed to add obstacle, max allowed limit reached");
                return false;
            }

            if (Obstacles.ContainsKey(entityHandle))
            {
                Log.Info(LogGroups.GameData, $"[Navigation] Failed to add obstacle, entity {entityHandle} already instantiated");
                return false;
            }

            uint obstacleRef = 0;
            if (NavMeshEngine.NavMesh.AddBoxObstacle(DtNavMesh, center, halfExtents, yRadians, (UIntPtr)(&obstacleRef)) == (int)DtError.Success)
            {
                Obstacles.Add(entityHandle, obstacleRef);
                int upToDate = 1;

                for (int i = 0; i < maxObstaclesUpdated; i++)
                {
                    if (NavMeshEngine.NavMesh.UpdateTileCache(DtNavMesh, (IntPtr)(&upToDate)) == (int)DtError.Failure)
                    {
                        return false;
                    }

                    if (upToDate != 0)
                    {
                        break;
                    }
                }
            }
            else
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// An unknown entity is logged and returns false. After the native removal succeeds, the
        /// entry leaves the map and a single UpdateTileCache call runs. True is returned only when
        /// that call reports success.
        /// </summary>
        public unsafe bool RemoveObstacle(EntityHandle entityHandle)
        {
            if (!Obstacles.TryGetValue(entityHandle, out uint obstacleRef))
            {
                Log.Warning(LogGroups.GameData, $"[Navigation] Failed remove obstacle, entity {entityHandle} not found");
                return false;
            }

            if (NavMeshEngine.NavMesh.RemoveObstacle(DtNavMesh, obstacleRef) == (int)DtError.Success)
            {
                Obstacles.Remove(entityHandle);

                int upToDate = 1;
                if (NavMeshEngine.NavMesh.UpdateTileCache(DtNavMesh, (IntPtr)(&upToDate)) == (int)DtError.Success)
                {
                    return true;
                }
            }

            return false;
        }

        public bool HasObstacle(EntityHandle entityHandle)
        {
            return Obstacles.ContainsKey(entityHandle);
        }

        /// <summary>
        /// Appends the walkable triangles the native mesh holds now, across all its tiles and with
        /// its obstacles cut out, as three vertices each. False when the native mesh is gone.
        /// </summary>
        public bool GetUnmanagedTileSetGeometry(NavNativeList<FixVec3> vertices, NavNativeList<int> indices)
        {
            return NavMeshEngine.NavMesh.GetTileSetGeometry(DtNavMesh, vertices, indices) == (int)DtError.Success;
        }
    }
}
