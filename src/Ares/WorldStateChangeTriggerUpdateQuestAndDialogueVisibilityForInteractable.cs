/*
 * Signals that the quest and dialogue visibility of an interactable should be updated for one
 * player unit. It holds only the two handles, each checked for validity and then stored read-only.
 */
namespace LansaLix.Ares
{
    public sealed class WorldStateChangeTriggerUpdateQuestAndDialogueVisibilityForInteractable : WorldStateChange
    {
        public WorldStateChangeTriggerUpdateQuestAndDialogueVisibilityForInteractable(EntityHandle interactableHandle, EntityHandle playerUnitHandle)
        {
            Log.Assert(LogGroups.Gameplay, interactableHandle.IsValid, "Expected interactableHandle to be valid");
            Log.Assert(LogGroups.Gameplay, playerUnitHandle.IsValid, "Expected playerUnitHandle to be valid");

            InteractableHandle = interactableHandle;
            PlayerUnitHandle = playerUnitHandle;
        }

        /// <summary>
        /// The single constructor always overwrites these InvalidEntity defaults, so they never
        /// show on a constructed instance.
        /// </summary>
        public EntityHandle InteractableHandle { get; private set; } = EntityHandle.InvalidEntity;
        public EntityHandle PlayerUnitHandle { get; private set; } = EntityHandle.InvalidEntity;

        public override string ToString() {
            return $"{nameof(WorldStateChangeTriggerUpdateQuestAndDialogueVisibilityForInteractable)}-InteractableHandle:{InteractableHandle}-PlayerUnitHandle:{PlayerUnitHandle}";
        }
    }
}
