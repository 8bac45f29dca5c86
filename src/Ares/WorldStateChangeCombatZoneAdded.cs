/*
 * Extends the entity-added change, whose base takes the handle and world position, with two
 * fixed-point radii and a ring type for a combat zone.
 */
using FixedPointy;

namespace LansaLix.Ares
{
    public sealed class WorldStateChangeCombatZoneAdded : WorldStateChangeEntityAdded
    {
        public Fix TriggerRadius { get; private set; } = Fix.Zero;
        public Fix FenceRadius { get; private set; } = Fix.Zero;
        public CombatZoneRingType CombatZoneRingType { get; private set; }

        public WorldStateChangeCombatZoneAdded(EntityHandle entityHandle, FixVec2 worldPosition, Fix triggerRadius, Fix fenceRadius, CombatZoneRingType setCombatZoneRingType) 
            : base (entityHandle, worldPosition)
        {
            // Both radii must be strictly greater than zero, so the Fix.Zero defaults would fail
            // these checks; the ring type is not validated.
            Log.Assert(LogGroups.Gameplay, (triggerRadius > Fix.Zero), "Expected triggerRadius to be valid");
            Log.Assert(LogGroups.Gameplay, (fenceRadius > Fix.Zero), "Expected fenceRadius to be valid");

            TriggerRadius = triggerRadius;
            FenceRadius = fenceRadius;
            CombatZoneRingType = setCombatZoneRingType;
        }
    }
}
