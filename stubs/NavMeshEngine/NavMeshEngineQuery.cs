// Stand-in for the native navigation mesh library: its query and build calls (see NavMeshEngine.cs).
// Answers come from the triangles of the stand-in mesh; nothing is approximated for show.
using System;
using System.Collections.Generic;
using FixedPointy;
using Unity.Mathematics;

namespace LansaLix.Ares.Navigation
{
    public static partial class NavMeshEngine
    {
        static FixVec3 ToFixVec3(long x, long y, long z)
        {
            return new FixVec3(Fix.FromRaw((int)x), Fix.FromRaw((int)y), Fix.FromRaw((int)z));
        }

        /// <summary>
        /// The native query calls on one mesh. Points are world space; extents are how far from a
        /// point, on the ground axes x and z, the mesh is looked for.
        /// </summary>
        public static class Query
        {
            /// <summary>
            /// The mesh point nearest to point within extents.
            /// </summary>
            public static int FindNearestPoint(IntPtr navMesh, FixVec3 point, FixVec3 extents, out FixVec3 nearest)
            {
                nearest = point;
                StubNavMesh mesh = Find(navMesh);
                if (mesh == null)
                {
                    return (int)DtError.Failure;
                }
                int triangle = mesh.FindNearest(point.X.Raw, point.Z.Raw, FixMath.Abs(extents.X).Raw, FixMath.Abs(extents.Z).Raw, out long x, out long z);
                if (triangle < 0)
                {
                    return (int)DtError.Failure;
                }
                nearest = ToFixVec3(x, mesh.HeightAt(triangle, x, z), z);
                return (int)DtError.Success;
            }

            /// <summary>
            /// A point on a triangle of the mesh, drawn with the seeded generator (SetRandSeed).
            /// </summary>
            public static int FindRandomPoint(IntPtr navMesh, out FixVec3 point)
            {
                point = FixVec3.Zero;
                StubNavMesh mesh = Find(navMesh);
                if (mesh == null || mesh.TriangleCount == 0)
                {
                    return (int)DtError.Failure;
                }
                int triangle = (int)(NextRandom() % (uint)mesh.TriangleCount);
                long one = Fix.One.Raw;
                long r1 = NextRandom() & Fix.FRACTION_MASK;
                long r2 = NextRandom() & Fix.FRACTION_MASK;
                if (r1 + r2 > one)
                {
                    r1 = one - r1;
                    r2 = one - r2;
                }
                StubTriangle t = mesh.Triangle(triangle);
                long x = t.AX + (((t.BX - t.AX) * r1 + (t.CX - t.AX) * r2) >> Fix.FRACTIONAL_BITS);
                long z = t.AZ + (((t.BZ - t.AZ) * r1 + (t.CZ - t.AZ) * r2) >> Fix.FRACTIONAL_BITS);
                point = ToFixVec3(x, mesh.HeightAt(triangle, x, z), z);
                return (int)DtError.Success;
            }

            /// <summary>
            /// Straight segments from start to end inside the mesh, both ends first moved to the
            /// nearest mesh point within extents. The search visits at most maxNodes triangles.
            /// Writes at most points.Length corners, start first; a longer path is cut there.
            /// </summary>
            public static int FindPath(IntPtr navMesh, FixVec3 start, FixVec3 end, FixVec3 extents, int maxNodes, FixVec3[] points, out int pointCount)
            {
                pointCount = 0;
                StubNavMesh mesh = Find(navMesh);
                if (mesh == null || points == null || points.Length == 0)
                {
                    return (int)DtError.Failure;
                }
                long extentX = FixMath.Abs(extents.X).Raw;
                long extentZ = FixMath.Abs(extents.Z).Raw;
                int startTriangle = mesh.FindNearest(start.X.Raw, start.Z.Raw, extentX, extentZ, out long sx, out long sz);
                int endTriangle = mesh.FindNearest(end.X.Raw, end.Z.Raw, extentX, extentZ, out long ex, out long ez);
                if (startTriangle < 0 || endTriangle < 0)
                {
                    return (int)DtError.Failure;
                }

                List<int> corridor = new List<int>();
                if (!mesh.FindCorridor(startTriangle, endTriangle, maxNodes, corridor))
                {
                    return (int)DtError.Failure;
                }

                // Candidate corners: start, the middle of each edge crossed, end; each with a
                // triangle it lies in.
                List<(long x, long z, int triangle)> candidates = new List<(long x, long z, int triangle)> { (sx, sz, startTriangle) };
                for (int i = 0; i + 1 < corridor.Count; i++)
                {
                    int edge = mesh.SharedEdge(corridor[i], corridor[i + 1]);
                    StubTriangle t = mesh.Triangle(corridor[i]);
                    int next = (edge + 1) % 3;
                    candidates.Add(((t.X(edge) + t.X(next)) / 2, (t.Z(edge) + t.Z(next)) / 2, corridor[i + 1]));
                }
                candidates.Add((ex, ez, endTriangle));

                // A corner is kept only where the straight line to a later one would leave the
                // mesh.
                List<(long x, long z, int triangle)> corners = new List<(long x, long z, int triangle)> { candidates[0] };
                int at = 0;
                while (at < candidates.Count - 1)
                {
                    int reach = candidates.Count - 1;
                    while (reach > at + 1 && mesh.Walk(candidates[at].triangle, candidates[at].x, candidates[at].z, candidates[reach].x, candidates[reach].z, null, out _, out _, out _, out _))
                    {
                        reach--;
                    }
                    corners.Add(candidates[reach]);
                    at = reach;
                }

                pointCount = Math.Min(corners.Count, points.Length);
                for (int i = 0; i < pointCount; i++)
                {
                    var corner = corners[i];
                    points[i] = ToFixVec3(corner.x, mesh.HeightAt(corner.triangle, corner.x, corner.z), corner.z);
                }
                return (int)DtError.Success;
            }

            /// <summary>
            /// Follows the ground from start (moved onto the mesh within extents) towards end. A
            /// hit is where the line leaves the mesh, with the normal of the border edge facing
            /// back towards start.
            /// </summary>
            public static int Raycast(IntPtr navMesh, FixVec3 start, FixVec3 end, FixVec3 extents, out bool hit, out FixVec3 position, out FixVec3 normal)
            {
                hit = false;
                position = end;
                normal = FixVec3.Zero;
                StubNavMesh mesh = Find(navMesh);
                if (mesh == null)
                {
                    return (int)DtError.Failure;
                }
                int startTriangle = mesh.FindNearest(start.X.Raw, start.Z.Raw, FixMath.Abs(extents.X).Raw, FixMath.Abs(extents.Z).Raw, out long sx, out long sz);
                if (startTriangle < 0)
                {
                    return (int)DtError.Failure;
                }
                List<int> visited = new List<int>();
                if (!mesh.Walk(startTriangle, sx, sz, end.X.Raw, end.Z.Raw, visited, out long hitX, out long hitZ, out long edgeDX, out long edgeDZ))
                {
                    return (int)DtError.Success;
                }

                long normalX = edgeDZ, normalZ = -edgeDX;
                if ((Int128)normalX * (sx - hitX) + (Int128)normalZ * (sz - hitZ) < 0)
                {
                    normalX = -normalX;
                    normalZ = -normalZ;
                }
                hit = true;
                position = ToFixVec3(hitX, mesh.HeightAt(visited[visited.Count - 1], hitX, hitZ), hitZ);
                normal = ToFixVec3(normalX, 0, normalZ).Normalize();
                return (int)DtError.Success;
            }
        }

        /// <summary>
        /// The native build calls: tile data from input triangles, in the layout AddTile and
        /// AddCachedTile read. The walkable area is the input triangles as they are, without
        /// voxelising or agent erosion.
        /// </summary>
        public static class Build
        {
            const int TileMagic = 0x444E4156;           // 'DNAV'
            const int TileVersion = 1;
            const int LayerMagic = 0x44544C52;          // 'DTLR'
            const int LayerVersion = 1;

            /// <summary>
            /// One tile at coord holding the triangles (three indices each into vertices) whose
            /// area is walkable; areas has one entry per triangle. Null when none is walkable.
            /// </summary>
            public static unsafe byte[] Tile(FixVec3[] vertices, int[] indices, byte[] areas, int2 coord, FixVec3 bmin, FixVec3 bmax, Fix walkableHeight, Fix walkableRadius, Fix walkableClimb)
            {
                List<int> vertexRaws = new List<int>();
                Dictionary<(int, int, int), int> vertexIndices = new Dictionary<(int, int, int), int>();
                List<(int a, int b, int c, byte area)> triangles = new List<(int a, int b, int c, byte area)>();

                for (int i = 0; i + 2 < indices.Length; i += 3)
                {
                    byte area = areas != null && i / 3 < areas.Length ? areas[i / 3] : (byte)63;
                    if ((area & 0x3f) == AreaNotWalkable)
                    {
                        continue;
                    }
                    int[] corners = new int[3];
                    for (int corner = 0; corner < 3; corner++)
                    {
                        int index = indices[i + corner];
                        if (index < 0 || index >= vertices.Length)
                        {
                            return null;
                        }
                        FixVec3 v = vertices[index];
                        var key = (v.X.Raw, v.Y.Raw, v.Z.Raw);
                        if (!vertexIndices.TryGetValue(key, out int vertexIndex))
                        {
                            vertexIndex = vertexIndices.Count;
                            vertexIndices[key] = vertexIndex;
                            vertexRaws.Add(key.Item1);
                            vertexRaws.Add(key.Item2);
                            vertexRaws.Add(key.Item3);
                        }
                        corners[corner] = vertexIndex;
                    }
                    triangles.Add((corners[0], corners[1], corners[2], (byte)(area & 0x3f)));
                }

                if (triangles.Count == 0 || vertexIndices.Count > ushort.MaxValue)
                {
                    return null;
                }

                int headerSize = DtAlign4(sizeof(TileHeaderLayout));
                int vertsSize = DtAlign4(3 * sizeof(int) * vertexIndices.Count);
                byte[] tile = new byte[headerSize + vertsSize + sizeof(DtPoly) * triangles.Count];
                fixed (byte* data = tile)
                {
                    TileHeaderLayout* header = (TileHeaderLayout*)data;
                    header->magic = TileMagic;
                    header->version = TileVersion;
                    header->x = coord.x;
                    header->y = coord.y;
                    header->polyCount = triangles.Count;
                    header->vertCount = vertexIndices.Count;
                    header->walkableHeight = walkableHeight.Raw;
                    header->walkableRadius = walkableRadius.Raw;
                    header->walkableClimb = walkableClimb.Raw;
                    header->bmin[0] = bmin.X.Raw; header->bmin[1] = bmin.Y.Raw; header->bmin[2] = bmin.Z.Raw;
                    header->bmax[0] = bmax.X.Raw; header->bmax[1] = bmax.Y.Raw; header->bmax[2] = bmax.Z.Raw;

                    int* verts = (int*)(data + headerSize);
                    for (int i = 0; i < vertexRaws.Count; i++)
                    {
                        verts[i] = vertexRaws[i];
                    }

                    DtPoly* polys = (DtPoly*)(data + headerSize + vertsSize);
                    for (int i = 0; i < triangles.Count; i++)
                    {
                        polys[i].Verts[0] = (ushort)triangles[i].a;
                        polys[i].Verts[1] = (ushort)triangles[i].b;
                        polys[i].Verts[2] = (ushort)triangles[i].c;
                        polys[i].VertCount = 3;
                        polys[i].Flags = 1;                     // walk
                        polys[i].AreaAndType = triangles[i].area;
                    }
                }
                return tile;
            }

            /// <summary>
            /// The same tile behind a tile cache layer header, for a mesh made with a tile cache.
            /// </summary>
            public static unsafe byte[] CachedTile(FixVec3[] vertices, int[] indices, byte[] areas, int2 coord, FixVec3 bmin, FixVec3 bmax, Fix walkableHeight, Fix walkableRadius, Fix walkableClimb)
            {
                byte[] tile = Tile(vertices, indices, areas, coord, bmin, bmax, walkableHeight, walkableRadius, walkableClimb);
                if (tile == null)
                {
                    return null;
                }
                int layerHeaderSize = DtAlign4(sizeof(TileCacheLayerHeaderLayout));
                byte[] cached = new byte[layerHeaderSize + tile.Length];
                fixed (byte* data = cached)
                {
                    TileCacheLayerHeaderLayout* layer = (TileCacheLayerHeaderLayout*)data;
                    layer->magic = LayerMagic;
                    layer->version = LayerVersion;
                    layer->tx = coord.x;
                    layer->ty = coord.y;
                    layer->bmin[0] = bmin.X.Raw; layer->bmin[1] = bmin.Y.Raw; layer->bmin[2] = bmin.Z.Raw;
                    layer->bmax[0] = bmax.X.Raw; layer->bmax[1] = bmax.Y.Raw; layer->bmax[2] = bmax.Z.Raw;
                }
                Buffer.BlockCopy(tile, 0, cached, layerHeaderSize, tile.Length);
                return cached;
            }
        }
    }
}
