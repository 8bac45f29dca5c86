/*
 * Unlike RarityType, Common is 0 here and None is 5.
 */
namespace LansaLix.Ares
{
	public enum LootFilterType : byte
	{
		Common = 0,
		Uncommon,
		Rare,
		Epic,
		Legendary,
		None = 5
	}
}
