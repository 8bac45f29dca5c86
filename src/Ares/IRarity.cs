/*
 * Contract exposing a RarityType, ranging from None = 0 to Legendary = 5.
 */
namespace LansaLix.Ares
{
    public interface IRarity
    {
        RarityType Rarity { get; }
    }
}
