/*
 * Reports that an item draft ended for a player unit, with the draft identified by its context
 * entity handle.
 */
#define LANSALIX_LOGGING_ENABLED

namespace LansaLix.Ares
{
    public sealed class WorldStateChangeItemDraftEnded : WorldStateChange
    {
        public EntityHandle PlayerUnitHandle { get; private set; } = EntityHandle.InvalidEntity;
        public EntityHandle DraftContextHandle { get; private set; } = EntityHandle.InvalidEntity;

        /// <summary>
        /// Both handles are asserted valid before they are stored; nothing else about the draft is
        /// carried.
        /// </summary>
        public WorldStateChangeItemDraftEnded(EntityHandle setPlayerUnitHandle, EntityHandle setDraftContextHandle)
        {
            Log.Assert(LogGroups.Gameplay, setPlayerUnitHandle.IsValid);
            Log.Assert(LogGroups.Gameplay, setDraftContextHandle.IsValid);

            PlayerUnitHandle = setPlayerUnitHandle;
            DraftContextHandle = setDraftContextHandle;
        }
    }
}
