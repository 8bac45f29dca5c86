/*
 * A payload-free pooled signal; its ToString returns only the class name because there is no data
 * to show.
 */
using LansaLix;

namespace LansaLix.EcsEventSystem
{
    public sealed class EventNetworkInitialWorldStateProcessed : Event<EventNetworkInitialWorldStateProcessed>
    {
        public static EventNetworkInitialWorldStateProcessed Create()
        {
            return Event.GetFromPool<EventNetworkInitialWorldStateProcessed>();
        }

        public override string ToString()
        {
            return nameof(EventNetworkInitialWorldStateProcessed);
        }
    }
}
