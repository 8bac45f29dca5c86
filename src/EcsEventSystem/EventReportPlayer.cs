/*
 * Asks for a player to be reported, carrying the player's display name and player id.
 */
namespace LansaLix.EcsEventSystem
{
    public class EventReportPlayer : Event<EventReportPlayer>
    {
        public string PlayerDisplayName { get; private set; } = "";
        public string PlayerId { get; private set; } = "";

        public static EventReportPlayer Create(string playerDisplayName, string playerId)
        {
            // Both strings are asserted non-empty, yet whitespace-only values still pass, unlike
            // the IsNullOrWhiteSpace checks in other creators.
            Log.Assert(LogGroups.Gameplay, !string.IsNullOrEmpty(playerDisplayName), "Expected playerDisplayName to be valid");
            Log.Assert(LogGroups.Gameplay, !string.IsNullOrEmpty(playerId), "Expected playerId to be valid");

            EventReportPlayer msg = Event.GetFromPool<EventReportPlayer>();
            msg.PlayerDisplayName = playerDisplayName;
            msg.PlayerId = playerId;
            return msg;
        }
    }
}
