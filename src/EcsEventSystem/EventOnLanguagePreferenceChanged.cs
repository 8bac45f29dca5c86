/*
 * Notification without payload that the language preference changed, obtained from the event pool
 * by Create.
 */
namespace LansaLix.EcsEventSystem
{
    public sealed class EventOnLanguagePreferenceChanged : Event<EventOnLanguagePreferenceChanged>
    {
        public static EventOnLanguagePreferenceChanged Create()
        {
            return Event.GetFromPool<EventOnLanguagePreferenceChanged>();
        }
    }
}
