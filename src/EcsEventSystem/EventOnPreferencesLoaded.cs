/*
 * Notification without payload that preferences were loaded, taken from the event pool.
 */
namespace LansaLix.EcsEventSystem
{
    public sealed class EventOnPreferencesLoaded : Event<EventOnPreferencesLoaded>
    {
        public static EventOnPreferencesLoaded Create()
        {
            return Event.GetFromPool<EventOnPreferencesLoaded>();
        }
    }
}
