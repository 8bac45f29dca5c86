/*
 * Reports that a unit's friendship level with an NPC, identified by a GUID string, rose to a new
 * level.
 */
#define LANSALIX_LOGGING_ENABLED


namespace LansaLix.Ares
{
    public class WorldStateChangeFriendshipLevelIncreased : WorldStateChange
    {
        public EntityHandle UnitEntityHandle { get; private set; } = EntityHandle.InvalidEntity;
        public string NpcGuid { get; private set; } = string.Empty;
        public int Level { get; private set; }

        /// <summary>
        /// Asserts a valid unit handle, a non-empty GUID and a level of zero or more; 0 passes and
        /// -1 fails the assertion.
        /// </summary>
        public WorldStateChangeFriendshipLevelIncreased(EntityHandle unitEntityHandle, string npcGuid, int level)
        {
            Log.Assert(LogGroups.Gameplay, unitEntityHandle.IsValid, "Expected unitEntityHandle to be valid");
            Log.Assert(LogGroups.Gameplay, !string.IsNullOrEmpty(npcGuid), "Expected npcGuid to be valid");
            Log.Assert(LogGroups.Gameplay, level >= 0, "Expected level to be valid");

            UnitEntityHandle = unitEntityHandle;
            NpcGuid = npcGuid;
            Level = level;
        }

        /// <summary>
        /// Leaves out NpcGuid, so increases for different NPCs with the same unit and level print
        /// alike.
        /// </summary>
        public override string ToString()
        {
            return $"{"WorldStateChangeFriendshipLevelIncreased"}-UnitEntityHandle:{UnitEntityHandle}-Level:{Level}";
        }
    }
}
