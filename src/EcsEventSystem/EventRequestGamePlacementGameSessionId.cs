/*
 * Requests placement into a known game session by its id, optionally as a party move.
 */
namespace LansaLix.EcsEventSystem
{
    public sealed class EventRequestGamePlacementGameSessionId : Event<EventRequestGamePlacementGameSessionId>
    {
        public string GameSessionId { get; private set; } = string.Empty;
        public bool IsPartyMove { get; set; }

        public static EventRequestGamePlacementGameSessionId Create(string gameSessionId, bool isPartyMove = false)
        {
            // The id must contain non-whitespace text, while IsPartyMove keeps a public setter and
            // can change after Create.
            Log.Assert(LogGroups.Gameplay, !string.IsNullOrWhiteSpace(gameSessionId), "Expected gameSessionId to be valid");
            EventRequestGamePlacementGameSessionId evt = Event.GetFromPool<EventRequestGamePlacementGameSessionId>();
            evt.GameSessionId = gameSessionId;
            evt.IsPartyMove = isPartyMove;
            return evt;
        }
    }
}
