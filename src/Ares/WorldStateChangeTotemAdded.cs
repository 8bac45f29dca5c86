/*
 * Announces a totem entity added to the world, with its data, its combat zone handle and its
 * rotation. The handle and world position go to the WorldStateChangeEntityAdded base, and
 * TotemHandle just reads the inherited EntityHandle. No values are asserted in this class.
 */
using LansaLix.Ares.SharedSOs;

namespace LansaLix.Ares
{
    public sealed class WorldStateChangeTotemAdded : WorldStateChangeEntityAdded
    {
        /// <summary>
        /// An alias of the base EntityHandle, so the two can never differ.
        /// </summary>
        public EntityHandle TotemHandle => EntityHandle;
        public TotemData TotemData { get; private set; }
        public EntityHandle CombatZoneHandle { get; private set; } = EntityHandle.InvalidEntity;
        public FixedPointy.Fix Rotation { get; private set; } = FixedPointy.Fix.Zero;

        public WorldStateChangeTotemAdded(
            TotemData setTotemData,
            EntityHandle setTotemHandle,
            EntityHandle setCombatZoneHandle,
            FixedPointy.FixVec2 setWorldPosition,
            FixedPointy.Fix setRotation) : base(setTotemHandle, setWorldPosition)
        {
            TotemData = setTotemData;
            CombatZoneHandle = setCombatZoneHandle;
            Rotation = setRotation;
        }

        public override string ToString()
        {
            return $"{nameof(WorldStateChangeTotemAdded)}-TotemHandle:{TotemHandle}-TotemData:{TotemData.DebugName}-CombatZoneHandle:{CombatZoneHandle}-WorldPosition:{WorldPosition}-Rotation:{Rotation}";
        }
    }
}
