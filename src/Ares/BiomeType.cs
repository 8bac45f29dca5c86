/*
 * Biome identifiers stored in a byte with explicit values that leave gaps, from Hub at 0 to
 * Prologue at 200.
 */
namespace LansaLix.Ares
{
    public enum BiomeType : byte
    {
        Hub = 0,
        Forest = 1,
        ForestProvingGrounds = 2,
        Vengewood = 3,
        MagmaMines = 10,
        Waterways = 20,
        DerelictStarship = 30,
        UnboundStage = 40,
        Prologue = 200,
    }
}
