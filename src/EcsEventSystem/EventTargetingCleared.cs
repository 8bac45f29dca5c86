/*
 * Pooled, payload-free event raised when targeting is cleared.
 */
namespace LansaLix.EcsEventSystem
{
    public sealed class EventTargetingCleared : Event<EventTargetingCleared>
    {
        public static EventTargetingCleared Create()
        {
            return GetFromPool<EventTargetingCleared>();
        }
    }
}
