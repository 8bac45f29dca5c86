/*
 * Carries a non-empty failure message for an interactable transition. Create asserts the message
 * under the Messaging log group before storing it in an instance from Event.GetFromPool.
 */
namespace LansaLix.EcsEventSystem
{
    public class EventOnInteractableTransitionFailed : Event<EventOnInteractableTransitionFailed>
    {
        public string Message { get; private set; } = string.Empty;

        public static EventOnInteractableTransitionFailed Create(string message)
        {
            Log.Assert(LogGroups.Messaging, !string.IsNullOrEmpty(message), "Expected message to be valid");
            EventOnInteractableTransitionFailed msg = Event.GetFromPool<EventOnInteractableTransitionFailed>();
            msg.Message = message;
            return msg;
        }
    }
}
