/*
 * Moves a unit straight to a fixed-point world position; the unit handle must be valid, and the
 * position is stored unchecked.
 */
using FixedPointy;

namespace LansaLix.Ares
{
    public sealed class WorldStateChangeTeleportUnit : WorldStateChange
    {
        public EntityHandle UnitHandle { get; private set; } = EntityHandle.InvalidEntity;
        public FixVec2 MoveToPosition { get; private set; } = FixVec2.Zero;

        public WorldStateChangeTeleportUnit(EntityHandle unitHandle, FixVec2 moveToPosition) :
            base()
        {
            Log.Assert(LogGroups.Gameplay, unitHandle.IsValid, "Expected unitHandle to be valid");

            UnitHandle = unitHandle;
            MoveToPosition = moveToPosition;
        }

        public override string ToString()
        {
            // Debug text shows the handle and the target position after the type name.
            return $"{nameof(WorldStateChangeTeleportUnit)}-UnitHandle-{UnitHandle}-MoveToPosition:{MoveToPosition}";
        }
    }
}
