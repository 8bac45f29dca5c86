/*
 * Asks for a unit's turn action to resume and carries only the unit's handle, which is asserted
 * valid; ToString prints the handle after the type name for debugging.
 */
namespace LansaLix.Ares
{
    public sealed class WorldStateChangeResumeTurnAction : WorldStateChange
    {
        public EntityHandle UnitEntityHandle { get; private set; }= EntityHandle.InvalidEntity;

        public WorldStateChangeResumeTurnAction(EntityHandle unitEntityHandle)
        {
            Log.Assert(LogGroups.Gameplay, unitEntityHandle.IsValid, "Must pass valid entity handle");
            UnitEntityHandle = unitEntityHandle;
        }
        
        public override string ToString()
        {
            return $"{nameof(WorldStateChangeResumeTurnAction)}-UnitEntityHandle:{UnitEntityHandle}";
        }
    }
}
