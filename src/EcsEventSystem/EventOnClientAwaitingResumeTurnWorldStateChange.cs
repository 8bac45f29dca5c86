/*
 * A payload-free pooled signal; Create only fetches an instance, and there is no copy or ToString
 * override.
 */
using LansaLix;

namespace LansaLix.EcsEventSystem
{
    public sealed class EventOnClientAwaitingResumeTurnWorldStateChange : Event<EventOnClientAwaitingResumeTurnWorldStateChange>
    {
        public static EventOnClientAwaitingResumeTurnWorldStateChange Create()
        {
            return Event.GetFromPool<EventOnClientAwaitingResumeTurnWorldStateChange>();
        }
    }
}
