/*
 * Tile variant that reports the Wall type and is marked not occupiable, so entities cannot step
 * onto it.
 */
namespace LansaLix.Ares
{
    public class WallTileData : TileData
    {
        public override bool Occupiable => false;
        
        public override TileType GetTileType()
        {
            return TileType.Wall;
        }
    }
}
