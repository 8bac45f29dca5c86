/*
 * Open-store event with no payload; Create returns an instance drawn from the event pool.
 */
namespace LansaLix.EcsEventSystem
{
    public sealed class EventOpenStoreScreen : Event<EventOpenStoreScreen>
    {
        public static EventOpenStoreScreen Create()
        {
            return Event.GetFromPool<EventOpenStoreScreen>();
        }
    }
}
