/*
 * Event with no payload; Create returns an instance from the pool.
 */
namespace LansaLix.EcsEventSystem
{
    public sealed class EventUnhoverTrinket : Event<EventUnhoverTrinket>
    {
        public static EventUnhoverTrinket Create()
        {
            return GetFromPool<EventUnhoverTrinket>();
        }
    }
}
