using System;
using FixedPointy;

namespace LansaLix.Ares.Navigation
{
    /// <summary>
    /// Settings for building navmesh tiles from collected geometry.
    /// </summary>
    [Serializable]
    public struct NavMeshBuildSettings
    {
        public int TileSize;            // Tile width in cells
        public Fix CellSize;            // Cell width on the ground in world units
        public Fix CellHeight;          // Cell height in world units
        public NavMeshTileSetType TileSetType;

        /// <summary>
        /// Builds cached tiles, the format WorldStateNavigation loads.
        /// </summary>
        public static NavMeshBuildSettings Default()
        {
            return new NavMeshBuildSettings
            {
                TileSize = 64,
                CellSize = Fix.Ratio(1, 4),
                CellHeight = Fix.Ratio(1, 5),
                TileSetType = WorldStateNavigation.TileSetTypeMode,
            };
        }
    }

    public unsafe partial struct DtTileHeader
    {
        /// <summary>
        /// The tile's bounds, read and written in place as raw Fix values.
        /// </summary>
        public FixVec3 BMin
        {
            get { return new FixVec3(Fix.FromRaw(bmin[0]), Fix.FromRaw(bmin[1]), Fix.FromRaw(bmin[2])); }
            set { bmin[0] = value.X.Raw; bmin[1] = value.Y.Raw; bmin[2] = value.Z.Raw; }
        }

        public FixVec3 BMax
        {
            get { return new FixVec3(Fix.FromRaw(bmax[0]), Fix.FromRaw(bmax[1]), Fix.FromRaw(bmax[2])); }
            set { bmax[0] = value.X.Raw; bmax[1] = value.Y.Raw; bmax[2] = value.Z.Raw; }
        }
    }

    public unsafe partial struct DtTileCacheLayerHeader
    {
        public FixVec3 BMin
        {
            get { return new FixVec3(Fix.FromRaw(bmin[0]), Fix.FromRaw(bmin[1]), Fix.FromRaw(bmin[2])); }
            set { bmin[0] = value.X.Raw; bmin[1] = value.Y.Raw; bmin[2] = value.Z.Raw; }
        }

        public FixVec3 BMax
        {
            get { return new FixVec3(Fix.FromRaw(bmax[0]), Fix.FromRaw(bmax[1]), Fix.FromRaw(bmax[2])); }
            set { bmax[0] = value.X.Raw; bmax[1] = value.Y.Raw; bmax[2] = value.Z.Raw; }
        }
    }

    public unsafe partial struct DtNavMeshParams
    {
        const int DefaultMaxTiles = 256;
        const int DefaultMaxPolys = 4096;

        /// <summary>
        /// The origin of the mesh's tile space, as raw Fix values in orig.
        /// </summary>
        public FixVec3 Origin
        {
            get { return new FixVec3(Fix.FromRaw(orig[0]), Fix.FromRaw(orig[1]), Fix.FromRaw(orig[2])); }
            set { orig[0] = value.X.Raw; orig[1] = value.Y.Raw; orig[2] = value.Z.Raw; }
        }

        /// <summary>
        /// Origin at zero, tiles sized from the default build settings.
        /// </summary>
        public static DtNavMeshParams Default()
        {
            DtNavMeshParams result = new DtNavMeshParams();
            result.CopyFrom(NavMeshBuildSettings.Default());
            result.maxTiles = DefaultMaxTiles;
            result.maxPolys = DefaultMaxPolys;
            return result;
        }
    }

    public unsafe partial struct DtTileCacheParams
    {
        const int DefaultMaxTiles = 256;
        const int DefaultMaxObstacles = 128;

        public FixVec3 Origin
        {
            get { return new FixVec3(Fix.FromRaw(orig[0]), Fix.FromRaw(orig[1]), Fix.FromRaw(orig[2])); }
            set { orig[0] = value.X.Raw; orig[1] = value.Y.Raw; orig[2] = value.Z.Raw; }
        }

        /// <summary>
        /// Origin at zero, cells and agent from the default build and agent settings.
        /// </summary>
        public static DtTileCacheParams Default()
        {
            DtTileCacheParams result = new DtTileCacheParams();
            result.CopyFrom(NavMeshBuildSettings.Default());
            result.CopyFrom(NavAgentSettings.Default());
            result.maxSimplificationError = Fix.One.Raw;
            result.maxTiles = DefaultMaxTiles;
            result.maxObstacles = DefaultMaxObstacles;
            return result;
        }
    }
}
