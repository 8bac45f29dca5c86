/*
 * Event without payload for a server desync reply, obtained from the event pool.
 */
namespace LansaLix.EcsEventSystem
{
    public sealed class EventOnServerDesyncReply : Event<EventOnServerDesyncReply>
    {
        public static EventOnServerDesyncReply Create()
        {
            return Event.GetFromPool<EventOnServerDesyncReply>();
        }
    }
}
