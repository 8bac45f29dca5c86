/*
 * Reports the boolean result of a success roll that a player performed on an interactable.
 */
namespace LansaLix.Ares
{
    public class WorldStateChangeInteractableRollForSuccessPerformed : WorldStateChange
    {
        public EntityHandle PlayerHandle { get; private set; }
        public EntityHandle InteractableHandle { get; private set; }
        public bool Success { get; private set; }

        /// <summary>
        /// Neither handle is validated, so invalid handles pass through unchanged.
        /// </summary>
        public WorldStateChangeInteractableRollForSuccessPerformed(EntityHandle playerHandle, EntityHandle interactableHandle, bool success)
        {
            PlayerHandle = playerHandle;
            InteractableHandle = interactableHandle;
            Success = success;
        }
    }
}
