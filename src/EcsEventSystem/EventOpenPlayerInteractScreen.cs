/*
 * Pooled event opening the player interaction screen for one player, identified by display name
 * and id, and noting whether it came from a chat context.
 */
using LansaLix.Ares;

namespace LansaLix.EcsEventSystem
{
	public sealed class EventOpenPlayerInteractScreen : Event<EventOpenPlayerInteractScreen>
	{
		public string PlayerDisplayName { get; private set; } = string.Empty;
		public string PlayerId { get; private set; } = string.Empty;
		public bool FromChatContext { get; private set; }

		public static EventOpenPlayerInteractScreen Create(string playerDisplayName, string playerId, bool fromChatContext)
		{
			// Both strings are asserted to be non-null and non-empty before the instance is taken
			// from the pool.
			Log.Assert(LogGroups.Gameplay, !string.IsNullOrEmpty(playerDisplayName), "Expected playerDisplayName to be valid");
			Log.Assert(LogGroups.Gameplay, !string.IsNullOrEmpty(playerId), "Expected playerId to be valid");

			EventOpenPlayerInteractScreen newEvent = Event.GetFromPool<EventOpenPlayerInteractScreen>();
			newEvent.PlayerDisplayName = playerDisplayName;
			newEvent.PlayerId = playerId;
			newEvent.FromChatContext = fromChatContext;
			return newEvent;
		}
	}
}
