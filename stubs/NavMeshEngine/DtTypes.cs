// Stand-in for the navigation library's binding types (the native mesh library itself is not in the
// tree and no package serves it): bounding boxes, the polygon record inside tile data, result codes
// and build settings. Written from the callers in src/Ares/Navigation; all values are Fix (16.16).
using System;
using System.IO;
using FixedPointy;

namespace LansaLix.Ares.Navigation
{
    /// <summary>
    /// Result codes of the native calls, compared as ints by the callers.
    /// </summary>
    public enum DtError : int
    {
        Success = 0,
        Failure = -1,
    }

    /// <summary>
    /// An axis-aligned box in world space. Containment tests use the xz plane only.
    /// </summary>
    [Serializable]
    public struct DtBoundingBox
    {
        public FixVec3 min;
        public FixVec3 max;

        public DtBoundingBox(FixVec3 setMin, FixVec3 setMax)
        {
            min = setMin;
            max = setMax;
        }

        /// <summary>
        /// The point's X and Y are world x and z; the box edges count as inside.
        /// </summary>
        public bool ContainsPoint(FixVec2 point)
        {
            return point.X >= min.X && point.X <= max.X && point.Y >= min.Z && point.Y <= max.Z;
        }

        public void Offset(FixVec3 offset)
        {
            min = min + offset;
            max = max + offset;
        }

        /// <summary>
        /// Six raw ints: min x, y, z then max x, y, z. FromFile reads the same order.
        /// </summary>
        public void ToFile(BinaryWriter writer)
        {
            writer.Write(min.X.Raw);
            writer.Write(min.Y.Raw);
            writer.Write(min.Z.Raw);
            writer.Write(max.X.Raw);
            writer.Write(max.Y.Raw);
            writer.Write(max.Z.Raw);
        }

        public void FromFile(BinaryReader reader)
        {
            min = new FixVec3(Fix.FromRaw(reader.ReadInt32()), Fix.FromRaw(reader.ReadInt32()), Fix.FromRaw(reader.ReadInt32()));
            max = new FixVec3(Fix.FromRaw(reader.ReadInt32()), Fix.FromRaw(reader.ReadInt32()), Fix.FromRaw(reader.ReadInt32()));
        }

        public override string ToString()
        {
            return $"({min} - {max})";
        }
    }

    /// <summary>
    /// One polygon record in tile data, in the native layout: vertex indices into the tile's
    /// vertex block, neighbour links, flags, the vertex count, and the area id in the low 6 bits of
    /// AreaAndType.
    /// </summary>
    public unsafe struct DtPoly
    {
        public uint FirstLink;
        public fixed ushort Verts[6];
        public fixed ushort Neis[6];
        public ushort Flags;
        public byte VertCount;
        public byte AreaAndType;
    }

    /// <summary>
    /// Cell, tile and agent sizes for building cached tiles.
    /// </summary>
    [Serializable]
    public class DtBuildSettings
    {
        public int TileSize;
        public Fix CellSize;
        public Fix CellHeight;
        public Fix AgentHeight;
        public Fix AgentRadius;
        public Fix AgentMaxClimb;
    }
}
