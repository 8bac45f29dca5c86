/*
 * Open-settings event with no fields; Create hands back an instance from the pool.
 */
namespace LansaLix.EcsEventSystem
{
	public sealed class EventOpenSettingsScreen : Event<EventOpenSettingsScreen>
	{
		public static EventOpenSettingsScreen Create()
		{
			return Event.GetFromPool<EventOpenSettingsScreen>();
		}
	}
}
