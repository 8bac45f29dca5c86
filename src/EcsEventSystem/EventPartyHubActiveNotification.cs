/*
 * Pooled event holding one incoming party hub active web socket message. Create checks the message
 * with IsValid through an assertion before storing it.
 */
using LansaLix.Ares.Networking;
using LansaLix.EcsEventSystem;

namespace LansaLix.EcsEventSystem
{
    public class EventPartyHubActiveNotification : Event<EventPartyHubActiveNotification>
    {
        /// <summary>
        /// The private setter leaves Create as the only place in this class that assigns the
        /// message.
        /// </summary>
        public WebSocketMessage.PartyHubActiveIncoming PartyHubActive{get; private set; }
        public static EventPartyHubActiveNotification Create(WebSocketMessage.PartyHubActiveIncoming partyHubActive)
        {
            Log.Assert(LogGroups.Gameplay, partyHubActive.IsValid(), "Expected partyHubActive to be valid");
            // The asserted message is then stored as given, with no further check or conversion.
            var inst = GetFromPool<EventPartyHubActiveNotification>();
            inst.PartyHubActive = partyHubActive;
            return inst;
        }
    }
}
