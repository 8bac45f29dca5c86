/*
 * Announces that the dirty flag of one quest changed for a player, naming the quest by its data
 * Guid string and carrying the new flag value.
 */
namespace LansaLix.Ares
{
    public sealed class WorldStateChangeQuestDirtyChanged : WorldStateChange
    {
        public EntityHandle PlayerEntityHandle { get; private set; } = EntityHandle.InvalidEntity;
        public string QuestDataGuid { get; private set; } = string.Empty;
        public bool IsDirty { get; private set; }

        /// <summary>
        /// Asserts a valid handle and a non-null, non-empty Guid; the flag is stored as given, so
        /// either true or false is accepted.
        /// </summary>
        public WorldStateChangeQuestDirtyChanged(EntityHandle entityHandle, string questDataGuid, bool setIsDirty)
        {
            Log.Assert(LogGroups.Gameplay, entityHandle.IsValid, "Expected entityHandle to be valid");
            Log.Assert(LogGroups.Gameplay, !string.IsNullOrEmpty(questDataGuid), "Expected questDataGuid to be valid");
            
            PlayerEntityHandle = entityHandle;
            QuestDataGuid = questDataGuid;
            IsDirty = setIsDirty;
        }

        public override string ToString()
        {
            return $"{nameof(WorldStateChangeQuestDirtyChanged)}-EntityHandle:{PlayerEntityHandle}-QuestDataGuid-{QuestDataGuid}-IsDirty-{IsDirty}";
        }
    }
}
