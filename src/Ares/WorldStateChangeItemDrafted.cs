/*
 * Reports that a player unit drafted an item, keeping the item as an IItemable reference.
 */
#define LANSALIX_LOGGING_ENABLED

using LansaLix.Ares.SharedSOs;

namespace LansaLix.Ares
{
    public sealed class WorldStateChangeItemDrafted : WorldStateChange
    {
        public EntityHandle PlayerUnitHandle { get; private set; }
        public IItemable ItemData { get; private set; }

        /// <summary>
        /// Only the player handle is asserted. The item reference is stored unchecked, although
        /// ToString reads its DebugName.
        /// </summary>
        public WorldStateChangeItemDrafted(EntityHandle setPlayerUnitHandle, IItemable setItemData)
        {
            Log.Assert(LogGroups.Gameplay, setPlayerUnitHandle.IsValid, "Expected sourceEntityHandle to be valid");

            PlayerUnitHandle = setPlayerUnitHandle;
            ItemData = setItemData;
        }

        public override string ToString()
        {
            return $"{"WorldStateChangeItemDrafted"}-PlayerUnitHandle:{PlayerUnitHandle}-ItemData:{ItemData.DebugName}";
        }
    }
}
