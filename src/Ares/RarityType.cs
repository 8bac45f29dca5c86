/*
 * Common = 1 here but 0 in LootFilterType, so direct casts between them shift by one tier.
 */
namespace LansaLix.Ares
{
	public enum RarityType : byte
	{
        None = 0,
        Common = 1,
        Uncommon = 2,
        Rare = 3,
        Epic = 4,
        Legendary = 5,
	}
}
