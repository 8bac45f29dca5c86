/*
 * Defines an event holding a match id, a matchmaking pool and a party id, with the same shape and
 * checks as EventPartyMatchmakingMatchConfirmed. Create validates all three values and then
 * assigns them to an instance fetched from Event.GetFromPool.
 */
using static LansaLix.PartySystem.State;

namespace LansaLix.EcsEventSystem
{
    public sealed class EventPartyMatchmakingMatchFound : Event<EventPartyMatchmakingMatchFound>
    {
        /// <summary>
        /// Only MatchId has a private setter; Pool and PartyId are publicly settable, so code
        /// holding the event can change them after Create. MatchId and PartyId default to "", which
        /// the asserts treat as unpopulated.
        /// </summary>
        public string MatchId { get; private set; } = "";
        public MatchmakingPool Pool { get; set; }
        public string PartyId { get; set; } = "";

        public static EventPartyMatchmakingMatchFound Create(string matchId, MatchmakingPool pool, string partyId)
        {
            // An empty match id, a pool of Invalid or an empty party id each trigger a gameplay
            // assert. Creation still goes ahead afterwards.
            Log.Assert(LogGroups.Gameplay, !string.IsNullOrEmpty(matchId), "Expected matchId to be populated", LogOptions.None, "Create", "C:\\jenkins\\workspace\\LansaLix_artemis_production\\ArtemisClientUnity\\Assets\\Scripts\\Game\\Events\\Party\\EventPartyMatchmakingMatchFound.cs", 13);
            Log.Assert(LogGroups.Gameplay, pool != MatchmakingPool.Invalid, "Expected pool to be populated", LogOptions.None, "Create", "C:\\jenkins\\workspace\\LansaLix_artemis_production\\ArtemisClientUnity\\Assets\\Scripts\\Game\\Events\\Party\\EventPartyMatchmakingMatchFound.cs", 14);
            Log.Assert(LogGroups.Gameplay, !string.IsNullOrEmpty(partyId), "Expected partyId to be populated", LogOptions.None, "Create", "C:\\jenkins\\workspace\\LansaLix_artemis_production\\ArtemisClientUnity\\Assets\\Scripts\\Game\\Events\\Party\\EventPartyMatchmakingMatchFound.cs", 15);

            // The instance is fetched after the asserts, and all three properties are overwritten,
            // so none of its previous values are kept.
            EventPartyMatchmakingMatchFound evt = Event.GetFromPool<EventPartyMatchmakingMatchFound>();
            evt.MatchId = matchId;
            evt.Pool = pool;
            evt.PartyId = partyId;
            return evt;
        }
    }
}
