/*
 * Defines an internal event that carries no data; Create only fetches an instance through
 * Event.GetFromPool.
 */
namespace LansaLix.EcsEventSystem
{
    internal class EventPartyRunDestroy : Event<EventPartyRunDestroy>
    {
        public static EventPartyRunDestroy Create()
        {
            return Event.GetFromPool<EventPartyRunDestroy>();
        }
    }
}
