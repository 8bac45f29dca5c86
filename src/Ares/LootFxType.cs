/*
 * Loot effect kinds, numbered implicitly from 0 in declaration order.
 */
namespace LansaLix.Ares
{
	public enum LootFxType
	{
		ItemNoRarity = 0,
		ItemWithRarity,
		Currency,
		RunCurrency
	}
}
