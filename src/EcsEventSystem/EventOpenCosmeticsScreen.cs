/*
 * Open-cosmetics event carrying nothing; Create hands back a pooled instance.
 */
namespace LansaLix.EcsEventSystem
{
	public sealed class EventOpenCosmeticsScreen : Event<EventOpenCosmeticsScreen>
	{
		public static EventOpenCosmeticsScreen Create()
		{
			return Event.GetFromPool<EventOpenCosmeticsScreen>();
		}
	}
}
