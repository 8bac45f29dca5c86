/*
 * Moves an interactable to a fixed-point position and rotation, with a flag that allows the move
 * to be interpolated. Only the handle is asserted; the position, rotation and flag are stored as
 * given.
 */
using FixedPointy;

namespace LansaLix.Ares
{
    public sealed class WorldStateChangeTeleportInteractable : WorldStateChange
    {
        public EntityHandle InteractableHandle { get; private set; } = EntityHandle.InvalidEntity;
        public FixVec2 MoveToPosition { get; private set; } = FixVec2.Zero;
        public Fix Rotation { get; private set; } = Fix.Zero;
        public bool AllowInterpolation { get; private set; }

        public WorldStateChangeTeleportInteractable(EntityHandle interactableHandle, FixVec2 moveToPosition, Fix rotation, bool allowInterpolation) :
            base()
        {
            Log.Assert(LogGroups.Gameplay, interactableHandle.IsValid, "Expected interactableHandle to be valid");
            
            InteractableHandle = interactableHandle;
            MoveToPosition = moveToPosition;
            Rotation = rotation;
            AllowInterpolation = allowInterpolation;
        }

        public override string ToString()
        {
            // Debug text covers the handle, position and rotation but not the interpolation flag.
            return $"{nameof(WorldStateChangeTeleportInteractable)}-InteractableHandle-{InteractableHandle}-MoveToPosition:{MoveToPosition}-Rotation{Rotation}";
        }
    }
}
