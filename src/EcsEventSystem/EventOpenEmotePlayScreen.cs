/*
 * Data-free open-emote-play event; Create returns an instance from the pool.
 */
namespace LansaLix.EcsEventSystem
{
	public sealed class EventOpenEmotePlayScreen : Event<EventOpenEmotePlayScreen>
	{
		public static EventOpenEmotePlayScreen Create()
		{
			return Event.GetFromPool<EventOpenEmotePlayScreen>();
		}
	}
}
