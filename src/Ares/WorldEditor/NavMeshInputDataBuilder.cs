/*
 * Merges triangles from several geometry sources into one vertex list, one index list and one area
 * per triangle, shifting each source's indices past the vertices already held. ToBuildInputData
 * copies the lists into arrays, pins them and returns raw pointers into them. Every call pins a
 * fresh set of arrays, and all sets stay pinned until Dispose frees their handles. The returned
 * data must therefore not be read after Dispose.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using FixedPointy;
using LansaLix.Ares.Navigation;
using Unity.Mathematics;
using UnityEngine;

namespace LansaLix.Ares.WorldEditor
{
    /// <summary>
    /// Collects the triangles of one tile's geometry sources, each triangle with the area of its
    /// source, and hands them to the navmesh builder as NavMeshInputData. That data points into
    /// arrays pinned here, so it stays valid until Dispose.
    /// </summary>
    public class NavMeshInputDataBuilder : IDisposable
    {
        /// <summary>
        /// Shared by all Append calls; every stored index points into this combined list.
        /// </summary>
        private readonly List<FixVec3> vertices = new List<FixVec3>();
        private readonly List<int> indices = new List<int>();
        private readonly List<byte> areas = new List<byte>();
        private readonly List<GCHandle> pinnedArrays = new List<GCHandle>();

        public NavMeshTileBounds TileGeom { get; private set; }
        public int2 Coord => TileGeom.Coord;
        public DtBoundingBox GeomBounds => TileGeom.Bounds;
        /// <summary>
        /// Each read copies the list into a new array.
        /// </summary>
        public FixVec3[] Vertices => vertices.ToArray();
        public int[] Indices => indices.ToArray();
        /// <summary>
        /// One area per triangle, in triangle order.
        /// </summary>
        public byte[] Areas => areas.ToArray();

        public NavMeshInputDataBuilder(NavMeshTileBounds setTileGeom)
        {
            TileGeom = setTileGeom;
        }

        /// <summary>
        /// inds holds three indices into verts per triangle; every triangle gets area.
        /// </summary>
        public void Append(IReadOnlyList<FixVec3> verts, IReadOnlyList<int> inds, DtArea area)
        {
            // Example: with 4 vertices already held, a source's index 0 is stored as 4 and its
            // index 2 as 6.
            int baseIndex = vertices.Count;
            vertices.AddRange(verts);
            // Only whole triangles are read. With 7 indices, two triangles and two areas are added
            // and the seventh index is ignored, while all of verts is still appended.
            for (int i = 0; i + 2 < inds.Count; i += 3)
            {
                indices.Add(baseIndex + inds[i]);
                indices.Add(baseIndex + inds[i + 1]);
                indices.Add(baseIndex + inds[i + 2]);
                areas.Add((byte)area);
            }
        }

        /// <summary>
        /// Each Vector3 is converted to fixed point, and the result is then appended like any other
        /// source.
        /// </summary>
        public void Append(IReadOnlyList<Vector3> verts, IReadOnlyList<int> inds, DtArea area)
        {
            List<FixVec3> fixVerts = new List<FixVec3>(verts.Count);
            foreach (Vector3 vert in verts)
            {
                fixVerts.Add(vert.ToFixVec3());
            }
            Append(fixVerts, inds, area);
        }

        /// <summary>
        /// The pointers refer to these copies, so later Append calls change the lists but not the
        /// arrays already handed out.
        /// </summary>
        public unsafe NavMeshInputData ToBuildInputData()
        {
            FixVec3[] vertexArray = vertices.ToArray();
            int[] indexArray = indices.ToArray();
            byte[] areaArray = areas.ToArray();
            GCHandle vertexHandle = GCHandle.Alloc(vertexArray, GCHandleType.Pinned);
            GCHandle indexHandle = GCHandle.Alloc(indexArray, GCHandleType.Pinned);
            GCHandle areaHandle = GCHandle.Alloc(areaArray, GCHandleType.Pinned);
            pinnedArrays.Add(vertexHandle);
            pinnedArrays.Add(indexHandle);
            pinnedArrays.Add(areaHandle);

            return new NavMeshInputData
            {
                TileGeom = TileGeom,
                Vertices = (FixVec3*)vertexHandle.AddrOfPinnedObject(),
                VerticesLength = vertexArray.Length,
                Indices = (int*)indexHandle.AddrOfPinnedObject(),
                IndicesLength = indexArray.Length,
                Areas = (byte*)areaHandle.AddrOfPinnedObject(),
                AreasLength = areaArray.Length,
            };
        }

        /// <summary>
        /// Frees every array set pinned by any ToBuildInputData call. After Clear, a second Dispose
        /// frees nothing.
        /// </summary>
        public void Dispose()
        {
            foreach (GCHandle handle in pinnedArrays)
            {
                handle.Free();
            }
            pinnedArrays.Clear();
        }
    }
}
