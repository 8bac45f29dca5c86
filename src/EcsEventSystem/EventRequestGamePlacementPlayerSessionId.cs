/*
 * Requests placement for a player session id, with an optional character id.
 */
namespace LansaLix.EcsEventSystem
{
    public sealed class EventRequestGamePlacementPlayerSessionId : Event<EventRequestGamePlacementPlayerSessionId>
    {
		public string PlayerSessionId { get; private set; } = string.Empty;
        public string CharacterId { get; private set; } = string.Empty;

        public static EventRequestGamePlacementPlayerSessionId Create(string playerSessionId, string characterId = "")
        {
            // Only the session id is asserted; the character id defaults to an empty string and is
            // stored as given, even when empty.
            Log.Assert(LogGroups.Gameplay, !string.IsNullOrWhiteSpace(playerSessionId), "Expected playerSessionId to be valid");
            EventRequestGamePlacementPlayerSessionId evt = Event.GetFromPool<EventRequestGamePlacementPlayerSessionId>();
            evt.PlayerSessionId = playerSessionId;
            evt.CharacterId = characterId;
            return evt;
        }
    }
}
