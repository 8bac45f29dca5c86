/*
 * Defines the chat events: two incoming-message events that share a generic base holding a
 * ChatMessageIncoming and its filter type, and one outgoing event holding a mode and text. Each
 * Create asserts its inputs, fetches an instance through Event.GetFromPool and writes every field.
 * The base's protected fields are filled only by the derived Create methods. The two incoming
 * types differ in how they validate the message, and only the local one reports its own pool size.
 */
using static LansaLix.Ares.Networking.WebSocketMessage;
using LansaLix.Ares;

namespace LansaLix.EcsEventSystem
{
    /// <summary>
    /// T must be an Event&lt;T&gt; that implements IChatMessageBase and has a parameterless
    /// constructor; each derived class passes itself as T.
    /// </summary>
    public abstract class EventChatMessageBase<T> : Event<T> where T : Event<T>, IChatMessageBase, new()
    {
        /// <summary>
        /// Protected so the derived Create methods can assign it directly; outside code can only
        /// read it through GetMessage.
        /// </summary>
        protected ChatMessageIncoming _chatMessage;
        protected ChatSystemFilterType _chatSystemFilterType;
        
        public ChatMessageIncoming GetMessage() => _chatMessage;
        public ChatSystemFilterType GetChatSystemFilterType() => _chatSystemFilterType;
    }
    
    public sealed class EventReceiveChatMessage : EventChatMessageBase<EventReceiveChatMessage>, IChatMessageBase
    {
        /// <summary>
        /// The filter type defaults to AlwaysOn when omitted; a filter value of zero trips the
        /// second assert, so zero is treated as unset.
        /// </summary>
        public static EventReceiveChatMessage Create(ChatMessageIncoming chatMessage, ChatSystemFilterType chatSystemFilterType = ChatSystemFilterType.AlwaysOn)
        {
            // Relies on the message's own IsValid check, unlike the local variant below, which
            // asserts individual fields.
            Log.Assert(LogGroups.Gameplay, chatMessage.IsValid(), "Expected chatMessage to be valid", LogOptions.None, "Create", "C:\\jenkins\\workspace\\LansaLix_artemis_production\\ArtemisClientUnity\\Assets\\Scripts\\Game\\Events\\UI\\EventChatMessage.cs", 26);
            Log.Assert(LogGroups.Gameplay, chatSystemFilterType != 0, "Expected chatSystemFilterType to be valid", LogOptions.None, "Create", "C:\\jenkins\\workspace\\LansaLix_artemis_production\\ArtemisClientUnity\\Assets\\Scripts\\Game\\Events\\UI\\EventChatMessage.cs", 27);

            EventReceiveChatMessage evt = Event.GetFromPool<EventReceiveChatMessage>();
            evt._chatMessage = chatMessage;
            evt._chatSystemFilterType = chatSystemFilterType;
            return evt;
        }
    }

    public sealed class EventReceiveLocalChatMessage : EventChatMessageBase<EventReceiveLocalChatMessage>, IChatMessageBase
    {
        /// <summary>
        /// Overrides the base implementation to report 100 as the expected maximum pool size for
        /// this event type.
        /// </summary>
        public override int GetGenericPoolMaxExpectedSize()
        {
            return 100;
        }
		
		public static EventReceiveLocalChatMessage Create(ChatMessageIncoming chatMessage, ChatSystemFilterType chatSystemFilterType = ChatSystemFilterType.AlwaysOn)
        {
            // Checks the fields one by one instead of calling IsValid: messageType must be
            // non-empty, and the message needs either plain text or a valid locMessage, so a
            // message with empty text but a valid locMessage passes.
            Log.Assert(LogGroups.Gameplay, !string.IsNullOrEmpty(chatMessage.messageType), "Expected chatMessage.MessageType to be valid", LogOptions.None, "Create", "C:\\jenkins\\workspace\\LansaLix_artemis_production\\ArtemisClientUnity\\Assets\\Scripts\\Game\\Events\\UI\\EventChatMessage.cs", 42);
            Log.Assert(LogGroups.Gameplay, !string.IsNullOrEmpty(chatMessage.message) || chatMessage.locMessage.IsValid(), "Expected chatMessage.Message to be valid", LogOptions.None, "Create", "C:\\jenkins\\workspace\\LansaLix_artemis_production\\ArtemisClientUnity\\Assets\\Scripts\\Game\\Events\\UI\\EventChatMessage.cs", 43);
            // mode is a string here and is compared with the name of ChatMode.None; any other
            // string, including an empty one, passes this check.
            Log.Assert(LogGroups.Gameplay, chatMessage.mode != ChatMode.None.ToString(), "Expected chatMessage.Mode to be valid", LogOptions.None, "Create", "C:\\jenkins\\workspace\\LansaLix_artemis_production\\ArtemisClientUnity\\Assets\\Scripts\\Game\\Events\\UI\\EventChatMessage.cs", 44);
            Log.Assert(LogGroups.Gameplay, chatSystemFilterType != 0, "Expected chatSystemFilterType to be valid", LogOptions.None, "Create", "C:\\jenkins\\workspace\\LansaLix_artemis_production\\ArtemisClientUnity\\Assets\\Scripts\\Game\\Events\\UI\\EventChatMessage.cs", 45);
            
            EventReceiveLocalChatMessage evt = Event.GetFromPool<EventReceiveLocalChatMessage>();
            evt._chatMessage = chatMessage;
            evt._chatSystemFilterType = chatSystemFilterType;
            return evt;
        }
    }
    public sealed class EventSendChatMessage : Event<EventSendChatMessage>
    {
        public string Text { get; private set; } = string.Empty;
        public ChatMode Mode { get; private set; }

        public static EventSendChatMessage Create(ChatMode mode, string text)
        {
            // IsNullOrWhiteSpace also rejects text made only of spaces, which IsNullOrEmpty would
            // allow.
            Log.Assert(LogGroups.Gameplay, mode != ChatMode.None, "Expected mode to be valid", LogOptions.None, "Create", "C:\\jenkins\\workspace\\LansaLix_artemis_production\\ArtemisClientUnity\\Assets\\Scripts\\Game\\Events\\UI\\EventChatMessage.cs", 60);
            Log.Assert(LogGroups.Gameplay, !string.IsNullOrWhiteSpace(text), "Expected text to be valid", LogOptions.None, "Create", "C:\\jenkins\\workspace\\LansaLix_artemis_production\\ArtemisClientUnity\\Assets\\Scripts\\Game\\Events\\UI\\EventChatMessage.cs", 61);

            EventSendChatMessage evt = Event.GetFromPool<EventSendChatMessage>();
            evt.Mode = mode;
            evt.Text = text;
            return evt;
        }

        /// <summary>
        /// Joins the type name, the mode and the text with hyphens; for example, the text "hi"
        /// gives EventSendChatMessage-&lt;mode name&gt;-hi.
        /// </summary>
        public override string ToString()
        {
            return $"{nameof(EventSendChatMessage)}-{Mode}-{Text}";
        }
    }
}
