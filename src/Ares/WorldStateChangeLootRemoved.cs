/*
 * Entity-removed event for loot that exposes the removed entity's handle under a loot-specific
 * name.
 */
namespace LansaLix.Ares
{
    public sealed class WorldStateChangeLootRemoved : WorldStateChangeEntityRemoved
    {
        /// <summary>
        /// Reads the base EntityHandle, which the constructor hands to the base, so both names
        /// always give the same value.
        /// </summary>
        public EntityHandle LootHandle => EntityHandle;

        public WorldStateChangeLootRemoved(EntityHandle setLootHandle)
            : base(setLootHandle)
        {
        }
        
        public override string ToString()
        {
            return $"{nameof(WorldStateChangeLootRemoved)}-LootHandle:{LootHandle}";
        }
    }
}
