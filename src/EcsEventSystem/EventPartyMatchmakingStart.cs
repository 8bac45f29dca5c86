using static LansaLix.PartySystem.State;

namespace LansaLix.EcsEventSystem
{
    /// <summary>
    /// Asks for matchmaking to begin. The plural property names suggest each value may combine
    /// several pools or sizes; the shown code only requires that neither is Invalid.
    /// </summary>
    public sealed class EventPartyMatchmakingStart : Event<EventPartyMatchmakingStart>
    {
        public PartySystem.State.MatchmakingPool MatchmakingPools { get; set; }
        public PartySystem.State.MatchmakingPartySize MatchmakingPartySizes { get; set; }


        public static EventPartyMatchmakingStart Create(MatchmakingPool matchmakingPools, MatchmakingPartySize matchmakingPartySizes)
        {
            // Invalid is the only value rejected here. Any other pool or size value passes these
            // checks unchanged.
            Log.Assert(LogGroups.Gameplay, matchmakingPools != MatchmakingPool.Invalid, "Expected pool to be populated", LogOptions.None, "Create", "C:\\jenkins\\workspace\\LansaLix_artemis_production\\ArtemisClientUnity\\Assets\\Scripts\\Game\\Events\\Party\\EventPartyMatchmakingStart.cs", 12);
            Log.Assert(LogGroups.Gameplay, matchmakingPartySizes != MatchmakingPartySize.Invalid, "Expected party sizes to be populated", LogOptions.None, "Create", "C:\\jenkins\\workspace\\LansaLix_artemis_production\\ArtemisClientUnity\\Assets\\Scripts\\Game\\Events\\Party\\EventPartyMatchmakingStart.cs", 13);

            // Both fields are overwritten, so a reused instance never keeps an earlier pool or
            // size.
            EventPartyMatchmakingStart evt = Event.GetFromPool<EventPartyMatchmakingStart>();
            evt.MatchmakingPools = matchmakingPools;
            evt.MatchmakingPartySizes = matchmakingPartySizes;
            return evt;
        }
    }
}
