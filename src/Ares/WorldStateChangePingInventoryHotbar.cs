/*
 * Records a ping of an item on a unit's inventory hotbar, keeping the entity and item handles
 * without asserts.
 */
using LansaLix.Ares.WorldHandle;

namespace LansaLix.Ares
{
    public sealed class WorldStateChangePingInventoryHotbar : WorldStateChange
    {
        public EntityHandle EntityHandle { get; private set; } = EntityHandle.InvalidEntity;
        /// <summary>
        /// Items are addressed by entity handle here, unlike abilities, which use a typed Handle.
        /// </summary>
        public EntityHandle ItemHandle { get; private set; } = EntityHandle.InvalidEntity;

        public WorldStateChangePingInventoryHotbar(EntityHandle entityHandle, EntityHandle itemHandle)
        {
            EntityHandle = entityHandle;
            ItemHandle = itemHandle;
        }
    }
}
