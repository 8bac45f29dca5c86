/*
 * Records that a player unit activated a pickup, carrying both handles and the pickup's data. Both
 * handles are asserted. The pickup data is stored without a check, and ToString reads its
 * DebugName.
 */
using LansaLix.Ares;
using LansaLix.Ares.SharedSOs;

namespace LansaLix.Ares
{
    public sealed class WorldStateChangePickupActivated : WorldStateChange
    {
        public EntityHandle PlayerUnitHandle { get; private set; } = EntityHandle.InvalidEntity;
        public EntityHandle PickupHandle { get; private set; } = EntityHandle.InvalidEntity;
        public PickupData PickupData { get; private set; }

        public WorldStateChangePickupActivated(EntityHandle setPlayerUnitHandle, EntityHandle setPickupHandle, PickupData setPickupData)
        {
            Log.Assert(LogGroups.Gameplay, setPlayerUnitHandle.IsValid, "Expected setPlayerUnitHandle to be valid");
            Log.Assert(LogGroups.Gameplay, setPickupHandle.IsValid, "Expected setPickupHandle to be valid");

            PlayerUnitHandle = setPlayerUnitHandle;
            PickupHandle = setPickupHandle;
            // Not asserted, although ToString below dereferences it.
            PickupData = setPickupData;
        }

        public override string ToString()
        {
            // Needs a non-null PickupData, because DebugName is read from it directly.
            return $"{nameof(WorldStateChangePickupActivated)}-PlayerUnitHandle:{PlayerUnitHandle}-PickupHandle:{PickupHandle}-PickupData:{PickupData.DebugName}";
        }
    }
}
