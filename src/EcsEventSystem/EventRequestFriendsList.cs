/*
 * Event with no data; Create returns an instance drawn from the pool.
 */
namespace LansaLix.EcsEventSystem
{
    public sealed class EventRequestFriendsList : Event<EventRequestFriendsList>
    {
        public static EventRequestFriendsList Create()
        {
            return GetFromPool<EventRequestFriendsList>();
        }
    }
}
