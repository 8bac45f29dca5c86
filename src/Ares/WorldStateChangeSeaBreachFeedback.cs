/*
 * Carries a feedback message for a player about a sea breach interactable, named by a message key
 * rather than finished text. The constructor asserts that both handles are valid and that the key
 * is set, then stores all three values.
 */
namespace LansaLix.Ares
{
    public sealed class WorldStateChangeSeaBreachFeedback : WorldStateChange
    {
        public EntityHandle PlayerHandle { get; private set; } = EntityHandle.InvalidEntity;
        public EntityHandle InteractableHandle { get; private set; } = EntityHandle.InvalidEntity;
        public string MessageKey { get; private set; } = string.Empty;

        public WorldStateChangeSeaBreachFeedback(
            EntityHandle playerHandle,
            EntityHandle interactableHandle,
            string messageKey)
        {
            Log.Assert(LogGroups.Gameplay, playerHandle.IsValid, "Expected playerHandle to be valid.");
            Log.Assert(LogGroups.Gameplay, interactableHandle.IsValid, "Expected interactableHandle to be valid.");
            // A null key and an empty key both fail this check.
            Log.Assert(LogGroups.Gameplay, !string.IsNullOrEmpty(messageKey), "Expected message key to be valid.");

            PlayerHandle = playerHandle;
            InteractableHandle = interactableHandle;
            MessageKey = messageKey;
        }
    }
}
