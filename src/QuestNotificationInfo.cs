/*
 * Holds data for quest notifications and sub-objective progress. QuestNotificationInfo records one
 * notification, with a constructor for each notification type that fills only the fields that type
 * uses, and a ToString for logging. SubObjectiveProgressInfo tracks the progress of a single
 * sub-objective, can mark itself finished, and feeds its numbers into a VerifyHash.
 */
using LansaLix.Ares;
using LansaLix.Ares.SharedSOs;

namespace LansaLix
{
    public sealed class QuestNotificationInfo
    {
        /// <summary>
        /// Fixed by the constructor that was used; GetGuidAndTitle uses it to pick which data
        /// reference to read.
        /// </summary>
        public QuestNotificationType      NotificationType          { get; private set; }

        public QuestData                  QuestData                { get; private set; }
        public QuestObjectiveData         Objective                { get; private set; }
        public QuestSubObjectiveData      SubObjective             { get; private set; }
        public AbilityData                AbilityData              { get; private set; }
        public EquipmentData              EquipmentData            { get; private set; }
        public CharacterClassData         CharacterClassData       { get; private set; }


        /// <summary>
        /// Only QuestUpdated carries real values here. Every other type sets them to 1, so it reads
        /// as 1/1 with a delta of 1.
        /// </summary>
        public int      ProgressDelta       { get; private set; }
        public int      NumComplete         { get; private set; }
        public int      NumRequired         { get; private set; }
        public bool     IsTopLevelQuestCompleted          { get; private set; }
        public bool     IsMilestoneQuest                  { get; private set; }
        
        
        /// <summary>
        /// Copies the quest, objective, sub-objective and progress numbers from the world-state
        /// change. AbsoluteProgress becomes NumComplete and RequiredProgress becomes NumRequired,
        /// while the completion and milestone flags come from the caller.
        /// </summary>
        public QuestNotificationInfo(bool setIsTopLevelQuestCompleted, bool setIsMilestoneQuest, WorldStateChangeQuestUpdated wsc)
        {
            this.NotificationType = QuestNotificationType.QuestUpdated;
            this.QuestData = wsc.QuestData;
            this.Objective = wsc.Objective;
            this.SubObjective = wsc.SubObjective;
            this.ProgressDelta = wsc.ProgressDelta;
            this.NumComplete = wsc.AbsoluteProgress;
            this.NumRequired = wsc.RequiredProgress;
            this.IsTopLevelQuestCompleted = setIsTopLevelQuestCompleted;
            this.IsMilestoneQuest = setIsMilestoneQuest;
        }
        
        /// <summary>
        /// Unlock notifications have no progress of their own, so they are recorded as one out of
        /// one.
        /// </summary>
        public QuestNotificationInfo(AbilityData setAbilityData)
        {
            this.NotificationType = QuestNotificationType.AbilityUnlocked;
            this.AbilityData = setAbilityData;
            this.NumComplete = this.NumRequired = this.ProgressDelta = 1;
            this.IsMilestoneQuest = false;
        }
        
        public QuestNotificationInfo(EquipmentData setEquipmentData)
        {
            this.NotificationType = QuestNotificationType.EquipmentUnlocked;
            this.EquipmentData = setEquipmentData;
            this.NumComplete = this.NumRequired = this.ProgressDelta = 1;
            this.IsMilestoneQuest = false;
        }
        
        public QuestNotificationInfo(CharacterClassData setCharacterClassData)
        {
            this.NotificationType = QuestNotificationType.CharacterClassUnlocked;
            this.CharacterClassData = setCharacterClassData;
            this.NumComplete = this.NumRequired = this.ProgressDelta = 1;
            this.IsMilestoneQuest = false;
        }

        /// <summary>
        /// Carries no data reference, so GetGuidAndTitle gives empty strings for this type.
        /// </summary>
        public QuestNotificationInfo()
        {
            this.NotificationType = QuestNotificationType.NewQuestsUnlocked;
            this.NumComplete = this.NumRequired = this.ProgressDelta = 1;
            this.IsMilestoneQuest = false;
        }

        /// <summary>
        /// Leaves both outputs empty when the type has no data reference or the matching reference
        /// is null.
        /// </summary>
        private void GetGuidAndTitle(out string guid, out string titleKey)
        {
            guid = string.Empty;
            titleKey = string.Empty;
            switch(this.NotificationType)
            {
                case QuestNotificationType.NewQuestsUnlocked:
                    return;
                case QuestNotificationType.QuestUpdated:
                    if(QuestData != null)
                    {
                        guid = QuestData.Guid;
                        titleKey = QuestData.NameKey;
                    }
                    break;
                case QuestNotificationType.AbilityUnlocked:
                    if(AbilityData != null)
                    {
                        guid = AbilityData.Guid;
                        titleKey = AbilityData.NameKey;
                    }
                    break;
                case QuestNotificationType.EquipmentUnlocked:
                    if(EquipmentData != null)
                    {
                        guid = EquipmentData.Guid;
                        titleKey = EquipmentData.NameKey;
                    }
                    break;
                case QuestNotificationType.CharacterClassUnlocked:
                    if(CharacterClassData != null)
                    {
                        guid = CharacterClassData.Guid;
                        titleKey = CharacterClassData.NameKey;
                    }
                    break;
            }
        }

        /// <summary>
        /// Produces a single log line. For example, a quest update with guid g, 3 of 5 done, a
        /// delta of 1, the top-level quest not completed and a milestone quest prints
        /// [g]-QuestUpdated-3/5-(1)-False-True.
        /// </summary>
        public override string ToString()
        {            
            this.GetGuidAndTitle(out string guid, out string titleKey);
            return $"[{guid}]-{this.NotificationType}-{this.NumComplete}/{this.NumRequired}-({this.ProgressDelta})-{this.IsTopLevelQuestCompleted}-{this.IsMilestoneQuest}";
        }
    }

    public sealed class SubObjectiveProgressInfo : IVerifyHash
    {
        public QuestSubObjectiveData    SubObjectiveData    { get; private set; }
        public QuestObjectiveData       ObjectiveData       { get; private set; }
        public int                      Progress            { get; private set; }
        public int                      RequiredProgressToComplete      { get; private set; }
        public bool                     IsCompletionAllowed             { get; private set; }
        
        /// <summary>
        /// Only these three values are hashed, in a fixed order, so instances that differ only in
        /// their data references give the same hash. Reordering the calls changes the result.
        /// </summary>
        public int GetVerifyHash(VerifyHash verifyHash)
        {
            verifyHash.Advance(Progress);
            verifyHash.Advance(RequiredProgressToComplete);
            verifyHash.Advance(IsCompletionAllowed);
            
            return verifyHash.hash;
        }
        
        /// <summary>
        /// Completion is allowed unless the caller passes false.
        /// </summary>
        public SubObjectiveProgressInfo(QuestSubObjectiveData setSubObjectiveData, QuestObjectiveData setObjectiveData, int setProgress, int setRequiredProgressToComplete, bool isCompletionAllowed = true)
        {
            this.SubObjectiveData = setSubObjectiveData;
            this.ObjectiveData = setObjectiveData;
            this.Progress = setProgress;
            this.RequiredProgressToComplete = setRequiredProgressToComplete;
            this.IsCompletionAllowed = isCompletionAllowed;
        }
        
        /// <summary>
        /// Over-progress counts as finished too, so 6 of 5 is finished.
        /// </summary>
        public bool IsFinished()
        {
            return this.Progress >= this.RequiredProgressToComplete;
        }

        /// <summary>
        /// Sets progress to exactly the requirement, so IsFinished returns true; for example, 3 of
        /// 5 becomes 5 of 5.
        /// </summary>
        public void MarkFinished()
        {
            this.Progress = this.RequiredProgressToComplete;
        }
    }
}
