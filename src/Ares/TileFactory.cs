/*
 * Builds a new tile object for a tile type by looking up its class in a static map and creating it
 * by reflection.
 */
using System;
using System.Collections.Generic;

namespace LansaLix.Ares
{
    public class TileFactory
    {
        static Dictionary<TileType, Type> _tileTypeMapping = new Dictionary<TileType, Type>() 
        {
            { TileType.Empty, typeof(EmptyTile) },
            { TileType.Poison, typeof(PoisonTile) },
            { TileType.Wall, typeof(WallTileData) }
        };
        
        public static TileData CreateTileData(TileType tileType)
        {
            // Types missing from the map return null. Each call creates a new instance, so Wall
            // gives a fresh WallTileData.
            return !_tileTypeMapping.ContainsKey(tileType) ? null : (TileData)Activator.CreateInstance(_tileTypeMapping[tileType]);
        }  
    }
}
