/*
 * Marks the end of a vestige modification for a player unit. The constructor asserts both handles
 * valid and keeps setDraftContextHandle as EntityInteractable, in get-only properties that stay
 * fixed after construction.
 */
namespace LansaLix.Ares
{
    public sealed class WorldStateChangeVestigeModificationEnded : WorldStateChange
    {
        public EntityHandle PlayerUnitHandle { get; }
        public EntityHandle EntityInteractable { get; }

        public WorldStateChangeVestigeModificationEnded(EntityHandle setPlayerUnitHandle, EntityHandle setDraftContextHandle)
        {
            Log.Assert(LogGroups.Gameplay, setPlayerUnitHandle.IsValid, "");
            Log.Assert(LogGroups.Gameplay, setDraftContextHandle.IsValid, "");
            PlayerUnitHandle = setPlayerUnitHandle;
            EntityInteractable = setDraftContextHandle;
        }
    }
}
