/*
 * A payload-free pooled signal; Create only fetches an instance from the event pool.
 */
namespace LansaLix.EcsEventSystem
{
    public sealed class EventOnFullReplayPrefChanged : Event<EventOnFullReplayPrefChanged>
    {
        public static EventOnFullReplayPrefChanged Create()
        {
            return Event.GetFromPool<EventOnFullReplayPrefChanged>();
        }
    }
}
