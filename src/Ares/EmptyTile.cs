/*
 * Tile variant that reports the Empty type and keeps the default of being occupiable.
 */
namespace LansaLix.Ares
{
    public class EmptyTile : TileData
    {
        public override TileType GetTileType()
        {
            return TileType.Empty;
        }
    }
}
