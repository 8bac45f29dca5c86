/*
 * Signals that the unlock visibility of an interactable should be updated for one player unit. It
 * carries just the two handles, each asserted valid before being stored read-only.
 */
namespace LansaLix.Ares
{
    public sealed class WorldStateChangeTriggerUpdateUnlockVisibilityForInteractable : WorldStateChange
    {
        public WorldStateChangeTriggerUpdateUnlockVisibilityForInteractable(EntityHandle interactableHandle, EntityHandle playerUnitHandle)
        {
            Log.Assert(LogGroups.Gameplay, interactableHandle.IsValid, "Expected interactableHandle to be valid");
            Log.Assert(LogGroups.Gameplay, playerUnitHandle.IsValid, "Expected playerUnitHandle to be valid");

            InteractableHandle = interactableHandle;
            PlayerUnitHandle = playerUnitHandle;
        }

        /// <summary>
        /// The InvalidEntity initializers are replaced by the constructor's arguments before any
        /// caller can read them.
        /// </summary>
        public EntityHandle InteractableHandle { get; private set; } = EntityHandle.InvalidEntity;
        public EntityHandle PlayerUnitHandle { get; private set; } = EntityHandle.InvalidEntity;

        public override string ToString() {
            return $"{nameof(WorldStateChangeTriggerUpdateUnlockVisibilityForInteractable)}-InteractableHandle:{InteractableHandle}-PlayerUnitHandle:{PlayerUnitHandle}";
        }
    }
}
