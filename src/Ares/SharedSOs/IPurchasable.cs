/*
 * Cost pair: which currency, and an amount held as a long.
 */
namespace LansaLix.Ares.SharedSOs {
public interface IPurchasable {
	CurrencyType CurrencyType { get; }
	long CurrencyCost { get; }
}
}
