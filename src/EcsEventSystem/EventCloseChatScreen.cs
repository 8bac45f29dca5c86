
/*
 * Event with no data; Create returns a pooled instance as is.
 */
namespace LansaLix.EcsEventSystem
{
    public sealed class EventCloseChatScreen : Event<EventCloseChatScreen>
    {
        public static EventCloseChatScreen Create()
        {
            return GetFromPool<EventCloseChatScreen>();
        }
    }
}
