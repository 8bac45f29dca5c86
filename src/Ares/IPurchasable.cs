/*
 * Contract for anything priced: a currency type plus a long cost.
 */
namespace LansaLix.Ares
{
    public interface IPurchasable
    {
        CurrencyType CurrencyType { get; }
        long CurrencyCost { get; }
    }
}
