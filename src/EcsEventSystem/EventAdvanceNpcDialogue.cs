/*
 * Defines an event type that carries no data; Create only fetches an instance through
 * Event.GetFromPool.
 */
namespace LansaLix.EcsEventSystem
{
    public sealed class EventAdvanceNpcDialogue : Event<EventAdvanceNpcDialogue>
    {
        public static EventAdvanceNpcDialogue Create()
        {
            return Event.GetFromPool<EventAdvanceNpcDialogue>();
        }
    }
}
