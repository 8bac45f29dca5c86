/*
 * Tile variant that reports the Poison type and keeps the default of being occupiable.
 */
namespace LansaLix.Ares
{
    public class PoisonTile : TileData
    {
        const int tileDamage = 5;
        
        public override TileType GetTileType()
        {
            return TileType.Poison;
        }
    }
}
