/*
 * Payload-free close-run-details event; Create hands back an instance from the event pool.
 */
namespace LansaLix.EcsEventSystem
{
	public sealed class EventCloseRunDetailsScreen : Event<EventCloseRunDetailsScreen>
	{
		public static EventCloseRunDetailsScreen Create()
		{
			return Event.GetFromPool<EventCloseRunDetailsScreen>();
		}
	}
}
