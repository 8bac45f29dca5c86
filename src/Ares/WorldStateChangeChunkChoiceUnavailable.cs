/*
 * Marks an interactable as no longer offering a chunk choice. The handle is a public mutable
 * field, set in the constructor and never checked.
 */
namespace LansaLix.Ares {
    public sealed class WorldStateChangeChunkChoiceUnavailable : WorldStateChange {
        public EntityHandle interactableHandle;

        public WorldStateChangeChunkChoiceUnavailable( EntityHandle setInteractableHandle ) {
            interactableHandle = setInteractableHandle;
        }

        public override string ToString() {
            return $"{nameof(WorldStateChangeChunkChoiceUnavailable)}-InteractableHandle:{interactableHandle}";
        }
    }
}
