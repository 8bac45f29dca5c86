/*
 * Reports that a unit was moved to a new center position in fixed-point 2D coordinates, with a
 * ToString that prints both values.
 */
using FixedPointy;

namespace LansaLix.Ares
{
    public sealed class WorldStateChangeCombatPlayerRecentered : WorldStateChange
    {
        public EntityHandle UnitHandle { get; private set; } = EntityHandle.InvalidEntity;
        /// <summary>
        /// The FixVec2.Zero initializer is always replaced, since the only constructor assigns the
        /// position.
        /// </summary>
        public FixVec2 CenterPosition { get; private set; } = FixVec2.Zero;

        public WorldStateChangeCombatPlayerRecentered(EntityHandle unitHandle, FixVec2 centerPosition)
        {
            // Only the handle is checked; any position, including the origin, is accepted.
            Log.Assert(LogGroups.Gameplay, unitHandle.IsValid, "Expected unitHandle to be valid");

            UnitHandle = unitHandle;
            CenterPosition = centerPosition;
        }

        public override string ToString()
        {
            return $"{nameof(WorldStateChangeCombatPlayerRecentered)}-UnitHandle:{UnitHandle}-CenterPosition:{CenterPosition}";
        }
    }
}
