/*
 * Announces that a patch was applied to one unit's player record and carries only that unit's
 * handle, which the constructor asserts is valid; ToString prints the type name and the handle.
 */
namespace LansaLix.Ares
{
    public sealed class WorldStateChangePlayerRecordPatchApplied : WorldStateChange
    {
        public EntityHandle PlayerUnitHandle { get; private set; } = EntityHandle.InvalidEntity;

        public WorldStateChangePlayerRecordPatchApplied(EntityHandle setPlayerUnitHandle)
        {
            Log.Assert(LogGroups.Gameplay, setPlayerUnitHandle.IsValid, "Expected playerUnitHandle to be valid");
            PlayerUnitHandle = setPlayerUnitHandle;
        }

        public override string ToString()
        {
            return $"{nameof(WorldStateChangePlayerRecordPatchApplied)} {PlayerUnitHandle}";
        }
    }
}
