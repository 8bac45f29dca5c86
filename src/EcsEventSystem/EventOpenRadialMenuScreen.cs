/*
 * Open-radial-menu event carrying nothing; Create returns a pooled instance.
 */
namespace LansaLix.EcsEventSystem
{
	public sealed class EventOpenRadialMenuScreen : Event<EventOpenRadialMenuScreen>
	{
		public static EventOpenRadialMenuScreen Create()
		{
			return Event.GetFromPool<EventOpenRadialMenuScreen>();
		}
	}
}
