/*
 * Records that a totem aura was removed, naming the totem, the unit that owns the totem, and the
 * aura data. Both handles must be valid. The aura data is stored as given, and the debug text
 * includes its DebugName.
 */
using LansaLix.Ares.SharedSOs;

namespace LansaLix.Ares
{
    public sealed class WorldStateChangeTotemAuraRemoved : WorldStateChange
    {
        public EntityHandle TotemHandle { get; private set; } = EntityHandle.InvalidEntity;
        public EntityHandle TotemOwnerUnitHandle { get; private set; } = EntityHandle.InvalidEntity;
        public TotemAuraData TotemAuraData { get; private set; }

        public WorldStateChangeTotemAuraRemoved(EntityHandle setTotemHandle, EntityHandle setTotemOwnerUnitHandle, TotemAuraData setTotemAuraData)
        {
            Log.Assert(LogGroups.Gameplay, setTotemHandle.IsValid, "Expected valid setTotemHandle value");
            Log.Assert(LogGroups.Gameplay, setTotemOwnerUnitHandle.IsValid, "Expected valid setTotemOwnerUnitHandle value");

            TotemHandle = setTotemHandle;
            TotemOwnerUnitHandle = setTotemOwnerUnitHandle;
            TotemAuraData = setTotemAuraData;
        }

        public override string ToString()
        {
            // Uses the same field order as the addition change's text and differs only in the type
            // name.
            return $"{nameof(WorldStateChangeTotemAuraRemoved)}-TotemHandle:{TotemHandle}-TotemOwnerUnitHandle:{TotemOwnerUnitHandle}-TotemAuraData:{TotemAuraData.DebugName}";
        }
    }
}
