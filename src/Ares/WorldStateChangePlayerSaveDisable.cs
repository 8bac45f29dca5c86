/*
 * Asks for player saving to stop for one unit, named by a handle that the constructor asserts is
 * valid under the engine log group.
 */
namespace LansaLix.Ares
{
    public sealed class WorldStateChangePlayerSaveDisable : WorldStateChange
    {
        public readonly EntityHandle unitEntHandle;
        public WorldStateChangePlayerSaveDisable(EntityHandle setUnitEntHandle)
        {
            Log.Assert(LogGroups.Engine, setUnitEntHandle.IsValid, "setUnitEntHandle is invalid");
            unitEntHandle = setUnitEntHandle;
        }
    }
}
