/*
 * Builds every lookup in the constructor and only reads them afterwards. The constructor walks
 * each active container's sets, then the daily set, then the achievement set, and hands each one
 * to AddQuestSet. AddQuestSet registers each quest once in the set and section maps and in
 * allQuests, files it by quest type, and indexes the player records its sub-objectives use. The
 * query methods answer from those maps, and the list getters return the internal lists in
 * registration order.
 */
using System.Collections.Generic;

namespace LansaLix.Ares.SharedSOs
{
    /// <summary>
    /// Lookups over every quest reachable from the global game data (the active quest set
    /// containers, the daily set and the achievement set), built once when the asset library
    /// initializes. A quest listed in more than one set belongs to the first one found.
    /// </summary>
    public sealed class QuestRegistry
    {
        private readonly Dictionary<QuestData, QuestSetData> questToQuestSet = new Dictionary<QuestData, QuestSetData>();
        private readonly Dictionary<QuestData, QuestSetSection> questToQuestSetSection = new Dictionary<QuestData, QuestSetSection>();
        private readonly Dictionary<QuestData, List<QuestData>> dailyQuestToMutuallyExclusiveQuests = new Dictionary<QuestData, List<QuestData>>();
        private readonly Dictionary<string, HashSet<QuestData>> playerRecordGuidToQuests = new Dictionary<string, HashSet<QuestData>>();
        private readonly HashSet<QuestData> retroactivelyUpdatableQuests = new HashSet<QuestData>();
        private readonly List<QuestData> dailyQuests = new List<QuestData>();
        private readonly List<QuestData> seasonAchievementQuests = new List<QuestData>();
        private readonly List<QuestData> taskQuests = new List<QuestData>();
        private readonly List<QuestData> allQuests = new List<QuestData>();

        public QuestRegistry(GlobalGameData globalGameData)
        {
            // Null containers are skipped here; null sets inside a container are skipped by
            // AddQuestSet.
            foreach (QuestSetContainerData questSetContainerData in globalGameData.GetActiveQuestSetContainers())
            {
                if (questSetContainerData == null)
                {
                    continue;
                }

                foreach (QuestSetData questSetData in questSetContainerData.QuestSetDatas)
                {
                    AddQuestSet(questSetData);
                }
            }

            // These two sets go last, so a quest that also sits in an active container keeps that
            // container's set and section.
            AddQuestSet(globalGameData.GetDailyQuestSetData());
            AddQuestSet(globalGameData.GetAchievementQuestSetData());
        }

        private void AddQuestSet(QuestSetData questSetData)
        {
            if (questSetData == null)
            {
                return;
            }

            foreach (QuestSetSection questSetSection in questSetData.Sections)
            {
                foreach (QuestData questData in questSetSection.Quests)
                {
                    // A single ContainsKey check guards every collection, because a quest is added
                    // to all of them together. A repeated quest is skipped whole, so the Add calls
                    // below never meet a duplicate key.
                    if (questData == null || questToQuestSet.ContainsKey(questData))
                    {
                        continue;
                    }

                    questToQuestSet.Add(questData, questSetData);
                    questToQuestSetSection.Add(questData, questSetSection);
                    allQuests.Add(questData);

                    // Quest types other than these three are kept only in allQuests and the two
                    // maps.
                    switch (questData.QuestType)
                    {
                        case QuestType.Daily:
                            dailyQuests.Add(questData);
                            // The daily quests of one section are variants of each other, so only
                            // one of them may be rolled on the same day.
                            if (questSetSection.Quests.Count > 1)
                            {
                                // Stores the section's own list rather than a copy, so every daily
                                // quest of the section maps to that same list, itself included.
                                // For example, a section holding A, B and C gives three entries
                                // that all point to one three-item list, while a section with one
                                // quest gives none.
                                dailyQuestToMutuallyExclusiveQuests.Add(questData, questSetSection.Quests);
                            }
                            break;
                        case QuestType.Season_Achievement:
                            seasonAchievementQuests.Add(questData);
                            break;
                        case QuestType.Task:
                            taskQuests.Add(questData);
                            break;
                    }

                    AddPlayerRecords(questData);
                }
            }
        }

        /// <summary>
        /// A quest is influenced by the records its sub-objectives count; it can be updated
        /// retroactively when one of them keeps its value beyond the objective.
        /// </summary>
        private void AddPlayerRecords(QuestData questData)
        {
            foreach (QuestObjectiveData objectiveData in questData.Objectives)
            {
                foreach (QuestSubObjectiveData subObjectiveData in objectiveData.SubObjectives)
                {
                    PlayerRecordVariableData playerRecord = subObjectiveData.PlayerRecord;
                    if (playerRecord == null)
                    {
                        continue;
                    }

                    // Keyed by the record's guid string, so record assets sharing a guid share one
                    // set. The HashSet keeps a quest only once even when several of its
                    // sub-objectives count the same record.
                    if (!playerRecordGuidToQuests.TryGetValue(playerRecord.Guid, out HashSet<QuestData> quests))
                    {
                        quests = new HashSet<QuestData>();
                        playerRecordGuidToQuests.Add(playerRecord.Guid, quests);
                    }
                    quests.Add(questData);

                    if (playerRecord.Lifetime != PlayerRecordVariableLifetime.QuestObjectiveOnly)
                    {
                        retroactivelyUpdatableQuests.Add(questData);
                    }
                }
            }
        }

        public bool TryGetQuestSetForQuest(QuestData questData, out QuestSetData questSetData)
        {
            // Assigned first because the && may skip TryGetValue and an out parameter must be set
            // on every path; a null quest returns false with null.
            questSetData = null;
            return questData != null && questToQuestSet.TryGetValue(questData, out questSetData);
        }

        public bool TryGetQuestSetSectionForQuest(QuestData questData, out QuestSetSection questSetSection)
        {
            questSetSection = null;
            return questData != null && questToQuestSetSection.TryGetValue(questData, out questSetSection);
        }

        /// <summary>
        /// The list is shared by every quest it contains, so two daily quests are exclusive when
        /// they give back the same list.
        /// </summary>
        public bool TryGetMutuallyExclusiveQuestListForDailyQuest(QuestData questData, out List<QuestData> questList)
        {
            // No null check here, so questData must not be null, since Dictionary.TryGetValue
            // throws on a null key. Non-daily quests and daily quests alone in their section
            // return false.
            return dailyQuestToMutuallyExclusiveQuests.TryGetValue(questData, out questList);
        }

        public bool CanPlayerRecordInfluenceQuest(PlayerRecordVariableData playerRecordVariableData, QuestData questData)
        {
            // False when the record's guid is unknown or its set lacks the quest. The record must
            // not be null, because its Guid is read first.
            return playerRecordGuidToQuests.TryGetValue(playerRecordVariableData.Guid, out HashSet<QuestData> quests) && quests.Contains(questData);
        }

        public bool CanQuestBeUpdatedRetroactively(QuestData questData)
        {
            return retroactivelyUpdatableQuests.Contains(questData);
        }

        /// <summary>
        /// Returns the internal list itself, in registration order, not a copy; the other two list
        /// getters do the same.
        /// </summary>
        public IReadOnlyList<QuestData> GetDailyQuests()
        {
            return dailyQuests;
        }

        public IReadOnlyList<QuestData> GetSeasonAchievementQuests()
        {
            return seasonAchievementQuests;
        }

        public IReadOnlyList<QuestData> GetTaskQuests()
        {
            return taskQuests;
        }

        /// <summary>
        /// Appends to results without clearing it.
        /// </summary>
        public void GetQuestsGivenFromInteractable(InteractableData interactableData, List<QuestData> results)
        {
            // A linear scan over every registered quest that matches by giver guid rather than by
            // reference, so results come in registration order.
            foreach (QuestData questData in allQuests)
            {
                if (questData.InteractableGiver != null && questData.InteractableGiver.Guid == interactableData.Guid)
                {
                    results.Add(questData);
                }
            }
        }

        /// <summary>
        /// Appends the quests whose giver is reached through this book or chunk choice
        /// interactable, without clearing results.
        /// </summary>
        public void GetQuestsGivenFromMapDirectionInteractable(InteractableData interactableData, List<QuestData> results)
        {
            foreach (QuestData questData in allQuests)
            {
                QuestSubObjectiveMapChoiceTowardsObjectiveData giverMapChoiceData = questData.GiverMapChoiceData;
                if (giverMapChoiceData == null)
                {
                    continue;
                }

                // Either the book choice or the chunk choice may match; a quest that matches both
                // is still added only once because of the ||.
                if ((giverMapChoiceData.BookChoiceInteractable != null && giverMapChoiceData.BookChoiceInteractable.Guid == interactableData.Guid)
                    || (giverMapChoiceData.ChunkChoiceInteractable != null && giverMapChoiceData.ChunkChoiceInteractable.Guid == interactableData.Guid))
                {
                    results.Add(questData);
                }
            }
        }
    }
}
