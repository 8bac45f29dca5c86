/*
 * Open-pause event with no data; Create returns a pooled instance.
 */
namespace LansaLix.EcsEventSystem
{
	public sealed class EventOpenPauseScreen : Event<EventOpenPauseScreen>
	{
		public static EventOpenPauseScreen Create()
		{
			return Event.GetFromPool<EventOpenPauseScreen>();
		}
	}
}
