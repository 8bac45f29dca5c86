/*
 * A payload-free pooled signal whose ToString returns just the class name.
 */
using LansaLix;

namespace LansaLix.EcsEventSystem
{
    public sealed class EventNetworkInitialWorldSync : Event<EventNetworkInitialWorldSync>
    {
        public static EventNetworkInitialWorldSync Create()
        {
            return Event.GetFromPool<EventNetworkInitialWorldSync>();
        }

        public override string ToString()
        {
            return nameof(EventNetworkInitialWorldSync);
        }
    }
}
