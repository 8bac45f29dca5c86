/*
 * Builds per-quest progress snapshots for an entity's tracked quests from read-only world state
 * and the asset library, and decides whether the entity has no incomplete non-run quest tracked.
 * AreQuestsUntracked reads the tracked quest ids, passes them to CollectQuestInformation to build
 * ActiveQuestInfo entries, and then counts them through GetNumActiveNonRunQuests, which filters
 * with FindQuestsMatchingCriteria. Scratch lists come from GenericPools and are handed back by the
 * using declarations when each method exits. CollectPendingItemDraftQuestRewards separately pairs
 * quest data with active quest draft contexts that still hold an active item draft for the player.
 */
using System;
using System.Collections.Generic;
using LansaLix.Ares.SharedSOs;
using LansaLix.SharedDataLoader;

namespace LansaLix.Ares
{

    public static class ObjectivesHelper
    {
        /// <summary>
        /// Predicate that FindQuestsMatchingCriteria applies to each quest to decide whether it is
        /// kept.
        /// </summary>
        public delegate bool QuestCriteriaMatcher(ActiveQuestInfo questInfo);

        /// <summary>
        /// Counts entries whose quest data is not RunOnly and that are not complete; for example,
        /// with three entries where one is run-only and one is complete, the result is 1.
        /// </summary>
        public static int GetNumActiveNonRunQuests(IReadOnlyList<ActiveQuestInfo> activeQuests)
        {
            using var _0 = GenericPools.GetList<ActiveQuestInfo>(out var quests);
            int result = 0;

            FindQuestsMatchingCriteria(activeQuests, quests, (i) => i.QuestData.RunOnly == false);

            result = 0;
            foreach (var quest in quests)
            {
                if (quest.IsComplete == false)
                {
                    result++;
                }
            }
            return result;
        }

        /// <summary>
        /// Results are cleared first, so the list holds only matches, kept in input order. Passing
        /// the same list as both input and results would empty it before it is read.
        /// </summary>
        public static void FindQuestsMatchingCriteria(IReadOnlyList<ActiveQuestInfo> activeQuests, List<ActiveQuestInfo> results, QuestCriteriaMatcher matcher)
        {
            results.Clear();
            foreach (var quest in activeQuests)
            {
                if (matcher.Invoke(quest))
                {
                    results.Add(quest);
                }
            }
        }

        /// <summary>
        /// Returns false early when the quest log has no unfinished quests available. Otherwise it
        /// returns true only if no tracked quest is both non-run and incomplete.
        /// </summary>
        public static bool AreQuestsUntracked(EntityHandle entityHandle, QuestSystem.State.IReadonly questSystemStateRo, WorldEngine.IReadonly worldEngineRo, WorldState.IReadonly worldStateRo, LansaLix.SharedDataLoader.AssetLibrary assetLibrary)
        {
            if (!questSystemStateRo.AreAnyUnfinishedQuestLogQuestsAvailable)
            {
                return false;
            }

            using var _0 = GenericPools.GetList<string>(out var trackedQuestIds);
            using var _1 = GenericPools.GetList<ActiveQuestInfo>(out var activeQuestInfo);

            QuestDB.IReadonly questDbRo = worldStateRo.GetQuestDBRo();
            questDbRo.GetAllTrackedQuests(entityHandle, trackedQuestIds);

            CollectQuestInformation(entityHandle, trackedQuestIds, activeQuestInfo, worldEngineRo, worldStateRo, assetLibrary, questDbRo);

            int numActiveQuests = GetNumActiveNonRunQuests(activeQuestInfo);

            return numActiveQuests == 0;
        }

        /// <summary>
        /// Clears the output, then adds one entry for each tracked id that resolves to QuestData, a
        /// quest set and a set section. Ids that fail any of these lookups are skipped without
        /// error.
        /// </summary>
        public static void CollectQuestInformation(EntityHandle entityHandle, IReadOnlyList<string> trackedQuestIds, List<ActiveQuestInfo> activeQuestInfo, WorldEngine.IReadonly worldEngineRo, WorldState.IReadonly worldStateRo, LansaLix.SharedDataLoader.AssetLibrary assetLibrary, QuestDB.IReadonly questDbRo)
        {
            activeQuestInfo.Clear();

            using var _ = GenericPools.GetList(out var trackedQuests, trackedQuestIds);

            // Required progress for each sub-objective is scaled by this world's maximum player
            // count.
            int maxPlayerCount = worldStateRo.GetWorldGenerationDBRo().GetMaxPlayerCount();

            for (int i = 0; i < trackedQuests.Count; i++)
            {
                string questId = trackedQuests[i];
                if (assetLibrary.TryGetData<QuestData>(questId, out QuestData questData) &&
                    assetLibrary.GetQuestRegistry().TryGetQuestSetForQuest(questData, out QuestSetData questSetData) &&
                    assetLibrary.GetQuestRegistry().TryGetQuestSetSectionForQuest(questData, out QuestSetSection questSetSection))
                {
                    QuestObjectiveData questObjectiveData = QuestHelper.CurrentQuestObjective(entityHandle, questData, worldStateRo);

                    // A fresh list is used here rather than a pooled one because it is handed to
                    // the ActiveQuestInfo being built.
                    List<SubObjectiveProgressInfo> subObjectivesInfo = new List<SubObjectiveProgressInfo>();

                    if (questObjectiveData != null)
                    {
                        using var ___ = GenericPools.GetList<QuestObjectiveData>(out var previousObjectives);
                        int objectiveIndex = questData.Objectives.IndexOf(questObjectiveData);
                        // Walks backward from the current objective and stops when the objective
                        // at the current index has ClearPreviousObjectivesInHUD set. For
                        // objectives A, B, C with C current and only B flagged: C is unflagged, so
                        // B is added; B is flagged, so A is never added, leaving [B]. If IndexOf
                        // returns -1, the first condition fails, so no index is read.
                        while (objectiveIndex - 1 >= 0 && questData.Objectives[objectiveIndex].ClearPreviousObjectivesInHUD == false)
                        {
                            // Inserting at the front keeps the earlier objectives in their
                            // original order.
                            previousObjectives.Insert(0, questData.Objectives[objectiveIndex - 1]);
                            objectiveIndex--;
                        }

                        foreach (QuestObjectiveData objectivePrevData in previousObjectives)
                        {
                            foreach (QuestSubObjectiveData questSubObjective in objectivePrevData.SubObjectives)
                            {
                                int require = questSubObjective.GetRequiredProgressForPlayerCount(maxPlayerCount);
                                // Earlier objectives are reported as finished, with progress equal
                                // to the requirement and completion allowed.
                                subObjectivesInfo.Add(new SubObjectiveProgressInfo(questSubObjective, objectivePrevData, require, require, true));
                            }
                        }

                        foreach (QuestSubObjectiveData questSubObjective in questObjectiveData.SubObjectives)
                        {
                            // Only the current objective's sub-objectives read their stored
                            // progress and their per-entity completion permission.
                            int progress = questDbRo.FindQuestSubObjectiveProgress(entityHandle, questId, questSubObjective.Id);
                            int require = questSubObjective.GetRequiredProgressForPlayerCount(maxPlayerCount);
                            bool isAllowed = QuestHelper.IsSubObjectiveCompletionAllowed(entityHandle, questId, questSubObjective, worldStateRo);
                            subObjectivesInfo.Add(new SubObjectiveProgressInfo(questSubObjective, questObjectiveData, progress, require, isAllowed));
                        }
                    }

                    bool isQuestTracked = questDbRo.GetIsQuestTracked(entityHandle, questId);
                    bool isDirty = questDbRo.IsQuestDirty(entityHandle, questId);
                    bool isActive = questDbRo.IsQuestActive(entityHandle, questId);
                    bool isComplete = QuestHelper.QuestFinished(entityHandle, questData, worldEngineRo, worldStateRo, assetLibrary);
                    bool isQuestUnlocked = QuestHelper.IsQuestUnlocked(entityHandle, questData, worldEngineRo, worldStateRo, assetLibrary);
                    // Entries built here are never marked as dev quests.
                    bool isDevQuest = false;

                    var info = new ActiveQuestInfo(questData, questSetData, questSetSection, questObjectiveData, subObjectivesInfo, maxPlayerCount, isActive, isQuestTracked, isDirty, isQuestUnlocked, isComplete, isDevQuest);
                    activeQuestInfo.Add(info);
                }
            }
        }

        /// <summary>
        /// Clears the result, then adds a pair for each active draft context that is a quest
        /// context, has an active item draft for this player, and whose quest id resolves to
        /// QuestData.
        /// </summary>
        public static void CollectPendingItemDraftQuestRewards(EntityHandle playerUnitHandle, List<(QuestData questData, EntityHandle draftContextHandle)> result, WorldState.IReadonly worldStateRo, LansaLix.SharedDataLoader.AssetLibrary assetLibrary)
        {
            DraftContextDB.IReadonly draftContextRo = worldStateRo.GetDraftContextDBRo();
            ItemDraftDB.IReadonly itemDraftDbRo = worldStateRo.GetItemDraftDBRo();

            result.Clear();

            foreach (EntityHandle draftContextHandle in draftContextRo.GetActiveDraftContextHandles())
            {
                // there exists an item draft that matches this quest completion context
                if (draftContextRo.TryGetIsQuest(draftContextHandle, out bool isQuest, out string questId) &&
                    isQuest &&
                    itemDraftDbRo.DoesActiveItemDraftExist(playerUnitHandle, draftContextHandle) &&
                    assetLibrary.TryGetData(questId, out QuestData questData))
                {
                    // found a quest reward that has not been claimed by the player
                    result.Add((questData, draftContextHandle));
                }
            }
        }
    }
}
