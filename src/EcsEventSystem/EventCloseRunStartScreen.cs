/*
 * Close-run-start event with no data; Create just returns a pooled instance.
 */
namespace LansaLix.EcsEventSystem
{
	public sealed class EventCloseRunStartScreen : Event<EventCloseRunStartScreen>
	{
		public static EventCloseRunStartScreen Create()
		{
			return Event.GetFromPool<EventCloseRunStartScreen>();
		}
	}
}
