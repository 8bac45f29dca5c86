/*
 * Data-free open-stat-details event; Create simply takes a pooled instance.
 */
namespace LansaLix.EcsEventSystem
{
	public sealed class EventOpenStatDetailsScreen : Event<EventOpenStatDetailsScreen>
	{
		public static EventOpenStatDetailsScreen Create()
		{
			return Event.GetFromPool<EventOpenStatDetailsScreen>();
		}
	}
}
