/*
 * Holds one quest set's state for a player: the set data, its visible section wrappers, lock,
 * completion, story-completion and selection flags, and the localized text shown while locked.
 * Tracking rolls up from the sections: the set is tracked when any section has a tracked quest
 * info. GetNumQuests builds the progress counts from two sources: the quest infos held in the
 * sections, and every quest listed in the set data. It then removes hidden entries when locked
 * quests are excluded. GetVerifyHash folds the set guid, sections, locked text keys and all flags
 * into the hash.
 */
using System.Collections.Generic;
using System.Linq;
using LansaLix.Ares.SharedSOs;
using UnityEngine;
using UnityEngine.Localization;

namespace LansaLix;

public sealed class PlayerQuestSetWrapper : IVerifyHash
{
    public readonly QuestSetData questSetData;
    /// <summary>
    /// Holds section wrappers, one per section that passed its unhide conditions, in the order of
    /// questSetData.Sections.
    /// </summary>
    public readonly List<PlayerQuestSetSectionWrapper> questCategoryWrappers = new();
    public readonly LocalizedString questLockedLocString;
    public bool isLocked;
    public bool isComplete;
    public bool isStoryComplete;
    public bool isDirty;
    public bool isSelected;

    /// <summary>
    /// The lock and completion flags are taken as given here; PlayerQuestsWrapper computes them
    /// from the player's records.
    /// </summary>
    public PlayerQuestSetWrapper(QuestSetData setQuestSetData, bool setIsLocked, bool setIsComplete, bool setIsStoryComplete, LocalizedString setQuestLockedLocString)
    {
        this.questSetData = setQuestSetData;
        this.isLocked = setIsLocked;
        this.isComplete = setIsComplete;
        this.isStoryComplete = setIsStoryComplete;
        this.questLockedLocString = setQuestLockedLocString;
    }

    public bool ContainsMilestones()
    {
        return questSetData.ContainsMilestones;
    }

    public bool ContainsSeasonAchievements()
    {
        return questSetData.Category == QuestSetCategory.SeasonAchievement;
    }

    public bool IsTracked()
    {
        var isTracked = false;
        foreach (var questCategoryWrapper in questCategoryWrappers)
        {
            if (!questCategoryWrapper.IsTracked()) continue;
            isTracked = true;
            break;
        }

        return isTracked;
    }

    /// <summary>
    /// Order of Advance calls fixes the hash; the locked text contributes only its keys.
    /// </summary>
    public int GetVerifyHash(VerifyHash verifyHash)
    {
        verifyHash.Advance(questSetData.Guid);
        verifyHash.AdvanceList(questCategoryWrappers);
        verifyHash.AdvanceList(questLockedLocString.Keys.ToList());
        verifyHash.Advance(isLocked);
        verifyHash.Advance(isComplete);
        verifyHash.Advance(isStoryComplete);
        verifyHash.Advance(isDirty);
        verifyHash.Advance(isSelected);
        return verifyHash.hash;
    }

    /// <summary>
    /// Counts entries from the held quest infos: a quest with sub-objectives counts once per
    /// sub-objective when includeSubObjectives is set, otherwise once per quest. An entry is
    /// completed when it, or its quest, is complete. It is hidden when its quest is not unlocked or
    /// its section or set is locked. Example with both flags false: set data lists 3 quests, 2
    /// infos are held, one complete and unlocked, one not unlocked. That gives visible 2, completed
    /// 1, hidden 1 and total 3. After removing hidden entries, total is 2, visible is 1, and
    /// completed stays 1.
    /// </summary>
    public void GetNumQuests(out int completedQuests, out int visibleQuests, out int totalQuests, bool includeLockedQuests, bool includeSubObjectives)
    {
        var hiddenQuests = 0;

        completedQuests = totalQuests = visibleQuests = 0;

        var isQuestSetLocked = isLocked;

        foreach (var categoryWrapper in questCategoryWrappers)
        {
            var isQuestSectionLocked = categoryWrapper.isLocked;
            foreach (var info in categoryWrapper.activeQuestInfos)
            {
                // Each sub-objective counts as its own visible and total entry.
                if (includeSubObjectives && info.SubObjectiveProgress.Count > 0)
                {
                    foreach (var progress in info.SubObjectiveProgress)
                    {
                        visibleQuests++;
                        totalQuests++;

                        if (progress.IsFinished() || info.IsComplete)
                        {
                            completedQuests++;
                        }

                        if (!info.IsUnlocked || isQuestSectionLocked || isQuestSetLocked)
                        {
                            hiddenQuests++;
                        }
                    }
                    // Skips the whole-quest counting below so a quest with sub-objectives is not
                    // counted twice.
                    continue;
                }

                visibleQuests++;
                if (info.IsComplete)
                {
                    completedQuests++;
                }

                // Hidden entries are still counted as visible here; they are only subtracted when
                // includeLockedQuests is false.
                if (info.IsUnlocked && !isQuestSectionLocked && !isQuestSetLocked) continue;
                hiddenQuests++;
            }
        }

        // Total quests are still included in the quest tracker, even if they should be hidden
        foreach (var questSection in questSetData.Sections)
        {
            foreach (var questData in questSection.Quests)
            {
                totalQuests++;
            }
        }

        // Both values are clamped at zero after subtracting the hidden count; completedQuests is
        // never reduced.
        if (!includeLockedQuests)
        {
            totalQuests = Mathf.Max(totalQuests - hiddenQuests, 0);
            visibleQuests = Mathf.Max(visibleQuests - hiddenQuests, 0);
        }

        // With sub-objectives included, the total is replaced by the visible count, discarding the
        // per-quest total built from the set data.
        if (!includeSubObjectives) return;
        totalQuests = visibleQuests;
    }
}
