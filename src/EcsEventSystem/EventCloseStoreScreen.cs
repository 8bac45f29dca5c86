/*
 * Close-store event carrying nothing; Create returns an instance drawn from the event pool.
 */
namespace LansaLix.EcsEventSystem
{
    public sealed class EventCloseStoreScreen : Event<EventCloseStoreScreen>
    {
        public static EventCloseStoreScreen Create()
        {
            return Event.GetFromPool<EventCloseStoreScreen>();
        }
    }
}
