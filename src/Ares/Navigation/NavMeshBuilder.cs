/*
 * Turns one collected input into a navmesh tile and keeps it. The input's vertices, indices and
 * areas are copied into fresh arrays and passed to the engine's build call, together with the tile
 * coordinate, the tile bounds and the agent's height, radius and max climb.
 * BuildSettings.TileSetType picks the path: DetourTileSet calls Build.Tile and stores into
 * TileSet, and any other type calls Build.CachedTile and stores into CachedTileSet. Both sets
 * start empty and grow across calls, keyed by each tile's Location.
 */
using System;
using FixedPointy;

namespace LansaLix.Ares.Navigation
{
    /// <summary>
    /// Builds navmesh tiles from collected input through the engine's build calls, into TileSet or
    /// CachedTileSet as BuildSettings.TileSetType says.
    /// </summary>
    public class NavMeshBuilder
    {
        public NavMeshBuildSettings BuildSettings { get; private set; }
        public NavAgentSettings AgentSettings { get; private set; }
        /// <summary>
        /// A tile built later at the same Location replaces the earlier one, so rebuilding a tile
        /// coordinate overwrites it rather than adding a duplicate.
        /// </summary>
        public NavMeshTileSet TileSet { get; private set; } = new NavMeshTileSet();
        public NavMeshCachedTileSet CachedTileSet { get; private set; } = new NavMeshCachedTileSet();

        public NavMeshBuilder(NavMeshBuildSettings setBuildSettings, NavAgentSettings setAgentSettings)
        {
            BuildSettings = setBuildSettings;
            AgentSettings = setAgentSettings;
        }

        /// <summary>
        /// One tile at the input's tile coordinate. False when the input has no walkable triangle.
        /// </summary>
        public unsafe bool BuildFromSingleInput(NavMeshInputData input)
        {
            // Each buffer is copied element by element into an array sized by its matching length
            // field, so the build call gets arrays of exactly that length.
            FixVec3[] vertices = new FixVec3[input.VerticesLength];
            for (int i = 0; i < vertices.Length; i++)
            {
                vertices[i] = input.Vertices[i];
            }
            int[] indices = new int[input.IndicesLength];
            for (int i = 0; i < indices.Length; i++)
            {
                indices[i] = input.Indices[i];
            }
            byte[] areas = new byte[input.AreasLength];
            for (int i = 0; i < areas.Length; i++)
            {
                areas[i] = input.Areas[i];
            }

            DtBoundingBox bounds = input.TileGeom.Bounds;
            if (BuildSettings.TileSetType == NavMeshTileSetType.DetourTileSet)
            {
                byte[] tile = NavMeshEngine.Build.Tile(vertices, indices, areas, input.TileGeom.Coord, bounds.min, bounds.max, AgentSettings.Height, AgentSettings.Radius, AgentSettings.MaxClimb);
                // A null result means nothing walkable was found, and the set is left unchanged.
                if (tile == null)
                {
                    Log.Warning(LogGroups.GameData, "[NavMeshBuilder] No walkable triangles in the input");
                    return false;
                }
                NavMeshTile navMeshTile = new NavMeshTile { Data = tile };
                TileSet[navMeshTile.Location] = navMeshTile;
                return true;
            }

            // Any TileSetType other than DetourTileSet ends up here, including values added to the
            // enum later.
            byte[] cachedTile = NavMeshEngine.Build.CachedTile(vertices, indices, areas, input.TileGeom.Coord, bounds.min, bounds.max, AgentSettings.Height, AgentSettings.Radius, AgentSettings.MaxClimb);
            if (cachedTile == null)
            {
                Log.Warning(LogGroups.GameData, "[NavMeshBuilder] No walkable triangles in the input");
                return false;
            }
            NavMeshCachedTile navMeshCachedTile = new NavMeshCachedTile { Data = cachedTile };
            CachedTileSet[navMeshCachedTile.Location] = navMeshCachedTile;
            return true;
        }
    }
}
