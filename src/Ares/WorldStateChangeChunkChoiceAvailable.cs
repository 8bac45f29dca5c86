/*
 * Marks one interactable as offering a chunk choice, holding its handle in a public mutable field.
 * ToString labels the field InteractableHandle.
 */
namespace LansaLix.Ares {
    public sealed class WorldStateChangeChunkChoiceAvailable : WorldStateChange {
        public EntityHandle interactableHandle;

        public WorldStateChangeChunkChoiceAvailable( EntityHandle setInteractableHandle ) {
            interactableHandle = setInteractableHandle;
        }

        public override string ToString() {
            return $"{nameof(WorldStateChangeChunkChoiceAvailable)}-InteractableHandle:{interactableHandle}";
        }
    }
}
