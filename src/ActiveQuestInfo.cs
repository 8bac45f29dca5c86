/*
 * Holds one quest's runtime state: its quest and quest-set data, its current objective, a list of
 * per-sub-objective progress entries and its status flags. The constructor copies the given values
 * and marks every sub-objective finished when the quest arrives complete. It also caches the
 * required progress of each composite objective for the given player count. Composite progress is
 * summed across all sub-objective entries that point at the same objective, so callers can set it
 * against the cached requirement. GetVerifyHash folds the state into a shared VerifyHash.
 */
using LansaLix.Ares.SharedSOs;
using System.Collections.Generic;

namespace LansaLix
{
    public sealed class ActiveQuestInfo : IVerifyHash
    {
        public QuestData QuestData { get; private set; }
        public QuestSetData QuestSetData { get; private set; }
        public QuestSetSection QuestSetSection { get; private set; }
        public List<SubObjectiveProgressInfo> SubObjectiveProgress { get; private set; } = new List<SubObjectiveProgressInfo>();
        public QuestObjectiveData CurrentObjective { get; private set; }
        public bool IsTracked { get; set; }
        public bool IsDirty { get; private set; }
        public bool IsStarted { get; private set; }
        public bool IsUnlocked { get; private set; }
        public bool IsComplete { get; private set; }
        public bool WasCompleteWhenRunBegan { get; private set; }

        /// <summary>
        /// Feeds the state into the hash in a fixed order, so reordering these calls changes the
        /// result. Only whether a current objective exists is hashed, not which one.
        /// QuestSetSection and the composite requirement table are left out.
        /// </summary>
        public int GetVerifyHash(VerifyHash verifyHash)
        {
            verifyHash.Advance(QuestData.Guid);
            verifyHash.Advance(QuestSetData.Guid);
            verifyHash.Advance(CurrentObjective != null);
            verifyHash.AdvanceList(SubObjectiveProgress);
            verifyHash.Advance(IsTracked);
            verifyHash.Advance(IsDirty);
            verifyHash.Advance(IsStarted);
            verifyHash.Advance(IsUnlocked);
            verifyHash.Advance(IsComplete);
            verifyHash.Advance(WasCompleteWhenRunBegan);
            return verifyHash.hash;
        }

        /// <summary>
        /// Maps each composite objective of QuestData to the progress it needs at the player count
        /// passed to the constructor; filled once there and only read afterwards.
        /// </summary>
        private readonly Dictionary<QuestObjectiveData, int> requiredProgressForCompositeObjectives = new Dictionary<QuestObjectiveData, int>();

        public ActiveQuestInfo(QuestData setQuestData, QuestSetData setQuestSet, QuestSetSection setQuestSetSection, QuestObjectiveData setCurrentObjective, List<SubObjectiveProgressInfo> setSubObjectiveProgress, int playerCount,
                               bool setIsStarted, bool setIsTracked, bool setIsDirty, bool setIsUnlocked, bool setIsFinished, bool setWasFinishedWhenRunBegan)
        {
            QuestData = setQuestData;
            QuestSetData = setQuestSet;
            QuestSetSection = setQuestSetSection;
            CurrentObjective = setCurrentObjective;
            SubObjectiveProgress = setSubObjectiveProgress;
            IsStarted = setIsStarted;
            IsTracked = setIsTracked;
            IsDirty = setIsDirty;
            IsUnlocked = setIsUnlocked;
            IsComplete = setIsFinished;
            WasCompleteWhenRunBegan = setWasFinishedWhenRunBegan;

            // A quest that is already complete forces every sub-objective entry into its finished
            // state, whatever progress the list carried.
            if (IsComplete)
            {
                foreach (SubObjectiveProgressInfo subObjective in SubObjectiveProgress)
                {
                    subObjective.MarkFinished();
                }
            }

            foreach (QuestObjectiveData objective in QuestData.Objectives)
            {
                // Record any composite objectives as we need to be counting all sub-components as one whole
                if (objective.IsCompositeObjective)
                {
                    // Dictionary.Add throws if QuestData.Objectives lists the same composite
                    // objective twice.
                    requiredProgressForCompositeObjectives.Add(objective, objective.GetCompositeObjectiveRequiredProgressForPlayerCount(playerCount));
                }
            }
        }

        /// <summary>
        /// Sums Progress over every entry whose ObjectiveData equals the objective. For example,
        /// entries of 2 and 3 give 5, and no matching entries give 0.
        /// </summary>
        public int GetProgressForCompositeObjective(QuestObjectiveData objective)
        {
            int currentProgress = 0;
            foreach (SubObjectiveProgressInfo subObjective in SubObjectiveProgress)
            {
                if (subObjective.ObjectiveData == objective)
                {
                    currentProgress += subObjective.Progress;
                }
            }
            return currentProgress;
        }

        public int GetRequiredProgressForCompositeObjective(QuestObjectiveData objective)
        {
            // Objectives missing from the cache, such as non-composite ones or ones from another
            // quest, fall back to the requirement for a single player.
            if (requiredProgressForCompositeObjectives.TryGetValue(objective, out int requiredProgress))
            {
                return requiredProgress;
            }
            return objective.GetCompositeObjectiveRequiredProgressForPlayerCount(1);
        }
    }
}
