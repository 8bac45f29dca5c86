/*
 * Carries a request to swap equipment on an owner unit using a new loot entity. It holds the
 * equipment data, loot level, existing rolls and the paperdoll locations involved. The class only
 * stores these values and checks nothing beyond the two handles.
 */
using System.Collections.Generic;
using LansaLix.Ares.SharedSOs;

namespace LansaLix.Ares
{
    public sealed class WorldStateChangeEquipmentSwapRequested : WorldStateChange
    {
        public EntityHandle OwnerUnitHandle { get; private set; } = EntityHandle.InvalidEntity;
        public EntityHandle NewLootEntHandle { get; private set; } = EntityHandle.InvalidEntity;
        public EquipmentData EquipmentData { get; private set; }
        public int LootLevel { get; private set; }
        public EquipmentRolls ExistingEquipmentRolls { get; private set; }
        public IReadOnlyList<PaperdollLocationType> PaperdollLocations { get; private set; }

        /// <summary>
        /// Only the two entity handles are asserted valid. The equipment data, rolls and location
        /// list are stored unchecked, and the loot level has no range check.
        /// </summary>
        public WorldStateChangeEquipmentSwapRequested(
            EntityHandle ownerUnitHandle,
            EntityHandle newLootEntHandle,
            EquipmentData equipmentData,
            int lootLevel,
            EquipmentRolls existingEquipmentRolls,
            IReadOnlyList<PaperdollLocationType> paperdollLocations)
        {
            Log.Assert(LogGroups.Gameplay, ownerUnitHandle.IsValid);
            Log.Assert(LogGroups.Gameplay, newLootEntHandle.IsValid);
            OwnerUnitHandle = ownerUnitHandle;
            NewLootEntHandle = newLootEntHandle;
            EquipmentData = equipmentData;
            LootLevel = lootLevel;
            ExistingEquipmentRolls = existingEquipmentRolls;
            PaperdollLocations = paperdollLocations;
        }
    }
}
