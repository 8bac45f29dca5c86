namespace LansaLix.EcsEventSystem
{
	/// <summary>
	/// Pooled request to close the trinkets screen; no payload.
	/// </summary>
	public sealed class EventCloseTrinketsScreen : Event<EventCloseTrinketsScreen>
	{
		public static EventCloseTrinketsScreen Create()
		{
			EventCloseTrinketsScreen newEvent = Event.GetFromPool<EventCloseTrinketsScreen>();
			return newEvent;
		}
	}
}
