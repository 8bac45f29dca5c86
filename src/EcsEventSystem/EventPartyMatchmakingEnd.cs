/*
 * Pooled event marking the end of party matchmaking. It has no data, and Create only takes an
 * instance from the pool.
 */
using LansaLix;
using LansaLix.EcsEventSystem;

namespace LansaLix.EcsEventSystem
{
    public sealed class EventPartyMatchmakingEnd : Event<EventPartyMatchmakingEnd>
    {
        public static EventPartyMatchmakingEnd Create()
        {
            return GetFromPool<EventPartyMatchmakingEnd>();
        }
    }
}
