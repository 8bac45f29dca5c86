/*
 * Exposes a read-only RarityType; ILootable and ISellable both extend it.
 */
namespace LansaLix.Ares.SharedSOs {
public interface IRarity {
	RarityType Rarity { get; }
}
}
