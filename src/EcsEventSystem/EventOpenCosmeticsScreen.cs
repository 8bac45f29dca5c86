namespace LansaLix.EcsEventSystem
{
	/// <summary>
	/// Pooled request to open the cosmetics screen; no payload.
	/// </summary>
	public sealed class EventOpenCosmeticsScreen : Event<EventOpenCosmeticsScreen>
	{
		public static EventOpenCosmeticsScreen Create()
		{
			EventOpenCosmeticsScreen newEvent = Event.GetFromPool<EventOpenCosmeticsScreen>();
			return newEvent;
		}
	}
}
