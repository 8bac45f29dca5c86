namespace LansaLix.Ares
{
    /// <summary>
    /// Holds the unit ending its turn; the handle must be valid and is printed by ToString.
    /// </summary>
    public sealed class WorldStateChangeEndTurnAction : WorldStateChange
    {
        public EntityHandle UnitEntityHandle { get; private set; } = EntityHandle.InvalidEntity;

        public WorldStateChangeEndTurnAction(EntityHandle unitEntityHandle)
        {
            // The InvalidEntity initializer is always overwritten right after this check.
            Log.Assert(LogGroups.Gameplay, unitEntityHandle.IsValid, "Must pass valid entity handle");

            UnitEntityHandle = unitEntityHandle;
        }

        public override string ToString()
        {
            return $"{nameof(WorldStateChangeEndTurnAction)}-UnitEntityHandle:{UnitEntityHandle}";
        }
    }
}
