namespace LansaLix.Ares
{
    /// <summary>
    /// Base for grid tiles. TileFactory builds its subclasses from a TileType.
    /// </summary>
    public abstract class TileData
    {
        public abstract TileType GetTileType();

        // Occupiable refers to whether the entity can take a step onto this tile
        public virtual bool Occupiable => true;
    }
}
