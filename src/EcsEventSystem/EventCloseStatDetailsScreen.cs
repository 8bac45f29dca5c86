/*
 * Data-free close-stat-details event; Create simply fetches a pooled instance.
 */
namespace LansaLix.EcsEventSystem
{
	public sealed class EventCloseStatDetailsScreen : Event<EventCloseStatDetailsScreen>
	{
		public static EventCloseStatDetailsScreen Create()
		{
			return Event.GetFromPool<EventCloseStatDetailsScreen>();
		}
	}
}
