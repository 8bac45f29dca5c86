/*
 * No payload: Create only fetches an instance of this event type from the pool.
 */
namespace LansaLix.EcsEventSystem
{
    public sealed class EventCloseCodeRedeemScreen : Event<EventCloseCodeRedeemScreen>
    {
        public static EventCloseCodeRedeemScreen Create()
        {
            return GetFromPool<EventCloseCodeRedeemScreen>();
        }
    }
}
