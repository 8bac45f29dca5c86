/*
 * Event record that a unit shared a loot entity, along with the loot's lootable data.
 */
using FixedPointy;
using LansaLix.Ares.SharedSOs;

namespace LansaLix.Ares
{
    public sealed class WorldStateChangeLootShared : WorldStateChange
    {
        public EntityHandle SharedByUnitHandle { get; private set; }
        public EntityHandle LootHandle { get; private set; }
        
        public ILootable LootData { get; private set; }

        /// <summary>
        /// The sharing unit arrives in a parameter named setDroppedByUnitHandle and is stored as
        /// SharedByUnitHandle; none of the values are checked.
        /// </summary>
        public WorldStateChangeLootShared(EntityHandle setDroppedByUnitHandle, EntityHandle setLootHandle, ILootable setLootData)
        {
            SharedByUnitHandle = setDroppedByUnitHandle;
            LootHandle = setLootHandle;
            LootData = setLootData;
        }
    }
}
