/*
 * Pooled event carrying an obtained premium currency count. Create asserts the count is above
 * zero, so 1 passes and 0 fails the check.
 */
using LansaLix.Ares;

namespace LansaLix.EcsEventSystem
{
    public sealed class EventObtainPremiumCurrency : Event<EventObtainPremiumCurrency> 
    {
        public int NumObtainedPremiumCurrency { get; private set; }

        public static EventObtainPremiumCurrency Create(int numObtainedPremiumCurrency)
        {
            Log.Assert(LogGroups.Gameplay, (numObtainedPremiumCurrency > 0));
            var evt = Event.GetFromPool<EventObtainPremiumCurrency>();
            evt.NumObtainedPremiumCurrency = numObtainedPremiumCurrency;
            return evt;
        }
    }
}
