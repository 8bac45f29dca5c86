// Stand-in for the native navigation mesh library: the memory layouts it reads and writes, field
// for field those of the binding's structs in src (DtTileHeader, DtTileCacheLayerHeader,
// DtNavMeshParams, DtTileCacheParams), as the native side has its own copies of them.
using System.Runtime.InteropServices;

namespace LansaLix.Ares.Navigation
{
    /// <summary>
    /// Sequential structs giving the byte layout of a tile header, a tile cache layer header and
    /// the mesh and tile cache parameters, so stub code can read such data through pointers.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    internal unsafe struct TileHeaderLayout
    {
        public int magic;
        public int version;
        public int x;
        public int y;
        public int layer;
        public uint userId;
        public int polyCount;
        public int vertCount;
        public int maxLinkCount;
        public int detailMeshCount;
        public int detailVertCount;
        public int detailTriCount;
        public int bvNodeCount;
        public int offMeshConCount;
        public int offMeshBase;
        public int walkableHeight;
        public int walkableRadius;
        public int walkableClimb;
        public fixed int bmin[3];
        public fixed int bmax[3];
        public int bvQuantFactor;
    }

    [StructLayout(LayoutKind.Sequential)]
    internal unsafe struct TileCacheLayerHeaderLayout
    {
        public int magic;
        public int version;
        public int tx;
        public int ty;
        public int tlayer;
        public fixed int bmin[3];
        public fixed int bmax[3];
        public ushort hmin;
        public ushort hmax;
        public byte width;
        public byte height;
        public byte minx;
        public byte maxx;
        public byte miny;
        public byte maxy;
    }

    [StructLayout(LayoutKind.Sequential)]
    internal unsafe struct NavMeshParamsLayout
    {
        public fixed int orig[3];
        public int tileWidth;
        public int tileHeight;
        public int maxTiles;
        public int maxPolys;
    }

    [StructLayout(LayoutKind.Sequential)]
    internal unsafe struct TileCacheParamsLayout
    {
        public fixed int orig[3];
        public int cs, ch;
        public int width, height;
        public int walkableHeight;
        public int walkableRadius;
        public int walkableClimb;
        public int maxSimplificationError;
        public int maxTiles;
        public int maxObstacles;
    }
}
