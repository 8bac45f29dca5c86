/*
 * Payload-free open-party-invite event; Create fetches an instance from the pool.
 */
namespace LansaLix.EcsEventSystem
{
	public sealed class EventOpenPartyInviteScreen : Event<EventOpenPartyInviteScreen>
	{
		public static EventOpenPartyInviteScreen Create()
		{
			return Event.GetFromPool<EventOpenPartyInviteScreen>();
		}
	}
}
