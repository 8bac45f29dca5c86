/*
 * Concrete removal change for interactables. It adds only its own ToString label to the base
 * handle check and prediction matching.
 */
namespace LansaLix.Ares
{
    public sealed class WorldStateChangeInteractableRemoved : WorldStateChangeEntityRemoved
    {
        public WorldStateChangeInteractableRemoved(EntityHandle entityHandle) : base(entityHandle)
        {
        }

        public override string ToString()
        {
            return $"{"WorldStateChangeInteractableRemoved"}-EntityHandle:{EntityHandle}";
        }
    }
}
