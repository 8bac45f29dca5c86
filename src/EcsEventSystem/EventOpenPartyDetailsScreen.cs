/*
 * Open-party-details event without data; Create returns a pooled instance.
 */
namespace LansaLix.EcsEventSystem
{
	public sealed class EventOpenPartyDetailsScreen : Event<EventOpenPartyDetailsScreen>
	{
		public static EventOpenPartyDetailsScreen Create()
		{
			return Event.GetFromPool<EventOpenPartyDetailsScreen>();
		}
	}
}
