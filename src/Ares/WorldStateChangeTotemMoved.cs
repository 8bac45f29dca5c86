/*
 * Records a totem moving and carries both its new and its previous fixed-point world positions, so
 * a consumer has both ends of the move; only the handle is asserted.
 */
using FixedPointy;

namespace LansaLix.Ares
{
    public sealed class WorldStateChangeTotemMoved : WorldStateChange
    {
        public EntityHandle TotemHandle { get; private set; } = EntityHandle.InvalidEntity;
        public FixVec2 NewWorldPosition { get; private set; } = FixVec2.Zero;
        public FixVec2 PreviousWorldPosition {  get; private set; } = FixVec2.Zero;

        /// <summary>
        /// Argument order puts the new position before the previous one, so swapping them silently
        /// reverses the move.
        /// </summary>
        public WorldStateChangeTotemMoved(
            EntityHandle setTotemHandle,
            FixVec2 setNewWorldPosition,
            FixVec2 setPreviousWorldPosition)
        {
            Log.Assert(LogGroups.Gameplay, setTotemHandle.IsValid, "Expected setTotemHandle to be valid");

            TotemHandle = setTotemHandle;
            NewWorldPosition = setNewWorldPosition;
            PreviousWorldPosition = setPreviousWorldPosition;
        }

        public override string ToString()
        {
            // Debug text shows the new position first, then the previous one.
            return $"{nameof(WorldStateChangeTotemMoved)}-TotemHandle:{TotemHandle}-NewWorldPosition:{NewWorldPosition}-PreviousWorldPosition:{PreviousWorldPosition}";
        }
    }
}
