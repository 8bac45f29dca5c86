/*
 * Open-level-pass-store event with no payload; Create returns an instance drawn from the event
 * pool.
 */
namespace LansaLix.EcsEventSystem
{
    public sealed class EventOpenLevelPassStoreScreen : Event<EventOpenLevelPassStoreScreen>
    {
        public static EventOpenLevelPassStoreScreen Create()
        {
            return Event.GetFromPool<EventOpenLevelPassStoreScreen>();
        }
    }
}
