/*
 * Holds navigation mesh tiles as raw byte blobs, each starting with a DtTileHeader, and a set of
 * these tiles keyed by int3 with a small file header. NavMeshTile's properties pin Data and
 * reinterpret its start as the header, so reading or writing Coord, Location, BMin or BMax works
 * on the bytes directly. These properties need Data to hold at least one header. The set header
 * and each tile are written through a BinaryWriter and read back with a BinaryReader in the same
 * field order. The geometry helpers walk the header, then the vertex block, then the polygon
 * array, to log, count or extract triangles.
 */
using System;
using System.Collections.Generic;
using System.IO;
using FixedPointy;
using LansaLix.Ares.Navigation.Collections;
using Unity.Mathematics;
using UnityEngine;

namespace LansaLix.Ares.Navigation
{
    public class NavMeshTileSet : Dictionary<int3, NavMeshTile>
    {
        public DtBoundingBox geomBounds;                // Geometry bounds (for debugging)

        public NavMeshTileSet() : base() { }

        public NavMeshTileSet(int capacity) : base(capacity) { }

        /// <summary>
        /// numTiles is taken from the current Count, so the header must be built after the set is
        /// filled.
        /// </summary>
        public NavMeshTileSetHeader GetSetHeader()
        {
            NavMeshTileSetHeader header = NavMeshTileSetHeader.Default();
            header.numTiles = Count;
            return header;
        }

        public void ReportTileGeometry()
        {
            foreach (var tile in Values)
            {
                tile.ReportTileGeometry();
            }
        }
    }

    [Serializable]
    public struct NavMeshTileSetHeader
    {
        public int magic;     // Magic number, used to identify the data.
        public int version;   // Data version number.        
        public int numTiles;  // Number of tiles.        
        public DtNavMeshParams dtParams;

        public DtBoundingBox geomBounds;                // Geometry bounds (for debugging)

        public static int FormatId => 0x4D534554; // 'MSET'

        public static NavMeshTileSetHeader Default()
        {
            return new NavMeshTileSetHeader
            {
                magic = FormatId,
                version = 1,
                dtParams = DtNavMeshParams.Default()
            };
        }
        /// <summary>
        /// Writes magic, version and numTiles, then the bounds. dtParams is not part of the stream,
        /// so FromFile must read the same four items in this order.
        /// </summary>
        public void ToFile(BinaryWriter writer)
        {
            // Store header.
            writer.Write(magic);
            writer.Write(version);
            writer.Write(numTiles);
            geomBounds.ToFile(writer);
        }
        public void FromFile(BinaryReader reader)
        {
            magic = reader.ReadInt32();
            version = reader.ReadInt32();
            numTiles = reader.ReadInt32();
            geomBounds.FromFile(reader);
        }

        /// <summary>
        /// A header with any version other than 1 is rejected, even when magic matches.
        /// </summary>
        public bool IsValidFormat()
        {
            return magic == FormatId && version == 1;
        }
        /// <summary>
        /// Compares magic alone and ignores version.
        /// </summary>
        public bool IsFormat(int formatID)
        {
            return magic == formatID;
        }
    }


    public class NavMeshTile : IEquatable<NavMeshTile>
    {
        /// <summary>
        /// Starts with a DtTileHeader, followed by the tile's vertex and polygon sections. Every
        /// accessor below reads through this array.
        /// </summary>
        public byte[] Data;         // Binary tile layout

        /// <summary>
        /// Reads only the header's x and y and leaves out the layer, so tiles on different layers
        /// of one cell share a Coord.
        /// </summary>
        unsafe public int2 Coord
        {
            get
            {
                fixed (byte* headerPtr = Data)
                {
                    DtTileHeader* header = (DtTileHeader*)(headerPtr);
                    return new int2(header->x, header->y);
                }
            }
        }
        unsafe public int3 Location
        {
            get
            {
                fixed (byte* headerPtr = Data)
                {
                    DtTileHeader* header = (DtTileHeader*)(headerPtr);
                    return new int3 { x = header->x, y = header->y, z = header->layer };
                }
            }
        }
        unsafe public FixedPointy.FixVec3 BMin
        {
            get
            {
                fixed (byte* headerPtr = Data)
                {
                    DtTileHeader* header = (DtTileHeader*)(headerPtr);
                    return header->BMin;
                }
            }
            // Writes straight into Data, so the change is kept when the tile is next written with
            // ToFile.
            set
            {
                fixed (byte* headerPtr = Data)
                {
                    ((DtTileHeader*)(headerPtr))->BMin = value;
                }
            }
        }
        unsafe public FixedPointy.FixVec3 BMax
        {
            get
            {
                fixed (byte* headerPtr = Data)
                {
                    DtTileHeader* header = (DtTileHeader*)(headerPtr);
                    return header->BMax;
                }
            }
            set
            {
                fixed (byte* headerPtr = Data)
                {
                    ((DtTileHeader*)(headerPtr))->BMax = value;
                }
            }
        }
        /// <summary>
        /// Counts polygons per AreaAndType value, adding to any counts already in stats. For
        /// example, polygons with area bytes 1, 1 and 2 add 2 to key 1 and 1 to key 2.
        /// </summary>
        public unsafe void AppendStats(Dictionary<byte, int> stats)
        {
            if (Data == null || Data.Length == 0) return;
            fixed (byte* headerPtr = Data)
            {
                DtTileHeader* header = (DtTileHeader*)(headerPtr);
                if (header->vertCount == 0) return;
                // Both section sizes go through DtAlign4, and the vertex block holds three 4-byte
                // values per vertex. With 5 vertices that block is 3 * 4 * 5 = 60 bytes, so the
                // polygons start 60 bytes after the aligned header.
                int headerSize = NavMeshEngine.DtAlign4(sizeof(DtTileHeader));
                int vertsSize = NavMeshEngine.DtAlign4(3 * sizeof(float) * header->vertCount);
                byte* POLY_PTR = headerPtr + headerSize;

                float3* tileVerts = (float3*)(POLY_PTR);
                DtPoly* tilePolys = (DtPoly*)(POLY_PTR + vertsSize);

                for (int i = 0; i < header->polyCount; ++i)
                {
                    DtPoly poly = tilePolys[i];
                    // A first sighting stores 0, so the increment below leaves the count at 1.
                    if (!stats.TryGetValue(poly.AreaAndType, out var value))
                    {
                        stats[poly.AreaAndType] = 0;
                    }
                    stats[poly.AreaAndType]++;
                }
            }
        }

        public unsafe void ReportTileGeometry()
        {
            // Missing or empty data logs nothing.
            if (Data == null || Data.Length == 0) return;
            fixed (byte* headerPtr = Data)
            {
                DtTileHeader* header = (DtTileHeader*)(headerPtr);
                Log.Info(LogGroups.GameData, $"[NavMeshTileSet] Tile " +
                                             $"{Coord}: " +
                                             $"{header->vertCount} Vert(s) {header->polyCount} Poly(s)");
            }
        }
        /// <summary>
        /// Logs the same summary line as ReportTileGeometry, then each vertex read as a float3. A
        /// tile with no vertices stops after the summary.
        /// </summary>
        public unsafe void ReportTileGeometryVerbose()
        {
            if (Data == null || Data.Length == 0) return;
            fixed (byte* headerPtr = Data)
            {
                DtTileHeader* header = (DtTileHeader*)(headerPtr);
                Log.Info(LogGroups.GameData, $"[NavMeshTileSet] Tile " +
                                             $"{Coord}: " +
                                             $"{header->vertCount} Vert(s) {header->polyCount} Poly(s)");

                if (header->vertCount == 0) return;
                int headerSize = NavMeshEngine.DtAlign4(sizeof(DtTileHeader));
                int vertsSize = NavMeshEngine.DtAlign4(3 * sizeof(float) * header->vertCount);
                byte* POLY_PTR = headerPtr + headerSize;

                float3* tileVerts = (float3*)(POLY_PTR);
                DtPoly* tilePolys = (DtPoly*)(POLY_PTR + vertsSize);
                for (int i = 0; i < header->vertCount; ++i)
                {
                    Log.Info(LogGroups.GameData, $"[NavMeshTileSet]         : " +
                                                 $"Vert {i} = {tileVerts[i]}");
                }
            }
        }

        /// <summary>
        /// Appends the tile's vertices, and its polygons as triangles fanned from each polygon's
        /// first corner, with indices counted from this tile's first vertex.
        /// </summary>
        public unsafe void GetTileGeometry(NavNativeList<FixVec3> vertices, NavNativeList<int> indices)
        {
            if (Data == null || Data.Length == 0) return;
            fixed (byte* headerPtr = Data)
            {
                DtTileHeader* header = (DtTileHeader*)(headerPtr);
                if (header->vertCount == 0) return;
                // Vertices are raw Fix values here, the engine's fixed point form.
                int headerSize = NavMeshEngine.DtAlign4(sizeof(DtTileHeader));
                // sizeof(int) and sizeof(float) are both 4, so this offset matches the one
                // AppendStats computes.
                int vertsSize = NavMeshEngine.DtAlign4(3 * sizeof(int) * header->vertCount);
                int* tileVerts = (int*)(headerPtr + headerSize);
                DtPoly* tilePolys = (DtPoly*)(headerPtr + headerSize + vertsSize);

                for (int i = 0; i < header->vertCount; ++i)
                {
                    // Each vertex is three consecutive ints (x, y, z), each taken as a raw Fix
                    // value.
                    vertices.Add(new FixVec3(Fix.FromRaw(tileVerts[i * 3]), Fix.FromRaw(tileVerts[i * 3 + 1]), Fix.FromRaw(tileVerts[i * 3 + 2])));
                }
                for (int i = 0; i < header->polyCount; ++i)
                {
                    DtPoly poly = tilePolys[i];
                    // A polygon with n corners yields n - 2 triangles. A pentagon a b c d e gives
                    // (a b c), (a c d) and (a d e), and a polygon with fewer than three corners
                    // adds none.
                    for (int corner = 2; corner < poly.VertCount; ++corner)
                    {
                        // Indices are the polygon's own vertex numbers and are not shifted by what
                        // vertices already held, so callers merging several tiles into one list
                        // must offset them.
                        indices.Add(poly.Verts[0]);
                        indices.Add(poly.Verts[corner - 1]);
                        indices.Add(poly.Verts[corner]);
                    }
                }
            }
        }

        public void ToFile(BinaryWriter writer)
        {
            // The length prefix tells FromFile how many bytes to read back.
            writer.Write(Data.Length);
            writer.Write(Data, 0, Data.Length);
        }
        public void FromFile(BinaryReader reader)
        {
            int length = reader.ReadInt32();
            // ReadBytes returns fewer bytes than length if the stream ends early, so Data may end
            // up shorter than what was written.
            Data = reader.ReadBytes(length);
        }
        public bool Equals(NavMeshTile other)
        {
            // Equality uses Coord alone, so two tiles at the same x and y on different layers are
            // equal.
            return Coord.Equals(other.Coord);
        }
        public override int GetHashCode()
        {
            // Hashes the same Coord that Equals compares, so equal tiles hash alike.
            return (int)math.hash(Coord);
        }
    }
}
