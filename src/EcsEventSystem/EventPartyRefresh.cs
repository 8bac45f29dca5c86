/*
 * Defines an event that carries no data; Create only fetches an instance through
 * Event.GetFromPool.
 */
namespace LansaLix.EcsEventSystem
{
    public class EventPartyRefresh : Event<EventPartyRefresh>
    {
        public static EventPartyRefresh Create()
        {
            return Event.GetFromPool<EventPartyRefresh>();
        }
    }
}
