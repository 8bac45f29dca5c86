/*
 * Reports progress on one sub-objective of a quest for an entity. It carries the quest, objective
 * and sub-objective data, along with the change in progress, the new total and the total required.
 */
namespace LansaLix.Ares
{
    public sealed class WorldStateChangeQuestUpdated : WorldStateChange
    {
        public EntityHandle EntityHandle { get; private set; } = EntityHandle.InvalidEntity;
        public LansaLix.Ares.SharedSOs.QuestData QuestData { get; private set; }
        public LansaLix.Ares.SharedSOs.QuestObjectiveData Objective { get; private set; }
        public LansaLix.Ares.SharedSOs.QuestSubObjectiveData SubObjective { get; private set; }
        public int ProgressDelta { get; private set; } = 0;
        public int AbsoluteProgress { get; private set; } = 0;
        public int RequiredProgress { get; private set; } = 0;
        /// <summary>
        /// Computed on each read rather than stored: with AbsoluteProgress 3 and RequiredProgress 5
        /// it is false, at 5 of 5 or 6 of 5 it is true, and with both left at 0 it is also true.
        /// </summary>
        public bool SubObjectiveComplete => AbsoluteProgress >= RequiredProgress;
        public bool IsCompositeObjective { get; private set; } = false;
        public bool SuppressNotification { get; private set; } = false;
        
        /// <summary>
        /// Only the handle is asserted; the data references and progress values are stored as
        /// given, and suppressNotification defaults to false.
        /// </summary>
        public WorldStateChangeQuestUpdated(EntityHandle entityHandle, LansaLix.Ares.SharedSOs.QuestData questData, LansaLix.Ares.SharedSOs.QuestObjectiveData objective, LansaLix.Ares.SharedSOs.QuestSubObjectiveData subObjective, int progressDelta, int absoluteProgress, int requiredProgress, bool isCompositeObjective, bool suppressNotification = false)
        {
            Log.Assert(LogGroups.Gameplay, entityHandle.IsValid, "Expected entityHandle to be valid");
            
            EntityHandle = entityHandle;
            QuestData = questData;
            Objective = objective;
            SubObjective = subObjective;
            ProgressDelta = progressDelta;
            AbsoluteProgress = absoluteProgress;
            RequiredProgress = requiredProgress;
            IsCompositeObjective = isCompositeObjective;
            SuppressNotification = suppressNotification;
        }

        public override string ToString()
        {
            return $"{nameof(WorldStateChangeQuestUpdated)}-EntityHandle:{EntityHandle}-QuestData-{QuestData.DebugName}";
        }
    }
}
