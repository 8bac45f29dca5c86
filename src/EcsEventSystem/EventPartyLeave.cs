/*
 * Pooled party-leave event with no data. Create only takes an instance from the pool.
 */
using LansaLix;
using LansaLix.Ares;
using LansaLix.EcsEventSystem;

namespace LansaLix.EcsEventSystem
{
    public sealed class EventPartyLeave : Event<EventPartyLeave>
    {
        public static EventPartyLeave Create()
        {
            return GetFromPool<EventPartyLeave>();
        }
    }
}
