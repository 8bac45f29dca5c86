/*
 * Requests that a player be blocked, carrying their display name and id. Create asserts both are
 * non-empty before filling an instance from GetFromPool.
 */
namespace LansaLix.EcsEventSystem
{
    public class EventBlockPlayer : Event<EventBlockPlayer>
    {
        public string PlayerDisplayName { get; private set; } = "";
        public string PlayerId { get; private set; } = "";

        public static EventBlockPlayer Create(string playerDisplayName, string playerId)
        {
            // IsNullOrEmpty lets a whitespace-only name such as " " through, unlike the asset
            // event's IsNullOrWhiteSpace check.
            Log.Assert(LogGroups.Gameplay, !string.IsNullOrEmpty(playerDisplayName),
                "Expected playerDisplayName to be valid");
            Log.Assert(LogGroups.Gameplay, !string.IsNullOrEmpty(playerId), "Expected playerId to be valid");

            var result = GetFromPool<EventBlockPlayer>();
            result.PlayerDisplayName = playerDisplayName;
            result.PlayerId = playerId;
            return result;
        }
    }
}
