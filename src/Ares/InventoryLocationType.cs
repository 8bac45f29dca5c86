/*
 * Byte-sized inventory locations, from None = 0 to Innate = 5.
 */
namespace LansaLix.Ares
{
	public enum InventoryLocationType : byte
	{
		None = 0,
		Paperdoll = 1,
		Bag = 2,
		Bank = 3,
		Overflow = 4,
		Innate = 5
	}
}
