using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;
using FixedPointy;
using Unity.Mathematics;
using UnityEngine.SceneManagement;

namespace LansaLix.Ares.Navigation
{
    /// <summary>
    /// Header for a cached tile-cache set. Default() sets the format tag and version 1 but leaves
    /// numTiles at zero and geomBounds empty. GetTileSetHeader fills both.
    /// </summary>
    [Serializable]
    public struct NavMeshCachedTileSetHeader
    {
        public int magic;     // Magic number, used to identify the data.
        public int version;   // Data version number.        
        public int numTiles;  // Number of tiles.        

        public DtNavMeshParams nmParams;
        public DtTileCacheParams tcParams;
        public DtBoundingBox geomBounds;                // Geometry bounds (for debugging)

        public static int FormatId => 0x54534554; // 'TSET'

        public static NavMeshCachedTileSetHeader Default()
        {
            return new NavMeshCachedTileSetHeader
            {
                magic = FormatId,
                version = 1,
                nmParams = DtNavMeshParams.Default(),
                tcParams = DtTileCacheParams.Default(),
            };
        }
        /// <summary>
        /// The stream holds magic, version, tile count, then bounds, in that order. FromFile reads
        /// the same sequence, so both methods must change together. The params fields are not part
        /// of the stream.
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
        /// Accepts only this set's tag with version 1. IsFormat checks the tag alone and accepts
        /// any version.
        /// </summary>
        public bool IsValidFormat()
        {
            return magic == FormatId && version == 1;
        }
        public bool IsFormat(int formatID)
        {
            return magic == formatID;
        }
    }

    [Serializable]
    public unsafe partial struct DtNavMeshParams
    {
        public fixed int orig[3];            /// < The world space origin of the navigation mesh's tile space. [(x, y, z)]
        public int tileWidth;      /// < The width of each tile. (Along the x-axis.)
        public int tileHeight;     /// < The height of each tile. (Along the z-axis.)
        public int maxTiles;      /// < The maximum number of tiles the navigation mesh can contain.
        public int maxPolys;      /// < The maximum number of polygons each tile can contain.

        /// <summary>
        /// Stores the raw fixed-point value of tile size times cell size, so both tile axes get the
        /// same world-space length. Origin and limits are left unchanged.
        /// </summary>
        public void CopyFrom(NavMeshBuildSettings settings)
        {
            tileWidth = (settings.TileSize * settings.CellSize).Raw;
            tileHeight = (settings.TileSize * settings.CellSize).Raw;
        }
    }

    [Serializable]
    public unsafe partial struct DtTileCacheParams
    {
        public fixed int orig[3];
        public int cs, ch;            /// < The xz-plane cell size to use for fields. [Limit: > 0] [Units: wu] 
        public int width, height;        /// < The width/height size of tile's on the xz-plane. [Limit: >= 1] [Units: vx] 
        public int walkableHeight;    /// < Minimum height where the agent can still walk [Limit: >= 3] [Units: vx]
        public int walkableRadius;    /// < Radius of the agent [Limit: >= 0] [Units: vx]
        public int walkableClimb;    /// < Maximum height between grid cells the agent can climb [Units: vx]
        public int maxSimplificationError;    /// < Maximum distance error from contour to cells [Limit: >= 0] [Units: vx] 
        public int maxTiles;            /// < Max number of tiles. 
        public int maxObstacles;            /// < Max number of obstacles. 

        /// <summary>
        /// Cell sizes are raw fixed-point values, while width and height are the tile size counted
        /// in cells.
        /// </summary>
        public void CopyFrom(NavMeshBuildSettings settings)
        {
            cs = settings.CellSize.Raw;
            ch = settings.CellHeight.Raw;
            width = settings.TileSize;
            height = settings.TileSize;
        }

        public void CopyFrom(NavAgentSettings settings)
        {
            walkableHeight = settings.Height.Raw;
            walkableRadius = settings.Radius.Raw;
            walkableClimb = settings.MaxClimb.Raw;
        }

        /// <summary>
        /// Combines the two overloads above, taking cell, tile and agent values from one settings
        /// object.
        /// </summary>
        public void CopyFrom(DtBuildSettings settings)
        {
            cs = settings.CellSize.Raw;
            ch = settings.CellHeight.Raw;
            width = settings.TileSize;
            height = settings.TileSize;
            walkableHeight = settings.AgentHeight.Raw;
            walkableRadius = settings.AgentRadius.Raw;
            walkableClimb = settings.AgentMaxClimb.Raw;
        }
    }

    /// Represents a dynamic tile cache set.
    public class NavMeshCachedTileSet : Dictionary<int3, NavMeshCachedTile>
    {
        public DtBoundingBox geomBounds;                // Geometry bounds (for debugging)

        public NavMeshCachedTileSet() : base() { }

        public NavMeshCachedTileSet(int capacity) : base(capacity) { }
        /// <summary>
        /// numTiles is taken from Count at call time, so build the header after every tile has been
        /// added.
        /// </summary>
        public NavMeshCachedTileSetHeader GetTileSetHeader()
        {
            NavMeshCachedTileSetHeader header = NavMeshCachedTileSetHeader.Default();
            header.numTiles = Count;
            header.geomBounds = geomBounds;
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

    /// <summary>
    /// Keeps the raw layer bytes. Every property below reads the header in place from the start of
    /// Data, so Data must hold at least a full DtTileCacheLayerHeader.
    /// </summary>
    public class NavMeshCachedTile
    {
        public byte[] Data;         // Binary tile layout

        unsafe public int2 Coord
        {
            get
            {
                fixed (byte* headerPtr = Data)
                {
                    DtTileCacheLayerHeader* header = (DtTileCacheLayerHeader*)(headerPtr);
                    return new int2(header->tx, header->ty);
                }
            }
        }
        unsafe public int Layer
        {
            get
            {
                fixed (byte* headerPtr = Data)
                {
                    DtTileCacheLayerHeader* header = (DtTileCacheLayerHeader*)(headerPtr);
                    return header->tlayer;
                }
            }
        }
        /// <summary>
        /// Packs tile x, tile y and layer into x, y and z of one int3.
        /// </summary>
        unsafe public int3 Location
        {
            get
            {
                fixed (byte* headerPtr = Data)
                {
                    DtTileCacheLayerHeader* header = (DtTileCacheLayerHeader*)(headerPtr);
                    return new int3 { x = header->tx, y = header->ty, z = header->tlayer };
                }
            }
        }
        unsafe public FixedPointy.FixVec3 BMin
        {
            get
            {
                fixed (byte* headerPtr = Data)
                {
                    DtTileCacheLayerHeader* header = (DtTileCacheLayerHeader*)(headerPtr);
                    return header->BMin;
                }
            }
            set
            {
                fixed (byte* headerPtr = Data)
                {
                    ((DtTileCacheLayerHeader*)(headerPtr))->BMin = value;
                }
            }
        }
        unsafe public FixedPointy.FixVec3 BMax
        {
            get
            {
                fixed (byte* headerPtr = Data)
                {
                    DtTileCacheLayerHeader* header = (DtTileCacheLayerHeader*)(headerPtr);
                    return header->BMax;
                }
            }
            set
            {
                fixed (byte* headerPtr = Data)
                {
                    ((DtTileCacheLayerHeader*)(headerPtr))->BMax = value;
                }
            }
        }

        public unsafe void ReportTileGeometry()
        {
            // Returns early on null or empty Data so nothing is read from an empty buffer.
            if (Data == null || Data.Length == 0) return;
            fixed (byte* headerPtr = Data)
            {
                DtTileCacheLayerHeader* header = (DtTileCacheLayerHeader*)(headerPtr);
                Log.Info(LogGroups.GameData, $"[NavMeshCachedTileSet] Tile " +
                                             $"( {Coord} ): " +
                                             $"bmin={header->BMin}  bmax={header->BMax}");
            }
        }
        /// <summary>
        /// Writes an Int32 length prefix before the bytes; FromFile depends on that prefix.
        /// </summary>
        public void ToFile(BinaryWriter writer)
        {
            writer.Write(Data.Length);
            writer.Write(Data, 0, Data.Length);
        }
        /// <summary>
        /// BinaryReader.ReadBytes returns a shorter array at end of stream rather than throwing, so
        /// a truncated file yields a short Data.
        /// </summary>
        public void FromFile(BinaryReader reader)
        {
            int length = reader.ReadInt32();
            Data = reader.ReadBytes(length);
        }
    }
}
