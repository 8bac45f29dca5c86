/*
 * A payload-free pooled signal; Create only fetches an instance from the event pool.
 */
namespace LansaLix.EcsEventSystem
{
    public sealed class EventOnCurrentLanguageChanged : Event<EventOnCurrentLanguageChanged>
    {
        public static EventOnCurrentLanguageChanged Create()
        {
            return Event.GetFromPool<EventOnCurrentLanguageChanged>();
        }
    }
}
