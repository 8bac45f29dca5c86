/*
 * Builds, for one player entity, a tree of quest set containers, quest sets, sections and active
 * quest infos. The tree comes from the active containers in the global game data, filtered by
 * unhide conditions and flagged by unlock and completion checks. After construction the other
 * methods work on that cached tree. They refresh the quest infos and untracked flag, choose which
 * containers are expanded and which set is selected, and count tracked quests. SelectQuestSet sets
 * the selection flag on every set in every container at once, so the open methods end with only
 * the sets of one quest set data selected. GetVerifyHash covers the whole tree through the nested
 * wrappers' own hashes.
 */
using System.Collections.Generic;
using LansaLix.Ares;
using LansaLix.Ares.SharedSOs;
using LansaLix.SharedDataLoader;
using UnityEngine.Localization;

namespace LansaLix;

public sealed class PlayerQuestsWrapper : IVerifyHash
{
    /// <summary>
    /// One entry per active container, added even when every set in it was hidden and its set list
    /// is empty.
    /// </summary>
    public readonly List<PlayerQuestSetContainerWrapper> questSetContainerWrappers = new();
    public EntityHandle entityHandle;
    public bool areQuestsUntracked;

    /// <summary>
    /// Sets and sections whose unhide conditions fail are skipped entirely. Lock flags are the
    /// negation of the unlock conditions. Quest infos are read only for unlocked sections and only
    /// for quests ShouldQuestShowInUI accepts. The locked text keys for both set and section come
    /// from GetFirstApplicableTextKeyFromList, which is passed the conditional list and the plain
    /// LockedTextKey. Both strings use the set's localization table.
    /// </summary>
    public PlayerQuestsWrapper(EntityHandle playerEntityHandle, QuestSystem.State.IReadonly questSystemStateRo, RunTrackingSystem.State.IReadonly runTrackingSystemStateRo, 
        LansaLix.Ares.WorldEngine.IReadonly worldEngineRo,  LansaLix.Ares.WorldState.IReadonly worldStateRo, AssetLibrary assetLibrary)
    {
        var questSetContainerDatas = assetLibrary.GetOrLoadGlobalGameData().GetActiveQuestSetContainers();
        entityHandle = playerEntityHandle;
        areQuestsUntracked = ObjectivesHelper.AreQuestsUntracked(playerEntityHandle, questSystemStateRo, worldEngineRo, worldStateRo, assetLibrary);
        foreach (var questSetContainerData in questSetContainerDatas)
        {
            var setContainerWrapper = new PlayerQuestSetContainerWrapper(questSetContainerData);
            foreach (var questSetData in questSetContainerData.QuestSetDatas)
            {
                var isUnhidden = QuestHelper.AreAllQuestRecordConditionsMet(playerEntityHandle, questSetData.UnhideConditions, worldEngineRo, worldStateRo, assetLibrary);
                if (!isUnhidden) continue;
                    
                var isLocked = !QuestHelper.AreAllQuestRecordConditionsMet(playerEntityHandle, questSetData.UnlockConditions, worldEngineRo, worldStateRo, assetLibrary);
                var textKey = PlayerRecordQuerySystem.GetFirstApplicableTextKeyFromList(playerEntityHandle, questSetData.ConditionalLockedText, questSetData.LockedTextKey, worldEngineRo, worldStateRo, assetLibrary);
                // The same completion check runs twice, with the last argument false for
                // isComplete and true for the story-complete flag.
                var isComplete = QuestHelper.IsQuestSetComplete(playerEntityHandle, questSetData, worldEngineRo, worldStateRo, assetLibrary, false);
                var isComplateStory = QuestHelper.IsQuestSetComplete(playerEntityHandle, questSetData, worldEngineRo, worldStateRo, assetLibrary, true);
                
                var localizedString = new LocalizedString(questSetData.GetLocTableName(), textKey);
                var questSetWrapper = new PlayerQuestSetWrapper(questSetData, isLocked, isComplete, isComplateStory, localizedString);
                foreach (var questSectionData in questSetData.Sections)
                {
                    var isSectionUnhidden = QuestHelper.AreAllQuestRecordConditionsMet(playerEntityHandle, questSectionData.UnhideConditions, worldEngineRo, worldStateRo, assetLibrary);
                    if (!isSectionUnhidden) continue;
                        
                    var isSectionLocked = !QuestHelper.AreAllQuestRecordConditionsMet(playerEntityHandle, questSectionData.UnlockConditions, worldEngineRo, worldStateRo, assetLibrary);
                    var questSectionTextKey = PlayerRecordQuerySystem.GetFirstApplicableTextKeyFromList(playerEntityHandle, questSectionData.ConditionalLockedText, questSectionData.LockedTextKey, worldEngineRo, worldStateRo, assetLibrary);
                    var questSectionWrapper  = new PlayerQuestSetSectionWrapper(questSectionData, isSectionLocked, new LocalizedString(questSetData.GetLocTableName(), questSectionTextKey));
                        
                    if (!isSectionLocked)
                    {
                        foreach (var quest in questSectionData.Quests)
                        {
                            var isQuestVisible = QuestHelper.ShouldQuestShowInUI(playerEntityHandle, quest, worldEngineRo, worldStateRo, assetLibrary);
                            if (!isQuestVisible) continue;
                            var questInfo = QuestClientHelper.GetActiveQuestInfo(quest, playerEntityHandle, runTrackingSystemStateRo, worldEngineRo, worldStateRo, assetLibrary);
                            questSetWrapper.isDirty |= questSetWrapper.isDirty;
                            // A tracked quest marks its set selected and its container expanded,
                            // so several sets can start selected when tracked quests span sets;
                            // TryGetSelectedQuestSetWrapper then returns the first.
                            questSetWrapper.isSelected |= questInfo.IsTracked;
                            setContainerWrapper.isExpanded |= questInfo.IsTracked;
                            questSectionWrapper.activeQuestInfos.Add(questInfo);
                        }
                    }

                    questSetWrapper.questCategoryWrappers.Add(questSectionWrapper);
                }

                setContainerWrapper.questSetWrappers.Add(questSetWrapper);
            }
                    
            // false sorts before true, so sets not yet story-complete come first. List.Sort is not
            // stable, so sets with the same flag may not keep the data's order.
            setContainerWrapper.questSetWrappers.Sort((a, b) => a.isStoryComplete.CompareTo(b.isStoryComplete));

            questSetContainerWrappers.Add(setContainerWrapper);
        }
    }

    /// <summary>
    /// Returns the first container holding a selected set, together with that container's first
    /// selected set.
    /// </summary>
    public bool TryGetSelectedQuestSetWrapper(out PlayerQuestSetContainerWrapper selectedContainer, out PlayerQuestSetWrapper selectedSet)
    {
        selectedContainer = null;
        selectedSet = null;
        foreach (var questSetContainerWrapper in questSetContainerWrappers)
        {
            if (!questSetContainerWrapper.TryGetSelectedQuestSetWrapper(out var questSetWrapper)) continue;
            selectedContainer = questSetContainerWrapper;
            selectedSet = questSetWrapper;
            break;
        }

        return selectedContainer != null && selectedSet != null;
    }

    /// <summary>
    /// Replaces each cached info with a fresh one built from its QuestData. The tree shape, lock,
    /// completion, selection and expansion flags are not recomputed, so quests or sections that
    /// became visible or unlocked since construction do not appear until a new wrapper is built.
    /// </summary>
    public void UpdateTracking(QuestSystem.State.IReadonly questSystemStateRo, RunTrackingSystem.State.IReadonly runTrackingSystemStateRo, LansaLix.Ares.WorldEngine.IReadonly worldEngineRo,
        LansaLix.Ares.WorldState.IReadonly worldStateRo, AssetLibrary assetLibrary)
    {
        foreach (var questSetContainerWrapper in questSetContainerWrappers)
        {
            foreach (var questSetWrapper in questSetContainerWrapper.questSetWrappers)
            {
                foreach (var questSection in questSetWrapper.questCategoryWrappers)
                {
                    for (var i = 0; i < questSection.activeQuestInfos.Count; i++)
                    {
                        var activeQuestInfo = questSection.activeQuestInfos[i];
                        questSection.activeQuestInfos[i] = QuestClientHelper.GetActiveQuestInfo(activeQuestInfo.QuestData, entityHandle, runTrackingSystemStateRo, worldEngineRo, worldStateRo, assetLibrary);
                    }
                }
            }
        }
                
        areQuestsUntracked = ObjectivesHelper.AreQuestsUntracked(entityHandle, questSystemStateRo, worldEngineRo, worldStateRo, assetLibrary);
    }

    /// <summary>
    /// Matches containers by reference and handles only the first match. Example: a collapsed
    /// container without daily sets expands, and an expanded one collapses. A container with daily
    /// sets always ends expanded, and its first incomplete set, or its first set if all are
    /// complete, becomes the selected set. Toggling a container without daily sets leaves the
    /// selection as it was.
    /// </summary>
    public void ExpandQuestSetContainer(QuestSetContainerData questSetContainerData)
    {
        PlayerQuestSetWrapper selectedSetWrapper = null;
        foreach (var containerWrapper in questSetContainerWrappers)
        {
            if (containerWrapper.questSetContainerData != questSetContainerData) continue;
            var containsDailyQuests = containerWrapper.ContainsDailyQuests();
            containerWrapper.isExpanded = !containerWrapper.isExpanded || containsDailyQuests;
            if (!containerWrapper.isExpanded || !containerWrapper.ContainsDailyQuests()) break;
            if (!containerWrapper.TryGetFirstIncompleteQuestSet(out var firstIncompleteSet)) break;
            selectedSetWrapper = firstIncompleteSet;
            break;
        }

        if (selectedSetWrapper == null) return;
        SelectQuestSet(selectedSetWrapper.questSetData);
    }

    /// <summary>
    /// Passing data that is in no container clears the selection everywhere.
    /// </summary>
    public void SelectQuestSet(QuestSetData questSetData)
    {
        foreach (var questSetContainerWrapper in questSetContainerWrappers)
        {
            foreach (var questSetWrapper in questSetContainerWrapper.questSetWrappers)
            {
                questSetWrapper.isSelected = questSetWrapper.questSetData == questSetData;
            }
        }
    }
    
    /// <summary>
    /// Collapses every container, including those after the match, since the outer loop never
    /// breaks. It marks the section holding the first matching info for scrolling and selects that
    /// info's set. No container is expanded here, and scrollToQuest flags set earlier are not
    /// cleared.
    /// </summary>
    public void OpenToQuestData(QuestData questData)
    {
        QuestSetData questSetData = null;
                
        foreach (var containerWrapper in questSetContainerWrappers)
        {
            containerWrapper.isExpanded = false;
            foreach (var questSetWrapper in containerWrapper.questSetWrappers)
            {
                foreach (var questCategoryWrapper in questSetWrapper.questCategoryWrappers)
                {
                    foreach (var activeQuestInfo in questCategoryWrapper.activeQuestInfos)
                    {
                        if (activeQuestInfo.QuestData != questData) continue;
                        questSetData = questSetWrapper.questSetData;
                        questCategoryWrapper.scrollToQuest = true;
                        break;
                    }

                    if (questSetData != null)
                    {
                        break;
                    }
                }

                if (questSetData != null)
                {
                    break;
                }
            }
        }

        if (questSetData == null) return;
        SelectQuestSet(questSetData);
    }

    /// <summary>
    /// QuestType.Daily maps to the Daily category and every other type to Core. For Core with
    /// quests tracked, every container with a tracked section is expanded, and the set of the last
    /// tracked section found is selected, since later matches overwrite earlier ones. Otherwise
    /// only the first container holding a set of that category is expanded. Its first incomplete
    /// set is selected, chosen among all its sets rather than only those of the category.
    /// </summary>
    public void OpenToQuestType(QuestType questType)
    {
        QuestSetCategory questSetCategory = questType == QuestType.Daily ? QuestSetCategory.Daily : QuestSetCategory.Core;
        var shouldOpenTrackedQuests = !areQuestsUntracked && questSetCategory == QuestSetCategory.Core;
        QuestSetData firstQuestSetDataFound = null;

        foreach (var containerWrapper in questSetContainerWrappers)
        {
            containerWrapper.isExpanded = false;
            if (shouldOpenTrackedQuests)
            {
                foreach (var questSetWrapper in containerWrapper.questSetWrappers)
                {
                    foreach (var questCategoryWrapper in questSetWrapper.questCategoryWrappers)
                    {
                        if (!questCategoryWrapper.IsTracked()) continue;
                        containerWrapper.isExpanded = true;
                        firstQuestSetDataFound = questSetWrapper.questSetData;
                    }
                }
            }
            else if (containerWrapper.ContainsQuestSetCategory(questSetCategory)
                     && firstQuestSetDataFound == null
                     && containerWrapper.TryGetFirstIncompleteQuestSet(out var firstIncompleteSet))
            {
                containerWrapper.isExpanded = true;
                firstQuestSetDataFound = firstIncompleteSet.questSetData;
            }
        }

        if (firstQuestSetDataFound == null) return;
        SelectQuestSet(firstQuestSetDataFound);
    }
    
    /// <summary>
    /// Counts from the cached infos, so the result reflects the state at construction or at the
    /// last UpdateTracking call.
    /// </summary>
    public int GetNumTrackedQuests()
    {
        var numTrackedQuests = 0;
        foreach (var questSetContainerWrapper in questSetContainerWrappers)
        {
            foreach (var questSetWrapper in questSetContainerWrapper.questSetWrappers)
            {
                foreach (var questCategoryWrapper in questSetWrapper.questCategoryWrappers)
                {
                    foreach (var activeQuestInfo in questCategoryWrapper.activeQuestInfos)
                    {
                        if (!activeQuestInfo.IsTracked) continue;
                        numTrackedQuests++;
                    }
                }
            }
        }

        return numTrackedQuests;
    }

    /// <summary>
    /// Order of Advance calls fixes the hash; the container list contributes each container's own
    /// hash.
    /// </summary>
    public int GetVerifyHash(VerifyHash verifyHash)
    {
        verifyHash.AdvanceList(questSetContainerWrappers);
        verifyHash.Advance(entityHandle);
        verifyHash.Advance(areQuestsUntracked);
        return verifyHash.hash;
    }
}
