/*
 * Pooled event holding one incoming party invite web socket message. Create checks it with IsValid
 * through an assertion, then stores it as given.
 */
using LansaLix;
using LansaLix.Ares.Networking;
using LansaLix.EcsEventSystem;

namespace LansaLix.EcsEventSystem
{
    public sealed class EventPartyInvite : Event<EventPartyInvite>
    {
        private WebSocketMessage.PartyInviteIncoming _partyInvite;
        /// <summary>
        /// Read access goes through this method rather than a property, and the backing field is
        /// written only in Create.
        /// </summary>
        public WebSocketMessage.PartyInviteIncoming GetPartyInvite()
        {
            return _partyInvite;
        }
        public static EventPartyInvite Create(WebSocketMessage.PartyInviteIncoming partyInvite)
        {
            Log.Assert(LogGroups.Gameplay, partyInvite.IsValid(), "Expected partyInvite to be valid");
            var inst = GetFromPool<EventPartyInvite>();
            inst._partyInvite = partyInvite;
            return inst;
        }
    }
}
