/*
 * Currency kinds in a byte, counting up from NONE at 0.
 */
namespace LansaLix.Ares
{
    public enum CurrencyType : byte
    {
        NONE = 0,
        Gold,
        Run,
        Trinket,
        PremiumCurrency,
    }
}
