/*
 * Reports a unit's new friendship point total with an NPC identified by a GUID string.
 */
#define LANSALIX_LOGGING_ENABLED


namespace LansaLix.Ares
{
    public class WorldStateChangeFriendshipPointsChanged : WorldStateChange
    {
        public EntityHandle UnitEntityHandle { get; private set; } = EntityHandle.InvalidEntity;
        public string NpcGuid { get; private set; } = string.Empty;
        public int NewValue { get; private set; }

        /// <summary>
        /// Stores the resulting total, not a delta. The assertion accepts zero or more, so 0 passes
        /// and -5 fails; the unit handle and a non-empty GUID are asserted too.
        /// </summary>
        public WorldStateChangeFriendshipPointsChanged(EntityHandle unitEntityHandle, string npcGuid, int newValue)
        {
            Log.Assert(LogGroups.Gameplay, unitEntityHandle.IsValid, "Expected unitEntityHandle to be valid");
            Log.Assert(LogGroups.Gameplay, !string.IsNullOrEmpty(npcGuid), "Expected npcGuid to be valid");
            Log.Assert(LogGroups.Gameplay, newValue >= 0, "Expected newValue to be valid");

            UnitEntityHandle = unitEntityHandle;
            NpcGuid = npcGuid;
            NewValue = newValue;
        }
    }
}
