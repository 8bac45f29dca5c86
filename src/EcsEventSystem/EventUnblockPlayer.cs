/*
 * Pooled event carrying the display name and id of a player to unblock. Create asserts that both
 * strings are non-empty before assigning them, and it sets both on every call.
 */
using LansaLix.Ares;

namespace LansaLix.EcsEventSystem
{
    public class EventUnblockPlayer : Event<EventUnblockPlayer>
    {
        /// <summary>
        /// Both fields default to empty strings, so they are never null before Create runs.
        /// </summary>
        public string PlayerDisplayName { get; private set; } = "";
        public string PlayerId { get; private set; } = "";

        public static EventUnblockPlayer Create(string playerDisplayName, string playerId)
        {
            Log.Assert(
                LogGroups.Gameplay,
                !string.IsNullOrEmpty(playerDisplayName),
                "Expected playerDisplayName to be valid");

            Log.Assert(
                LogGroups.Gameplay,
                !string.IsNullOrEmpty(playerId),
                "Expected playerId to be valid");

            var eventObject = GetFromPool<EventUnblockPlayer>();
            eventObject.PlayerDisplayName = playerDisplayName;
            eventObject.PlayerId = playerId;
            return eventObject;
        }
    }
}
