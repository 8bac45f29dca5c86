/*
 * Pooled event reporting a canceled matchmaking match by its id and the pool it was in. Create
 * asserts that both are populated and then fills a pooled instance.
 */
using LansaLix;
using static LansaLix.PartySystem;
using static LansaLix.PartySystem.State;
using LansaLix.EcsEventSystem;

namespace LansaLix.EcsEventSystem
{
    public sealed class EventPartyMatchmakingMatchCanceled : Event<EventPartyMatchmakingMatchCanceled>
    {
        public string MatchId { get; private set; } = "";
        /// <summary>
        /// Pool has a public setter and MatchId does not, so only the pool can change after Create.
        /// </summary>
        public MatchmakingPool Pool { get; set; }
        public static EventPartyMatchmakingMatchCanceled Create(string matchId, MatchmakingPool pool)
        {
            // Invalid and empty ids are only asserted against, not blocked.
            Log.Assert(LogGroups.Gameplay, pool != MatchmakingPool.Invalid, "Expected pool to be populated");
            Log.Assert(LogGroups.Gameplay, !string.IsNullOrEmpty(matchId), "Expected matchId to be populated");
            // The order of the two assignments below does not matter, because both come from the
            // arguments.
            var inst = GetFromPool<EventPartyMatchmakingMatchCanceled>();
            inst.Pool = pool;
            inst.MatchId = matchId;
            return inst;
        }
    }
}
