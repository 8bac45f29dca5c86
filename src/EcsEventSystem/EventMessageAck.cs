/*
 * Acknowledges one message by its id string, delivered as a pooled event.
 */
using LansaLix;

namespace LansaLix.EcsEventSystem
{
    public class EventMessageAck : Event<EventMessageAck>
    {
        public string MessageId { get; private set; } = "";

        public static EventMessageAck Create(string messageId)
        {
            // IsNullOrEmpty lets a whitespace-only id through, unlike the whitespace check in
            // EventLoadScene.
            Log.Assert(LogGroups.Messaging, !string.IsNullOrEmpty(messageId), "Expected messageId to be valid");

            EventMessageAck ev = Event.GetFromPool<EventMessageAck>();
            ev.MessageId = messageId;
            return ev;
        }
    }
}
