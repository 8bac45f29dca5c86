/*
 * Pooled event carrying a premium pass id. Create overwrites it on every call, and a null id is
 * stored as given.
 */
namespace LansaLix.EcsEventSystem
{
    public sealed class EventNotifyObtainedPremiumPass : Event<EventNotifyObtainedPremiumPass>
    {
        public string PremiumPassId { get; private set; } = string.Empty;

        public static EventNotifyObtainedPremiumPass Create(string setPremiumPassId)
        {
            var evt = Event.GetFromPool<EventNotifyObtainedPremiumPass>();
            evt.PremiumPassId = setPremiumPassId;
            return evt;
        }
    }
}
