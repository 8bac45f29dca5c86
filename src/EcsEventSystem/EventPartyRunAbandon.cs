/*
 * Defines an event that carries no data; Create only fetches an instance through
 * Event.GetFromPool.
 */
namespace LansaLix.EcsEventSystem
{
    public class EventPartyRunAbandon : Event<EventPartyRunAbandon>
    {
        public static EventPartyRunAbandon Create()
        {
            return Event.GetFromPool<EventPartyRunAbandon>();
        }
    }
}
