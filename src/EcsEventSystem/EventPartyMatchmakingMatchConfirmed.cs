/*
 * Defines an event holding a match id, a matchmaking pool and a party id. Create asserts that each
 * one is populated; an empty or null string and MatchmakingPool.Invalid are the rejected values.
 * It then writes all three onto an instance fetched from Event.GetFromPool.
 */
using static LansaLix.PartySystem.State;

namespace LansaLix.EcsEventSystem
{
    public sealed class EventPartyMatchmakingMatchConfirmed : Event<EventPartyMatchmakingMatchConfirmed>
    {
        /// <summary>
        /// MatchId has a private setter, but Pool and PartyId have public setters, so those two can
        /// still change after Create returns.
        /// </summary>
        public string MatchId { get; private set; } = "";
        public MatchmakingPool Pool { get; set; }
        public string PartyId { get; set; } = "";

        public static EventPartyMatchmakingMatchConfirmed Create(string matchId, MatchmakingPool pool, string partyId)
        {
            // IsNullOrEmpty rejects both null and "", but a string of spaces passes this check.
            Log.Assert(LogGroups.Gameplay, !string.IsNullOrEmpty(matchId), "Expected matchId to be populated", LogOptions.None, "Create", "C:\\jenkins\\workspace\\LansaLix_artemis_production\\ArtemisClientUnity\\Assets\\Scripts\\Game\\Events\\Party\\EventPartyMatchmakingMatchConfirmed.cs", 13);
            Log.Assert(LogGroups.Gameplay, pool != MatchmakingPool.Invalid, "Expected pool to be populated", LogOptions.None, "Create", "C:\\jenkins\\workspace\\LansaLix_artemis_production\\ArtemisClientUnity\\Assets\\Scripts\\Game\\Events\\Party\\EventPartyMatchmakingMatchConfirmed.cs", 14);
            Log.Assert(LogGroups.Gameplay, !string.IsNullOrEmpty(partyId), "Expected partyId to be populated", LogOptions.None, "Create", "C:\\jenkins\\workspace\\LansaLix_artemis_production\\ArtemisClientUnity\\Assets\\Scripts\\Game\\Events\\Party\\EventPartyMatchmakingMatchConfirmed.cs", 15);

            EventPartyMatchmakingMatchConfirmed evt = Event.GetFromPool<EventPartyMatchmakingMatchConfirmed>();
            evt.MatchId = matchId;
            evt.Pool = pool;
            evt.PartyId = partyId;
            return evt;
        }
    }
}
