
/*
 * Pooled event with one flag, SuppressUiNotification, which Create sets and which defaults to
 * false when the caller omits it.
 */
namespace LansaLix.EcsEventSystem
{
    public sealed class EventRefreshPremiumCurrency : Event<EventRefreshPremiumCurrency>
    {
        public bool SuppressUiNotification { get; private set; }

        public static EventRefreshPremiumCurrency Create(bool suppressUiNotification = false)
        {
            EventRefreshPremiumCurrency e = GetFromPool<EventRefreshPremiumCurrency>();
            e.SuppressUiNotification = suppressUiNotification;
            return e;
        }
    }
}
