/*
 * Reports a unit's new single-player rank value, exposed as UnitEntityHandle and NewValue. The
 * unit handle must be valid and the stat data guid non-empty, and both are checked before
 * assignment.
 */
namespace LansaLix.Ares
{
    public sealed class WorldStateChangeSinglePlayerRankModified : WorldStateChange
    {
        public EntityHandle UnitEntityHandle { get; private set; } = EntityHandle.InvalidEntity;
        public int NewValue { get; private set; }

        public WorldStateChangeSinglePlayerRankModified(
            EntityHandle unitEntityHandle,
            string statDataGuid,
            int newValue,
            GameplayChangeContext context
        )
        {
            Log.Assert(LogGroups.Gameplay, unitEntityHandle.IsValid, "Must pass valid unitEntityHandle");
            Log.Assert(LogGroups.Gameplay, !string.IsNullOrEmpty(statDataGuid), "Must pass valid statDataGuid");

            UnitEntityHandle = unitEntityHandle;
            NewValue = newValue;
        }

        public override string ToString()
        {
            // Debug text lists the unit handle and the new value; a rank of 3, for example, ends
            // the string with -NewValue:3.
            return $"{nameof(WorldStateChangeSinglePlayerRankModified)}-UnitEntityHandle:{UnitEntityHandle}-NewValue:{NewValue}";
        }
    }
}
