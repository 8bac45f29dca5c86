/*
 * Records that a loot pickup failed for a player, keeping the player and loot handles. Neither
 * handle is asserted.
 */
namespace LansaLix.Ares
{
    public sealed class WorldStateChangePickUpLootError : WorldStateChange
    {
        public EntityHandle PlayerEntHandle { get; private set; } = EntityHandle.InvalidEntity;
        public EntityHandle LootEntHandle { get; private set; } = EntityHandle.InvalidEntity;

        public WorldStateChangePickUpLootError(EntityHandle setPlayerEntHandle, EntityHandle setLootEntHandle)
        {
            PlayerEntHandle = setPlayerEntHandle;
            LootEntHandle = setLootEntHandle;
        }

        public override string ToString()
        {
            // Prints both handles; this change carries no other data.
            return $"{nameof(WorldStateChangePickUpLootError)}-PlayerEntHandle:{PlayerEntHandle}-LootEntHandle:{LootEntHandle}";
        }
    }
}
