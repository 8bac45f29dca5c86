/*
 * Close-trinkets event without data; Create returns a pooled instance.
 */
namespace LansaLix.EcsEventSystem
{
	public sealed class EventCloseTrinketsScreen : Event<EventCloseTrinketsScreen>
	{
		public static EventCloseTrinketsScreen Create()
		{
			return Event.GetFromPool<EventCloseTrinketsScreen>();
		}
	}
}
