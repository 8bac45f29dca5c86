/*
 * Announces that a player turned tracking of one quest on or off, carrying the player handle, the
 * quest data Guid and the new tracked state.
 */
namespace LansaLix.Ares
{
    public sealed class WorldStateChangeQuestTrackingChanged : WorldStateChange
    {
        public EntityHandle PlayerEntityHandle { get; private set; } = EntityHandle.InvalidEntity;
        public string QuestDataGuid { get; private set; } = string.Empty;
        public bool IsTracked { get; private set; }

        public WorldStateChangeQuestTrackingChanged(EntityHandle entityHandle, string questDataGuid, bool setIsTracked)
        {
            Log.Assert(LogGroups.Gameplay, entityHandle.IsValid, "Expected entityHandle to be valid");
            Log.Assert(LogGroups.Gameplay, !string.IsNullOrEmpty(questDataGuid), "Expected questDataGuid to be valid");
            
            PlayerEntityHandle = entityHandle;
            QuestDataGuid = questDataGuid;
            IsTracked = setIsTracked;
        }

        public override string ToString()
        {
            // The debug line lists the handle, the Guid and the tracked flag; for example, it ends
            // in "-IsTracked-True" when tracking was switched on.
            return $"{nameof(WorldStateChangeQuestTrackingChanged)}-EntityHandle:{PlayerEntityHandle}-QuestDataGuid-{QuestDataGuid}-IsTracked-{IsTracked}";
        }
    }
}
