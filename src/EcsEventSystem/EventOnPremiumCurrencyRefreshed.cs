
/*
 * Pooled event carrying a premium currency amount as an int; CreateCopy builds a fresh pooled
 * event through Create with the same amount.
 */
namespace LansaLix.EcsEventSystem
{
    public sealed class EventOnPremiumCurrencyRefreshed : Event<EventOnPremiumCurrencyRefreshed>
    {
        public int PremiumCurrency { get; private set; }

        public static EventOnPremiumCurrencyRefreshed Create(int premiumCurrency)
        {
            EventOnPremiumCurrencyRefreshed e = GetFromPool<EventOnPremiumCurrencyRefreshed>();
            e.PremiumCurrency = premiumCurrency;
            return e;
        }

        public override Event CreateCopy()
        {
            return Create(PremiumCurrency);
        }
    }
}
