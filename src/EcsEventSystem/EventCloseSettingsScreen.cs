/*
 * Close-settings event with no fields; Create returns an instance taken from the pool.
 */
namespace LansaLix.EcsEventSystem
{
	public sealed class EventCloseSettingsScreen : Event<EventCloseSettingsScreen>
	{
		public static EventCloseSettingsScreen Create()
		{
			return Event.GetFromPool<EventCloseSettingsScreen>();
		}
	}
}
