/*
 * Defines an event that carries no data. Its CreateCopy override returns a new instance from
 * Create, because there is no state to copy.
 */
namespace LansaLix.EcsEventSystem
{
    public class EventPartyRefreshed : Event<EventPartyRefreshed>
    {
        public static EventPartyRefreshed Create()
        {
            return Event.GetFromPool<EventPartyRefreshed>();
        }

        public override Event CreateCopy()
        {
            return Create();
        }
    }
}
