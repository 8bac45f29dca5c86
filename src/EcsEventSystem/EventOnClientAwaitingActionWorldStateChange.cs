/*
 * A payload-free pooled signal; Create only fetches an instance, and there is no copy or ToString
 * override.
 */
using LansaLix;

namespace LansaLix.EcsEventSystem
{
    public sealed class EventOnClientAwaitingActionWorldStateChange : Event<EventOnClientAwaitingActionWorldStateChange>
    {
        public static EventOnClientAwaitingActionWorldStateChange Create()
        {
            return Event.GetFromPool<EventOnClientAwaitingActionWorldStateChange>();
        }
    }
}
