/*
 * Pooled event naming a unit entity, a loot entity and an inventory handle; Create asserts that
 * the unit handle is valid and then stores all three.
 */
using LansaLix.Ares;
using WorldHandle = LansaLix.Ares.WorldHandle;

namespace LansaLix.EcsEventSystem
{
    public sealed class EventOnEquipmentSwapStart : Event<EventOnEquipmentSwapStart>
    {
        public static EventOnEquipmentSwapStart Create(EntityHandle unitEntHandle, EntityHandle lootEntHandle, WorldHandle.Handle<WorldHandle.Inventory> inventoryHandle)
        {
            // Only the unit handle is checked; the loot and inventory handles may be Invalid.
            Log.Assert(LogGroups.Gameplay, unitEntHandle.IsValid);
            EventOnEquipmentSwapStart e = GetFromPool<EventOnEquipmentSwapStart>();
            e.UnitEntityHandle = unitEntHandle;
            e.OptionalLootEntityHandle = lootEntHandle;
            e.OptionalToDropInventoryHandle = inventoryHandle;
            return e;
        }

        /// <summary>
        /// Create assigns all three handles, so these Invalid initializers matter only for an
        /// instance never set up through Create.
        /// </summary>
        public EntityHandle UnitEntityHandle { get; private set; } = EntityHandle.InvalidEntity;
        public EntityHandle OptionalLootEntityHandle { get; private set; } = EntityHandle.InvalidEntity;
        public WorldHandle.Handle<WorldHandle.Inventory> OptionalToDropInventoryHandle { get; private set; } = WorldHandle.Handle<WorldHandle.Inventory>.Invalid;
    }
}
