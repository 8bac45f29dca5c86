/*
 * Marks that a player unit continued a vestige modification at an interactable. Both handles are
 * asserted valid, and the second argument, setDraftContextHandle, is stored as EntityInteractable.
 * Both sit in get-only properties, so neither can change after construction.
 */
namespace LansaLix.Ares
{
    public sealed class WorldStateChangeVestigeModificationContinued : WorldStateChange
    {
        public EntityHandle PlayerUnitHandle { get; }
        public EntityHandle EntityInteractable { get; }

        public WorldStateChangeVestigeModificationContinued(EntityHandle setPlayerUnitHandle, EntityHandle setDraftContextHandle)
        {
            Log.Assert(LogGroups.Gameplay, setPlayerUnitHandle.IsValid, "");
            Log.Assert(LogGroups.Gameplay, setDraftContextHandle.IsValid, "");
            PlayerUnitHandle = setPlayerUnitHandle;
            EntityInteractable = setDraftContextHandle;
        }
    }
}
