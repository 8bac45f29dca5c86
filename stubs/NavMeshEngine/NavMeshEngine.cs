// Stand-in for the native navigation mesh library's entry points (NavMeshEngine: its NavMesh, Query
// and Build calls), which are not in the tree and that no package serves. A plain stand-in, not a
// navigation mesh generator: a mesh is the walkable triangles of the input as they are (written as
// tile data by Build), dynamic obstacles take out the triangles whose centre they cover, and queries
// answer from those triangles on the xz plane: nearest and random points, paths as straight segments
// inside the mesh, rays along the ground, and the triangles themselves for display. All arithmetic
// is on raw Fix values in integers, so every peer gets the same answers. Like native code it reads
// the binding's structs from memory, through layouts of its own in StubLayouts.cs.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using FixedPointy;
using LansaLix.Ares.Navigation.Collections;
using Unity.Mathematics;

namespace LansaLix.Ares.Navigation
{
    public static partial class NavMeshEngine
    {
        internal const int DefaultMaxTiles = 256;
        internal const int DefaultMaxPolysPerTile = 4096;
        internal const int DefaultMaxObstacles = 128;
        /// <summary>
        /// Area id 0, the binding's DtArea.NotWalkable.
        /// </summary>
        internal const int AreaNotWalkable = 0;

        static readonly object sync = new object();
        static readonly Dictionary<long, StubNavMesh> meshes = new Dictionary<long, StubNavMesh>();
        static long nextMeshId = 1;
        static uint randState = 1;

        /// <summary>
        /// This stand-in is managed code and built for no particular platform.
        /// </summary>
        public static int GetPlatform()
        {
            return -1;
        }

        public static int GetVersion()
        {
            return 1;
        }

        /// <summary>
        /// The saved navmesh set and tile cache set formats, version 1 each.
        /// </summary>
        public static int GetVersionNavMeshSet()
        {
            return 1;
        }

        public static int GetVersionTileCacheSet()
        {
            return 1;
        }

        /// <summary>
        /// 1: every value crossing this interface is fixed point.
        /// </summary>
        public static int GetIsUsingFixedPointMath()
        {
            return 1;
        }

        /// <summary>
        /// Seeds the generator behind random-point queries, shared by every mesh in the process. A
        /// zero seed is taken as 1, since the generator would stay at zero.
        /// </summary>
        public static void SetRandSeed(uint seed)
        {
            lock (sync)
            {
                randState = seed == 0 ? 1u : seed;
            }
        }

        /// <summary>
        /// Rounds up to a multiple of 4, the alignment of every block in tile data.
        /// </summary>
        public static int DtAlign4(int x)
        {
            return (x + 3) & ~3;
        }

        internal static uint NextRandom()
        {
            lock (sync)
            {
                // xorshift32
                uint x = randState;
                x ^= x << 13;
                x ^= x >> 17;
                x ^= x << 5;
                randState = x;
                return x;
            }
        }

        internal static StubNavMesh Find(IntPtr navMesh)
        {
            lock (sync)
            {
                meshes.TryGetValue(navMesh.ToInt64(), out StubNavMesh mesh);
                return mesh;
            }
        }

        static IntPtr Register(StubNavMesh mesh)
        {
            lock (sync)
            {
                long id = nextMeshId++;
                meshes[id] = mesh;
                return new IntPtr(id);
            }
        }

        /// <summary>
        /// The native mesh calls. A mesh is known by the handle its create call returned.
        /// </summary>
        public static class NavMesh
        {
            public static IntPtr CreateNavmesh(Fix tileWidth)
            {
                return Register(new StubNavMesh(FixVec3.Zero, DefaultMaxObstacles));
            }

            /// <summary>
            /// Both pointers address the mesh and tile cache parameter blocks (DtNavMeshParams and
            /// DtTileCacheParams), read here. Tiles are placed relative to the mesh origin.
            /// </summary>
            public static unsafe IntPtr CreateNavmeshWithTileCache(IntPtr navMeshParams, IntPtr tileCacheParams)
            {
                NavMeshParamsLayout* nmParams = (NavMeshParamsLayout*)navMeshParams;
                TileCacheParamsLayout* tcParams = (TileCacheParamsLayout*)tileCacheParams;
                FixVec3 origin = new FixVec3(Fix.FromRaw(nmParams->orig[0]), Fix.FromRaw(nmParams->orig[1]), Fix.FromRaw(nmParams->orig[2]));
                return Register(new StubNavMesh(origin, tcParams->maxObstacles));
            }

            public static void DestroyNavmesh(IntPtr navMesh)
            {
                lock (sync)
                {
                    meshes.Remove(navMesh.ToInt64());
                }
            }

            /// <summary>
            /// data holds one tile as Build.Tile writes it: a DtTileHeader, the vertex block and the
            /// DtPoly block.
            /// </summary>
            public static unsafe int AddTile(IntPtr navMesh, IntPtr data, int dataLength)
            {
                StubNavMesh mesh = Find(navMesh);
                if (mesh == null || data == IntPtr.Zero)
                {
                    return (int)DtError.Failure;
                }
                return mesh.AddTile((byte*)data, dataLength) ? (int)DtError.Success : (int)DtError.Failure;
            }

            public static int RemoveTile(IntPtr navMesh, int2 coord)
            {
                StubNavMesh mesh = Find(navMesh);
                return mesh != null && mesh.RemoveTile(coord) ? (int)DtError.Success : (int)DtError.Failure;
            }

            /// <summary>
            /// data holds one cached tile as Build.CachedTile writes it: a DtTileCacheLayerHeader
            /// followed by the tile.
            /// </summary>
            public static unsafe int AddCachedTile(IntPtr navMesh, IntPtr data, int dataLength)
            {
                int layerHeaderSize = DtAlign4(sizeof(TileCacheLayerHeaderLayout));
                if (dataLength < layerHeaderSize)
                {
                    return (int)DtError.Failure;
                }
                return AddTile(navMesh, data + layerHeaderSize, dataLength - layerHeaderSize);
            }

            public static int RemoveCachedTile(IntPtr navMesh, int2 coord)
            {
                return RemoveTile(navMesh, coord);
            }

            /// <summary>
            /// An upright cylinder of the given radius standing at pos.
            /// </summary>
            public static unsafe int AddObstacle(IntPtr navMesh, FixVec3 pos, Fix radius, Fix height, UIntPtr obstacleRef)
            {
                StubNavMesh mesh = Find(navMesh);
                if (mesh == null)
                {
                    return (int)DtError.Failure;
                }
                return Store(mesh.AddObstacle(StubObstacle.Cylinder(pos, radius)), obstacleRef);
            }

            public static unsafe int AddAabbObstacle(IntPtr navMesh, FixVec3 bmin, FixVec3 bmax, UIntPtr obstacleRef)
            {
                StubNavMesh mesh = Find(navMesh);
                if (mesh == null)
                {
                    return (int)DtError.Failure;
                }
                return Store(mesh.AddObstacle(StubObstacle.Box((bmin + bmax) / 2, (bmax - bmin) / 2, Fix.Zero)), obstacleRef);
            }

            /// <summary>
            /// A box turned by yRadians about the vertical axis.
            /// </summary>
            public static unsafe int AddBoxObstacle(IntPtr navMesh, FixVec3 center, FixVec3 halfExtents, Fix yRadians, UIntPtr obstacleRef)
            {
                StubNavMesh mesh = Find(navMesh);
                if (mesh == null)
                {
                    return (int)DtError.Failure;
                }
                return Store(mesh.AddObstacle(StubObstacle.Box(center, halfExtents, yRadians)), obstacleRef);
            }

            public static int RemoveObstacle(IntPtr navMesh, uint obstacleRef)
            {
                StubNavMesh mesh = Find(navMesh);
                return mesh != null && mesh.RemoveObstacle(obstacleRef) ? (int)DtError.Success : (int)DtError.Failure;
            }

            /// <summary>
            /// Obstacles take effect at once here, so the cache always reports itself up to date.
            /// </summary>
            public static unsafe int UpdateTileCache(IntPtr navMesh, IntPtr upToDate)
            {
                if (Find(navMesh) == null)
                {
                    return (int)DtError.Failure;
                }
                if (upToDate != IntPtr.Zero)
                {
                    *(int*)upToDate = 1;
                }
                return (int)DtError.Success;
            }

            /// <summary>
            /// Appends the mesh's walkable triangles, at the mesh origin and without what obstacles
            /// cover, three vertices each.
            /// </summary>
            public static int GetTileSetGeometry(IntPtr navMesh, NavNativeList<FixVec3> vertices, NavNativeList<int> indices)
            {
                StubNavMesh mesh = Find(navMesh);
                if (mesh == null)
                {
                    return (int)DtError.Failure;
                }
                for (int i = 0; i < mesh.TriangleCount; i++)
                {
                    StubTriangle triangle = mesh.Triangle(i);
                    for (int corner = 0; corner < 3; corner++)
                    {
                        indices.Add(vertices.Length);
                        vertices.Add(new FixVec3(Fix.FromRaw((int)triangle.X(corner)), Fix.FromRaw((int)triangle.Y(corner)), Fix.FromRaw((int)triangle.Z(corner))));
                    }
                }
                return (int)DtError.Success;
            }

            static unsafe int Store(uint reference, UIntPtr obstacleRef)
            {
                if (obstacleRef != UIntPtr.Zero)
                {
                    *(uint*)obstacleRef.ToPointer() = reference;
                }
                return (int)DtError.Success;
            }
        }
    }
}
