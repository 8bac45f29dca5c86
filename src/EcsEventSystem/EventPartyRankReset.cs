/*
 * Defines an event that carries no data; Create only fetches an instance through
 * Event.GetFromPool.
 */
namespace LansaLix.EcsEventSystem
{
    public class EventPartyRankReset : Event<EventPartyRankReset>
    {
        public static EventPartyRankReset Create()
        {
            return Event.GetFromPool<EventPartyRankReset>();
        }
    }
}
