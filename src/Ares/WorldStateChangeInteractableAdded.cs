/*
 * Reports an interactable added at a world position with a fixed-point rotation and its
 * InteractableData. The handle and position go to the entity-added base.
 */
using FixedPointy;
using LansaLix.Ares.SharedSOs;

namespace LansaLix.Ares
{
    public sealed class WorldStateChangeInteractableAdded : WorldStateChangeEntityAdded
    {
        public InteractableData InteractableData { get; private set; }
        /// <summary>
        /// Alias for the base EntityHandle, which the base constructor asserts is valid.
        /// </summary>
        public EntityHandle InteractableHandle => EntityHandle;
        public Fix Rotation { get; private set; } = Fix.Zero;

        public WorldStateChangeInteractableAdded(InteractableData setInteractableData, EntityHandle setInteractableHandle, FixVec2 setWorldPosition, Fix setRotation) : base(setInteractableHandle, setWorldPosition)
        {
            InteractableData = setInteractableData;
            Rotation = setRotation;
        }

        /// <summary>
        /// Prints the data's DebugName along with the handle, position and rotation.
        /// </summary>
        public override string ToString()
        {
            return $"{"WorldStateChangeInteractableAdded"}-InteractableHandle:{InteractableHandle}-InteractableData:{InteractableData.DebugName}-WorldPosition:{WorldPosition}-Rotation:{Rotation}";
        }
    }
}
