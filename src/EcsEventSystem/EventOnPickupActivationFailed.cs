/*
 * Carries a non-empty failure message for a pickup activation. Create asserts the message under
 * the Messaging log group before storing it in an instance from Event.GetFromPool.
 */
namespace LansaLix.EcsEventSystem
{
    public class EventOnPickupActivationFailed : Event<EventOnPickupActivationFailed>
    {
        public string Message { get; private set; } = string.Empty;

        public static EventOnPickupActivationFailed Create(string message)
        {
            Log.Assert(LogGroups.Messaging, !string.IsNullOrEmpty(message), "Expected message to be valid");
            EventOnPickupActivationFailed msg = Event.GetFromPool<EventOnPickupActivationFailed>();
            msg.Message = message;
            return msg;
        }
    }
}
