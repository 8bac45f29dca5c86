/*
 * Event record of a unit's stat changing from an old value to a new one, identified by a stat data
 * guid. It also holds the change context and an opt-in flag for sending a notification.
 */
using LansaLix.Ares.SharedSOs;

namespace LansaLix.Ares
{
    public sealed class WorldStateChangeModifyStat : WorldStateChange
    {
        public EntityHandle UnitEntityHandle { get; private set; } = EntityHandle.InvalidEntity;
        public string StatDataGuid { get; private set; } = "";
        public int NewValue { get; private set; }
        public int OldValue { get; private set; }
        public GameplayChangeContext StatChangeContext { get; private set; }
        /// <summary>
        /// Stays off unless the caller passes true as the last constructor argument.
        /// </summary>
        public bool SendNotification { get; private set; } = false;

        public WorldStateChangeModifyStat(EntityHandle unitEntityHandle, string statDataGuid, int newValue, int oldValue, GameplayChangeContext context, bool setShouldSendNotification = false)
        {
            Log.Assert(LogGroups.Gameplay, unitEntityHandle.IsValid, "Must pass valid unitEntityHandle");
            // A null or empty guid fails the assert; the new and old values are not checked, so
            // any pair of ints is stored.
            Log.Assert(LogGroups.Gameplay, !string.IsNullOrEmpty(statDataGuid), "Must pass valid statDataGuid");
            
            UnitEntityHandle = unitEntityHandle;
            StatDataGuid = statDataGuid;
            NewValue = newValue;
            OldValue = oldValue;
            StatChangeContext = context;
            SendNotification = setShouldSendNotification;
        }

        public override string ToString()
        {
            // Looks the guid up for a readable name and falls back to "(custom stat)" when
            // TryGetName finds none. The guid is printed either way, while OldValue is left out.
            string statNameToShow = StatDataGuids.TryGetName(StatDataGuid, out string displayName) ? displayName : "(custom stat)";
            return $"{nameof(WorldStateChangeModifyStat)}-UnitEntityHandle:{UnitEntityHandle}-StatName:{statNameToShow}-StatDataGuid:{StatDataGuid}-NewValue:{NewValue}";
        }
    }
}
