/*
 * Open-trinkets event without data; Create returns a pooled instance.
 */
namespace LansaLix.EcsEventSystem
{
	public sealed class EventOpenTrinketsScreen : Event<EventOpenTrinketsScreen>
	{
		public static EventOpenTrinketsScreen Create()
		{
			return Event.GetFromPool<EventOpenTrinketsScreen>();
		}
	}
}
