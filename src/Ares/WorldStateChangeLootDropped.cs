/*
 * Event record that a unit dropped a loot entity, along with the loot's lootable data. Nothing is
 * asserted, so either handle may be invalid and the data may be null.
 */
using FixedPointy;
using LansaLix.Ares.SharedSOs;

namespace LansaLix.Ares
{
    public sealed class WorldStateChangeLootDropped : WorldStateChange
    {
        public EntityHandle DroppedByUnitHandle { get; private set; }
        public EntityHandle LootHandle { get; private set; }

        public ILootable LootData { get; private set; }

        public WorldStateChangeLootDropped(EntityHandle setDroppedByUnitHandle, EntityHandle setLootHandle,ILootable setLootData)
        {
            DroppedByUnitHandle = setDroppedByUnitHandle;
            LootHandle = setLootHandle;
            LootData = setLootData;
        }
    }
}
