/*
 * A payload-free pooled signal; Create only fetches an instance, and there is no copy or ToString
 * override.
 */
using LansaLix;

namespace LansaLix.EcsEventSystem
{
    public sealed class EventOnClientAwaitingEndTurnWorldStateChange : Event<EventOnClientAwaitingEndTurnWorldStateChange>
    {
        public static EventOnClientAwaitingEndTurnWorldStateChange Create()
        {
            return Event.GetFromPool<EventOnClientAwaitingEndTurnWorldStateChange>();
        }
    }
}
