/*
 * Open-chat event with no data; Create returns a pooled instance.
 */
namespace LansaLix.EcsEventSystem
{
	public sealed class EventOpenChatScreen : Event<EventOpenChatScreen>
	{
		public static EventOpenChatScreen Create()
		{
			return Event.GetFromPool<EventOpenChatScreen>();
		}
	}
}
