/*
 * Announces that a player's quest failed, naming the quest by its data Guid and also carrying an
 * inciting player record Guid.
 */
namespace LansaLix.Ares
{
    public sealed class WorldStateChangeQuestFailed : WorldStateChange
    {
        public EntityHandle PlayerEntityHandle { get; private set; } = EntityHandle.InvalidEntity;
        public string QuestDataGuid { get; private set; } = string.Empty;
        public string IncitingPlayerRecordGuid { get; private set; } = string.Empty;

        /// <summary>
        /// Only the handle and the quest Guid are asserted; incitingPlayerRecordGuid is stored
        /// unchecked, so it may be null or empty, and ToString leaves it out.
        /// </summary>
        public WorldStateChangeQuestFailed(EntityHandle entityHandle, string questDataGuid, string incitingPlayerRecordGuid)
        {
            Log.Assert(LogGroups.Gameplay, entityHandle.IsValid, "Expected entityHandle to be valid");
            Log.Assert(LogGroups.Gameplay, !string.IsNullOrEmpty(questDataGuid), "Expected questDataGuid to be valid");
            PlayerEntityHandle = entityHandle;
            QuestDataGuid = questDataGuid;
            IncitingPlayerRecordGuid = incitingPlayerRecordGuid;
        }

        public override string ToString()
        {
            return $"{nameof(WorldStateChangeQuestFailed)}-EntityHandle:{PlayerEntityHandle}-QuestDataGuid-{QuestDataGuid}";
        }
    }
}
