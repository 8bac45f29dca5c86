/*
 * Pooled event describing an outgoing party invite: a target player id and how the party is being
 * formed. Create asserts that both are present before it fills a pooled instance.
 */
using LansaLix;
using LansaLix.Ares;
using LansaLix.EcsEventSystem;

namespace LansaLix.EcsEventSystem
{
    public sealed class EventPartyInviteSend : Event<EventPartyInviteSend>
    {
        public string PlayerId { get; private set; } = "";

        /// <summary>
        /// Unlike PlayerId, this property has a public setter, so callers can change the formed
        /// method after Create has run.
        /// </summary>
        public PartySystem.State.PartyFormedMethod FormedMethod { get; set; }
        public static EventPartyInviteSend Create(string playerId, PartySystem.State.PartyFormedMethod formedMethod)
        {
            // This assertion fails on both null and empty ids.
            Log.Assert(LogGroups.Gameplay, !string.IsNullOrEmpty(playerId), "Expected playerId to be valid");
            // None is rejected here by assertion only, under the GameBoard group, not Gameplay.
            Log.Assert(LogGroups.GameBoard, formedMethod != PartySystem.State.PartyFormedMethod.None, "Expected inviteMethod to valid");
            var inst = GetFromPool<EventPartyInviteSend>();
            inst.PlayerId = playerId;
            inst.FormedMethod = formedMethod;
            return inst;

        }
    }
}
