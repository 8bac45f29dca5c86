/*
 * Asks for input to be turned on or off according to Enabled; Create stores the flag in an
 * instance from the pool.
 */
namespace LansaLix.EcsEventSystem
{
    public sealed class EventRequestInputEnabled : Event<EventRequestInputEnabled>
    {
        public bool Enabled { get; private set; }

        public static EventRequestInputEnabled Create(bool enabled)
        {
            EventRequestInputEnabled msg = Event.GetFromPool<EventRequestInputEnabled>();
            msg.Enabled = enabled;
            return msg;
        }
    }
}
