namespace LansaLix.EcsEventSystem
{
	/// <summary>
	/// Pooled request to open the trinkets screen; no payload.
	/// </summary>
	public sealed class EventOpenTrinketsScreen : Event<EventOpenTrinketsScreen>
	{
		public static EventOpenTrinketsScreen Create()
		{
			EventOpenTrinketsScreen newEvent = Event.GetFromPool<EventOpenTrinketsScreen>();
			return newEvent;
		}
	}
}
