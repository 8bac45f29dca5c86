/*
 * Defines an event that carries no data; Create only fetches an instance through
 * Event.GetFromPool.
 */
namespace LansaLix.EcsEventSystem
{
    public class EventPartyRunCreate : Event<EventPartyRunCreate>
    {
        public static EventPartyRunCreate Create()
        {
            return Event.GetFromPool<EventPartyRunCreate>();
        }
    }
}
