/*
 * Announces that a player started a quest, which is identified by the quest's data Guid string.
 */
namespace LansaLix.Ares
{
    public sealed class WorldStateChangeQuestStarted : WorldStateChange
    {
        public EntityHandle PlayerEntityHandle { get; private set; } = EntityHandle.InvalidEntity;
        public string QuestDataGuid { get; private set; } = string.Empty;

        /// <summary>
        /// Asserts a valid player handle and a non-null, non-empty Guid, then stores both, so the
        /// empty-string default of the Guid is replaced by the argument.
        /// </summary>
        public WorldStateChangeQuestStarted(EntityHandle entityHandle, string questDataGuid)
        {
            Log.Assert(LogGroups.Gameplay, entityHandle.IsValid, "Expected entityHandle to be valid");
            Log.Assert(LogGroups.Gameplay, !string.IsNullOrEmpty(questDataGuid), "Expected questDataGuid to be valid");
            
            PlayerEntityHandle = entityHandle;
            QuestDataGuid = questDataGuid;
        }

        public override string ToString()
        {
            return $"{nameof(WorldStateChangeQuestStarted)}-EntityHandle:{PlayerEntityHandle}-QuestDataGuid-{QuestDataGuid}";
        }
    }
}
