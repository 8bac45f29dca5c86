/*
 * Holds a request, raised by a player unit at an interactable, to switch to a world state given by
 * name. The constructor checks both handles and checks that the name is neither null nor empty,
 * then stores the three values read-only.
 */
namespace LansaLix.Ares
{
    public sealed class WorldStateChangeTriggerSetWorldStateForInteractable : WorldStateChange
    {
        public WorldStateChangeTriggerSetWorldStateForInteractable(EntityHandle interactableHandle, EntityHandle playerUnitHandle, string newWorldStateName)
        {
            Log.Assert(LogGroups.Gameplay, interactableHandle.IsValid, "Expected interactableHandle to be valid");
            Log.Assert(LogGroups.Gameplay, playerUnitHandle.IsValid, "Expected playerUnitHandle to be valid");
            Log.Assert(LogGroups.Gameplay, !string.IsNullOrEmpty(newWorldStateName), "Expected newWorldStateName to be valid");

            InteractableHandle = interactableHandle;
            PlayerUnitHandle = playerUnitHandle;
            NewWorldStateName = newWorldStateName;
        }

        public EntityHandle InteractableHandle { get; private set; } = EntityHandle.InvalidEntity;
        public EntityHandle PlayerUnitHandle { get; private set; } = EntityHandle.InvalidEntity;
        /// <summary>
        /// The constructor always overwrites the string.Empty initializer, assigning
        /// newWorldStateName exactly as the caller passed it.
        /// </summary>
        public string NewWorldStateName { get; private set; } = string.Empty;

        public override string ToString()
        {
            return $"{nameof(WorldStateChangeTriggerSetWorldStateForInteractable)}-InteractableHandle:{InteractableHandle}-PlayerUnitHandle:{PlayerUnitHandle}-NewWorldStateName:{NewWorldStateName}";
        }
    }
}
