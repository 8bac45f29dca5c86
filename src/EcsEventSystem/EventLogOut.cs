/*
 * A payload-free pooled event; Create only fetches an instance from the event pool.
 */
using LansaLix;

namespace LansaLix.EcsEventSystem
{
    public class EventLogOut : Event<EventLogOut>
    {
        public static EventLogOut Create()
        {
            return Event.GetFromPool<EventLogOut>();
        }
    }
}
