/*
 * Open-name-change event with no data; Create returns a pooled instance.
 */
namespace LansaLix.EcsEventSystem
{
	public sealed class EventOpenNameChangeScreen : Event<EventOpenNameChangeScreen>
	{
		public static EventOpenNameChangeScreen Create()
		{
			return Event.GetFromPool<EventOpenNameChangeScreen>();
		}
	}
}
