/*
 * Pooled event with no payload. Create only takes an instance from the event pool, and the event's
 * type alone carries the request.
 */
using LansaLix.EcsEventSystem;

namespace LansaLix
{
    public sealed class EventRequestCleanupOwnSceneWorldScreens : Event<EventRequestCleanupOwnSceneWorldScreens>
    {
        public static EventRequestCleanupOwnSceneWorldScreens Create()
        {
            return Event.GetFromPool<EventRequestCleanupOwnSceneWorldScreens>();
        }
    }
}
