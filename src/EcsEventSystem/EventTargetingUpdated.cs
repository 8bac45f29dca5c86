/*
 * Pooled, payload-free event raised when targeting is updated.
 */
namespace LansaLix.EcsEventSystem
{
    public sealed class EventTargetingUpdated : Event<EventTargetingUpdated>
    {
        public static EventTargetingUpdated Create()
        {
            return GetFromPool<EventTargetingUpdated>();
        }
    }
}
