// Stand-in for the native navigation mesh library: the mesh data behind one NavMesh handle (see
// NavMeshEngine.cs). Not the library's own algorithms: triangles on the xz plane, neighbours
// through shared edges, integer arithmetic on raw Fix values.
using System;
using System.Collections.Generic;
using FixedPointy;
using Unity.Mathematics;

namespace LansaLix.Ares.Navigation
{
    /// <summary>
    /// Holds the triangles of one mesh and answers ground-plane queries on them. AddTile fans each
    /// walkable polygon of a tile blob into triangles shifted by the mesh origin and files them
    /// under the tile's x, y and layer. RemoveTile drops every layer at an x, y, and obstacles get
    /// references counting up from 1 until maxObstacles are held. Each change only sets dirty; the
    /// next query rebuilds the walkable list in sorted tile order, leaves out triangles whose
    /// centroid an obstacle covers, and links triangles that share an edge's ground corners.
    /// Triangle indices taken by the queries hold only until the next change, as that rebuild may
    /// renumber them.
    /// </summary>
    internal struct StubTriangle
    {
        // Corners as raw Fix values: x and z on the ground, y the height.
        public long AX, AY, AZ, BX, BY, BZ, CX, CY, CZ;

        public long X(int corner) { return corner == 0 ? AX : corner == 1 ? BX : CX; }
        public long Y(int corner) { return corner == 0 ? AY : corner == 1 ? BY : CY; }
        public long Z(int corner) { return corner == 0 ? AZ : corner == 1 ? BZ : CZ; }
    }

    internal sealed class StubObstacle
    {
        bool isBox;
        long centerX, centerZ;
        long radius;
        long halfX, halfZ;
        long cos, sin;

        public static StubObstacle Cylinder(FixVec3 center, Fix radius)
        {
            return new StubObstacle { centerX = center.X.Raw, centerZ = center.Z.Raw, radius = FixMath.Abs(radius).Raw };
        }

        public static StubObstacle Box(FixVec3 center, FixVec3 halfExtents, Fix yRadians)
        {
            Fix degrees = FixMath.ToDegrees(yRadians);
            return new StubObstacle
            {
                isBox = true,
                centerX = center.X.Raw,
                centerZ = center.Z.Raw,
                halfX = FixMath.Abs(halfExtents.X).Raw,
                halfZ = FixMath.Abs(halfExtents.Z).Raw,
                cos = FixMath.Cos(degrees).Raw,
                sin = FixMath.Sin(degrees).Raw,
            };
        }

        public bool Covers(long x, long z)
        {
            long dx = x - centerX;
            long dz = z - centerZ;
            if (!isBox)
            {
                return (Int128)dx * dx + (Int128)dz * dz <= (Int128)radius * radius;
            }
            // Into the box's own frame.
            long localX = (dx * cos + dz * sin) >> Fix.FRACTIONAL_BITS;
            long localZ = (dz * cos - dx * sin) >> Fix.FRACTIONAL_BITS;
            return Math.Abs(localX) <= halfX && Math.Abs(localZ) <= halfZ;
        }
    }

    internal sealed class StubNavMesh
    {
        readonly long originX, originY, originZ;
        readonly int maxObstacles;
        readonly SortedDictionary<(int x, int y, int layer), List<StubTriangle>> tiles = new SortedDictionary<(int x, int y, int layer), List<StubTriangle>>();
        readonly SortedDictionary<uint, StubObstacle> obstacles = new SortedDictionary<uint, StubObstacle>();
        uint nextObstacleRef = 1;

        bool dirty = true;
        readonly List<StubTriangle> walkable = new List<StubTriangle>();
        // Three per triangle: the triangle across edge 0 (A-B), 1 (B-C) and 2 (C-A), or -1.
        readonly List<int> neighbours = new List<int>();

        public StubNavMesh(FixVec3 origin, int setMaxObstacles)
        {
            originX = origin.X.Raw;
            originY = origin.Y.Raw;
            originZ = origin.Z.Raw;
            maxObstacles = setMaxObstacles;
        }

        public int TriangleCount { get { Refresh(); return walkable.Count; } }
        public StubTriangle Triangle(int index) { Refresh(); return walkable[index]; }
        public int Neighbour(int triangle, int edge) { Refresh(); return neighbours[triangle * 3 + edge]; }

        public unsafe bool AddTile(byte* data, int length)
        {
            int headerSize = NavMeshEngine.DtAlign4(sizeof(TileHeaderLayout));
            if (length < headerSize)
            {
                return false;
            }
            TileHeaderLayout* header = (TileHeaderLayout*)data;
            int vertsSize = NavMeshEngine.DtAlign4(3 * sizeof(int) * header->vertCount);
            if (header->vertCount < 0 || header->polyCount < 0 || length < headerSize + vertsSize + sizeof(DtPoly) * header->polyCount)
            {
                return false;
            }

            int* verts = (int*)(data + headerSize);
            DtPoly* polys = (DtPoly*)(data + headerSize + vertsSize);
            List<StubTriangle> triangles = new List<StubTriangle>(header->polyCount);
            for (int i = 0; i < header->polyCount; i++)
            {
                DtPoly poly = polys[i];
                if ((poly.AreaAndType & 0x3f) == NavMeshEngine.AreaNotWalkable)
                {
                    continue;
                }
                // Polygons are convex, so a fan from the first corner covers them.
                for (int corner = 2; corner < poly.VertCount; corner++)
                {
                    int a = poly.Verts[0], b = poly.Verts[corner - 1], c = poly.Verts[corner];
                    if (a >= header->vertCount || b >= header->vertCount || c >= header->vertCount)
                    {
                        return false;
                    }
                    triangles.Add(new StubTriangle
                    {
                        AX = verts[a * 3] + originX, AY = verts[a * 3 + 1] + originY, AZ = verts[a * 3 + 2] + originZ,
                        BX = verts[b * 3] + originX, BY = verts[b * 3 + 1] + originY, BZ = verts[b * 3 + 2] + originZ,
                        CX = verts[c * 3] + originX, CY = verts[c * 3 + 1] + originY, CZ = verts[c * 3 + 2] + originZ,
                    });
                }
            }

            tiles[(header->x, header->y, header->layer)] = triangles;
            dirty = true;
            return true;
        }

        public bool RemoveTile(int2 coord)
        {
            List<(int x, int y, int layer)> keys = new List<(int x, int y, int layer)>();
            foreach (var key in tiles.Keys)
            {
                if (key.x == coord.x && key.y == coord.y)
                {
                    keys.Add(key);
                }
            }
            foreach (var key in keys)
            {
                tiles.Remove(key);
            }
            dirty |= keys.Count > 0;
            return keys.Count > 0;
        }

        /// <summary>
        /// 0 when the mesh already holds its maximum number of obstacles.
        /// </summary>
        public uint AddObstacle(StubObstacle obstacle)
        {
            if (obstacles.Count >= maxObstacles)
            {
                return 0;
            }
            uint reference = nextObstacleRef++;
            obstacles[reference] = obstacle;
            dirty = true;
            return reference;
        }

        public bool RemoveObstacle(uint reference)
        {
            bool removed = obstacles.Remove(reference);
            dirty |= removed;
            return removed;
        }

        void Refresh()
        {
            if (!dirty)
            {
                return;
            }
            dirty = false;
            walkable.Clear();
            neighbours.Clear();

            foreach (List<StubTriangle> triangles in tiles.Values)
            {
                foreach (StubTriangle triangle in triangles)
                {
                    long centreX = (triangle.AX + triangle.BX + triangle.CX) / 3;
                    long centreZ = (triangle.AZ + triangle.BZ + triangle.CZ) / 3;
                    bool covered = false;
                    foreach (StubObstacle obstacle in obstacles.Values)
                    {
                        if (obstacle.Covers(centreX, centreZ))
                        {
                            covered = true;
                            break;
                        }
                    }
                    if (!covered)
                    {
                        walkable.Add(triangle);
                    }
                }
            }

            // Two triangles are neighbours when they share an edge's two ground corners.
            Dictionary<(long, long, long, long), int> openEdges = new Dictionary<(long, long, long, long), int>();
            for (int i = 0; i < walkable.Count * 3; i++)
            {
                neighbours.Add(-1);
            }
            for (int t = 0; t < walkable.Count; t++)
            {
                for (int edge = 0; edge < 3; edge++)
                {
                    StubTriangle triangle = walkable[t];
                    int next = (edge + 1) % 3;
                    var p = (triangle.X(edge), triangle.Z(edge));
                    var q = (triangle.X(next), triangle.Z(next));
                    var key = p.CompareTo(q) < 0 ? (p.Item1, p.Item2, q.Item1, q.Item2) : (q.Item1, q.Item2, p.Item1, p.Item2);
                    if (openEdges.TryGetValue(key, out int other))
                    {
                        // other holds triangle * 3 + edge of the first triangle found on this edge.
                        openEdges.Remove(key);
                        neighbours[other] = t;
                        neighbours[t * 3 + edge] = other / 3;
                    }
                    else
                    {
                        openEdges[key] = t * 3 + edge;
                    }
                }
            }
        }

        static Int128 Cross(long ax, long az, long bx, long bz)
        {
            return (Int128)ax * bz - (Int128)az * bx;
        }

        public bool Contains(int triangle, long x, long z)
        {
            StubTriangle t = Triangle(triangle);
            Int128 d0 = Cross(t.BX - t.AX, t.BZ - t.AZ, x - t.AX, z - t.AZ);
            Int128 d1 = Cross(t.CX - t.BX, t.CZ - t.BZ, x - t.BX, z - t.BZ);
            Int128 d2 = Cross(t.AX - t.CX, t.AZ - t.CZ, x - t.CX, z - t.CZ);
            bool hasNegative = d0 < 0 || d1 < 0 || d2 < 0;
            bool hasPositive = d0 > 0 || d1 > 0 || d2 > 0;
            return !(hasNegative && hasPositive);
        }

        static void ClosestOnSegment(long ax, long az, long bx, long bz, long x, long z, out long outX, out long outZ)
        {
            long dx = bx - ax, dz = bz - az;
            Int128 lengthSq = (Int128)dx * dx + (Int128)dz * dz;
            Int128 dot = (Int128)(x - ax) * dx + (Int128)(z - az) * dz;
            if (lengthSq == 0 || dot <= 0)
            {
                outX = ax; outZ = az;
                return;
            }
            if (dot >= lengthSq)
            {
                outX = bx; outZ = bz;
                return;
            }
            outX = ax + (long)(dx * dot / lengthSq);
            outZ = az + (long)(dz * dot / lengthSq);
        }

        /// <summary>
        /// The point of the triangle nearest to (x, z) on the ground plane, and its squared
        /// distance.
        /// </summary>
        public Int128 ClosestPoint(int triangle, long x, long z, out long outX, out long outZ)
        {
            if (Contains(triangle, x, z))
            {
                outX = x; outZ = z;
                return 0;
            }
            StubTriangle t = Triangle(triangle);
            Int128 best = Int128.MaxValue;
            outX = x; outZ = z;
            for (int edge = 0; edge < 3; edge++)
            {
                int next = (edge + 1) % 3;
                ClosestOnSegment(t.X(edge), t.Z(edge), t.X(next), t.Z(next), x, z, out long px, out long pz);
                Int128 distanceSq = (Int128)(px - x) * (px - x) + (Int128)(pz - z) * (pz - z);
                if (distanceSq < best)
                {
                    best = distanceSq;
                    outX = px; outZ = pz;
                }
            }
            return best;
        }

        /// <summary>
        /// The nearest triangle within extentX and extentZ of the point on each ground axis; the
        /// first in mesh order wins a tie. -1 when none is that close.
        /// </summary>
        public int FindNearest(long x, long z, long extentX, long extentZ, out long outX, out long outZ)
        {
            int found = -1;
            Int128 best = Int128.MaxValue;
            outX = x; outZ = z;
            for (int i = 0; i < TriangleCount; i++)
            {
                Int128 distanceSq = ClosestPoint(i, x, z, out long px, out long pz);
                if (Math.Abs(px - x) > extentX || Math.Abs(pz - z) > extentZ)
                {
                    continue;
                }
                if (distanceSq < best)
                {
                    best = distanceSq;
                    found = i;
                    outX = px; outZ = pz;
                }
            }
            return found;
        }

        /// <summary>
        /// The height of the triangle's plane at (x, z).
        /// </summary>
        public long HeightAt(int triangle, long x, long z)
        {
            StubTriangle t = Triangle(triangle);
            Int128 area = Cross(t.BX - t.AX, t.BZ - t.AZ, t.CX - t.AX, t.CZ - t.AZ);
            if (area == 0)
            {
                return t.AY;
            }
            Int128 wb = Cross(x - t.AX, z - t.AZ, t.CX - t.AX, t.CZ - t.AZ);
            Int128 wc = Cross(t.BX - t.AX, t.BZ - t.AZ, x - t.AX, z - t.AZ);
            return t.AY + (long)(((Int128)(t.BY - t.AY) * wb + (Int128)(t.CY - t.AY) * wc) / area);
        }

        /// <summary>
        /// Follows the segment from (x0, z0), inside triangle start, towards (x1, z1) across
        /// shared edges. Returns true when it leaves the mesh first: the hit point is the crossing
        /// of a border edge, with that edge's corners. visited lists the triangles passed, start
        /// first.
        /// </summary>
        public bool Walk(int start, long x0, long z0, long x1, long z1, List<int> visited, out long hitX, out long hitZ, out long edgeDX, out long edgeDZ)
        {
            hitX = x1; hitZ = z1; edgeDX = 0; edgeDZ = 0;
            int current = start;
            int entered = -1;
            long dx = x1 - x0, dz = z1 - z0;
            visited?.Add(current);
            for (int steps = 0; steps <= TriangleCount; steps++)
            {
                if (Contains(current, x1, z1))
                {
                    return false;
                }
                StubTriangle t = Triangle(current);
                int exitEdge = -1;
                Int128 bestNum = -1, bestDen = 1;
                for (int edge = 0; edge < 3; edge++)
                {
                    int next = (edge + 1) % 3;
                    if (entered >= 0 && Neighbour(current, edge) == entered)
                    {
                        continue;
                    }
                    long fx = t.X(next) - t.X(edge), fz = t.Z(next) - t.Z(edge);
                    Int128 den = Cross(dx, dz, fx, fz);
                    if (den == 0)
                    {
                        continue;
                    }
                    Int128 tNum = Cross(t.X(edge) - x0, t.Z(edge) - z0, fx, fz);
                    Int128 uNum = Cross(t.X(edge) - x0, t.Z(edge) - z0, dx, dz);
                    if (den < 0)
                    {
                        den = -den; tNum = -tNum; uNum = -uNum;
                    }
                    if (tNum < 0 || tNum > den || uNum < 0 || uNum > den)
                    {
                        continue;
                    }
                    // Furthest crossing along the segment is where it leaves this triangle.
                    if (exitEdge < 0 || tNum * bestDen > bestNum * den)
                    {
                        exitEdge = edge;
                        bestNum = tNum;
                        bestDen = den;
                    }
                }
                if (exitEdge < 0)
                {
                    return false;
                }
                int neighbour = Neighbour(current, exitEdge);
                if (neighbour < 0)
                {
                    hitX = x0 + (long)(dx * bestNum / bestDen);
                    hitZ = z0 + (long)(dz * bestNum / bestDen);
                    int exitNext = (exitEdge + 1) % 3;
                    edgeDX = t.X(exitNext) - t.X(exitEdge);
                    edgeDZ = t.Z(exitNext) - t.Z(exitEdge);
                    return true;
                }
                entered = current;
                current = neighbour;
                visited?.Add(current);
            }
            return false;
        }

        /// <summary>
        /// Breadth-first over shared edges from start to goal, visiting at most maxNodes
        /// triangles; neighbours are taken in edge order, so the result is always the same. Fills
        /// corridor with the triangles from start to goal.
        /// </summary>
        public bool FindCorridor(int start, int goal, int maxNodes, List<int> corridor)
        {
            corridor.Clear();
            Dictionary<int, int> cameFrom = new Dictionary<int, int> { [start] = -1 };
            Queue<int> open = new Queue<int>();
            open.Enqueue(start);
            while (open.Count > 0 && cameFrom.Count <= maxNodes)
            {
                int current = open.Dequeue();
                if (current == goal)
                {
                    for (int at = goal; at >= 0; at = cameFrom[at])
                    {
                        corridor.Add(at);
                    }
                    corridor.Reverse();
                    return true;
                }
                for (int edge = 0; edge < 3; edge++)
                {
                    int neighbour = Neighbour(current, edge);
                    if (neighbour >= 0 && !cameFrom.ContainsKey(neighbour))
                    {
                        cameFrom[neighbour] = current;
                        open.Enqueue(neighbour);
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// The edge of triangle from that it shares with triangle to, or -1.
        /// </summary>
        public int SharedEdge(int from, int to)
        {
            for (int edge = 0; edge < 3; edge++)
            {
                if (Neighbour(from, edge) == to)
                {
                    return edge;
                }
            }
            return -1;
        }
    }
}
