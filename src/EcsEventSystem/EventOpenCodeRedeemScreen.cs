/*
 * Payload-free open-code-redeem event; Create fetches it from the pool.
 */
namespace LansaLix.EcsEventSystem
{
	public sealed class EventOpenCodeRedeemScreen : Event<EventOpenCodeRedeemScreen>
	{
		public static EventOpenCodeRedeemScreen Create()
		{
			return Event.GetFromPool<EventOpenCodeRedeemScreen>();
		}
	}
}
