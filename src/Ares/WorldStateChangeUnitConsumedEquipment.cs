/*
 * Records that a player unit consumed a piece of equipment, holding the unit handle and the
 * EquipmentData. Only the handle is asserted valid.
 */
using LansaLix.Ares.SharedSOs;

namespace LansaLix.Ares
{
    public sealed class WorldStateChangeUnitConsumedEquipment : WorldStateChange
    {
        public EntityHandle PlayerUnitHandle { get; private set; } = EntityHandle.InvalidEntity;
        public EquipmentData EquipmentData { get; private set; }

        public WorldStateChangeUnitConsumedEquipment(EntityHandle setPlayerUnitHandle, EquipmentData setEquipmentData)
        {
            Log.Assert(LogGroups.Gameplay, setPlayerUnitHandle.IsValid, "Expected setPlayerUnitHandle to be valid");

            PlayerUnitHandle = setPlayerUnitHandle;
            EquipmentData = setEquipmentData;
        }

        public override string ToString()
        {
            // EquipmentData.DebugName is read without a null check, so EquipmentData must be set
            // for this string to be built.
            return $"{nameof(WorldStateChangeUnitConsumedEquipment)}-{nameof(PlayerUnitHandle)}:{PlayerUnitHandle}-{nameof(EquipmentData)}:{EquipmentData.DebugName}";
        }
    }
}
