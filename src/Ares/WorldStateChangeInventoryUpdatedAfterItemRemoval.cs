/*
 * Reports that a unit's inventory was updated after an item was removed, carrying only the unit
 * handle.
 */
#define LANSALIX_LOGGING_ENABLED

namespace LansaLix.Ares
{
    public sealed class WorldStateChangeInventoryUpdatedAfterItemRemoval : WorldStateChange
    {
        public EntityHandle UnitEntityHandle { get; private set; } = EntityHandle.InvalidEntity;

        /// <summary>
        /// Asserts that the handle is valid before storing it.
        /// </summary>
        public WorldStateChangeInventoryUpdatedAfterItemRemoval(EntityHandle unitEntHandle)
        {
            Log.Assert(LogGroups.Gameplay, unitEntHandle.IsValid, "Invalid entity handle.");

            UnitEntityHandle = unitEntHandle;
        }
    }
}
