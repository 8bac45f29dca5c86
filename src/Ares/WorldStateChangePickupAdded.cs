/*
 * Describes a pickup being added to the world. It builds on the generic entity-added change, which
 * receives the handle and world position. On top of that it stores the pickup data, the combat
 * zone it belongs to and a fixed-point rotation.
 */
using FixedPointy;
using LansaLix.Ares.SharedSOs;

namespace LansaLix.Ares
{
    public sealed class WorldStateChangePickupAdded : WorldStateChangeEntityAdded
    {
        /// <summary>
        /// An alias of the base EntityHandle, not a separate value.
        /// </summary>
        public EntityHandle PickupHandle => EntityHandle;
        public EntityHandle CombatZoneHandle { get; private set; } = EntityHandle.InvalidEntity;

        public PickupData PickupData { get; private set; }
        public Fix Rotation { get; private set; } = Fix.Zero;

        /// <summary>
        /// The pickup handle and position go to the base constructor; nothing here is asserted.
        /// </summary>
        public WorldStateChangePickupAdded(PickupData setPickupData, EntityHandle setPickupHandle, EntityHandle setCombatZoneHandle, FixVec2 setWorldPosition, Fix setRotation) : base(setPickupHandle, setWorldPosition)
        {
            PickupData = setPickupData;
            CombatZoneHandle = setCombatZoneHandle;
            Rotation = setRotation;
        }

        public override string ToString()
        {
            // Reads PickupData.DebugName, so PickupData must be non-null when this is called.
            return $"{nameof(WorldStateChangePickupAdded)}-PickupHandle:{PickupHandle}-PickupData:{PickupData.DebugName}-CombatZoneHandle:{CombatZoneHandle}-WorldPosition:{WorldPosition}-Rotation:{Rotation}";
        }
    }
}
