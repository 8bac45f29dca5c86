/*
 * Event record that a source entity unlocked a piece of equipment, holding the source handle and
 * the equipment data.
 */
using System;
using LansaLix.Ares.SharedSOs;

namespace LansaLix.Ares
{
    public sealed class WorldStateChangeItemUnlocked : WorldStateChange
    {
        public EntityHandle SourceEntityHandle { get; private set; } = EntityHandle.InvalidEntity;
        public EquipmentData EquipmentData { get; private set; }

        public WorldStateChangeItemUnlocked(EntityHandle sourceEntityHandle, EquipmentData equipmentData)
        {
            Log.Assert(LogGroups.Gameplay, sourceEntityHandle.IsValid, "Expected sourceEntityHandle to be valid");
            
            SourceEntityHandle = sourceEntityHandle;
            EquipmentData = equipmentData;
        }
        
        public override string ToString()
        {
            // Only the source handle is asserted in the constructor; the equipment is identified
            // here by its Guid.
            return $"{nameof(WorldStateChangeItemUnlocked)}-SourceEntityHandle:{SourceEntityHandle}-EquipmentDataId:{EquipmentData.Guid}";
        }
    }
}
