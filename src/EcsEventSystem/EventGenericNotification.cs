/*
 * Packs a message, an error flag and an entity handle into a pooled notification event.
 */
using LansaLix;
using LansaLix.Ares;

namespace LansaLix.EcsEventSystem
{
    /// <summary>
    /// Represents a generic notification from the game.
    /// </summary>
    public class EventGenericNotification : Event<EventGenericNotification>
    {
        public string Message { get; private set; }

        public bool IsError { get; private set; }

        public EntityHandle EntityHandle { get; private set; }

        public static EventGenericNotification Create(
            EntityHandle entityHandle,
            string message,
            bool isError)
        {
            // None of the arguments is checked, so an invalid handle or a null message reaches
            // listeners unchanged.
            EventGenericNotification eventGenericNotification = Event.GetFromPool<EventGenericNotification>();
            eventGenericNotification.Message = message;
            eventGenericNotification.IsError = isError;
            eventGenericNotification.EntityHandle = entityHandle;
            return eventGenericNotification;
        }

        public override string ToString()
        {
            // EntityHandle is not in the text, and a null Message formats as an empty segment, for
            // example "EventGenericNotification-Message: --IsError: True".
            return string.Format("{0}-Message: {1}--IsError: {2}", nameof(EventGenericNotification), Message, IsError);
        }
    }
}
