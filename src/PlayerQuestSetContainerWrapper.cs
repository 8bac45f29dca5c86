/*
 * Groups the player-side wrappers of the quest sets in one quest set container and answers
 * questions about them as a whole. It reports whether any set is selected, tracked, or holds
 * milestones, season achievements or a given category, and whether all sets are locked or
 * story-complete. It also sums the per-set quest counts. Most queries scan questSetWrappers in
 * list order and stop at the first match, so list order decides which set is returned.
 * PlayerQuestsWrapper fills the list and sorts it, and flips isExpanded. GetVerifyHash folds the
 * container guid, every set wrapper and the expanded flag into the running hash.
 */
using System.Collections.Generic;
using LansaLix.Ares.SharedSOs;
using UnityEngine.Localization;

namespace LansaLix;

public sealed class PlayerQuestSetContainerWrapper : IVerifyHash
{
    public readonly QuestSetContainerData questSetContainerData;
    /// <summary>
    /// Order matters here: PlayerQuestsWrapper sorts this list so sets with isStoryComplete false
    /// come before those with it true, and TryGetFirstIncompleteQuestSet picks by position.
    /// </summary>
    public readonly List<PlayerQuestSetWrapper> questSetWrappers = new();
    public bool isExpanded;

    public PlayerQuestSetContainerWrapper(QuestSetContainerData setQuestSetContainerData)
    {
        this.questSetContainerData = setQuestSetContainerData;
    }

    /// <summary>
    /// Returns the first set whose isComplete is false; if every set is complete it falls back to
    /// the first set in the list, so it returns false only when the list is empty. Example: [A
    /// complete, B incomplete] gives B, [A complete, B complete] gives A.
    /// </summary>
    public bool TryGetFirstIncompleteQuestSet(out PlayerQuestSetWrapper firstIncompleteSet)
    {
        PlayerQuestSetWrapper fallbackSet = null;
        firstIncompleteSet = null;
        foreach (var questSetWrapper in questSetWrappers)
        {
            if (fallbackSet == null)
            {
                fallbackSet = questSetWrapper;
            }

            if (questSetWrapper.isComplete) continue;
            firstIncompleteSet = questSetWrapper;
            break;
        }

        // Applies the fallback only when no incomplete set was found in the loop.
        firstIncompleteSet ??= fallbackSet;
        return firstIncompleteSet != null;
    }

    public bool TryGetSelectedQuestSetWrapper(out PlayerQuestSetWrapper selectedSet)
    {
        selectedSet = null;
        foreach (var questSetWrapper in questSetWrappers)
        {
            if (!questSetWrapper.isSelected) continue;
            selectedSet = questSetWrapper;
            break;
        }

        return selectedSet != null;
    }

    public bool ContainsMilestones()
    {
        var containsMilestones = false;
        foreach (var questSetWrapper in questSetWrappers)
        {
            if (!questSetWrapper.ContainsMilestones()) continue;
            containsMilestones = true;
            break;
        }

        return containsMilestones;
    }

    public bool ContainsSeasonAchievements()
    {
        var containsSeasonAchievements = false;
        foreach (var questSetWrapper in questSetWrappers)
        {
            if (!questSetWrapper.ContainsSeasonAchievements()) continue;
            containsSeasonAchievements = true;
            break;
        }

        return containsSeasonAchievements;
    }

    public bool ContainsDailyQuests()
    {
        return ContainsQuestSetCategory(QuestSetCategory.Daily);
    }

    /// <summary>
    /// Matches on the set data's Category only; ContainsDailyQuests is this check with the Daily
    /// category.
    /// </summary>
    public bool ContainsQuestSetCategory(QuestSetCategory questSetCategory)
    {
        var containsQuestSetCategory = false;
        foreach (var questSetWrapper in questSetWrappers)
        {
            if (questSetWrapper.questSetData.Category != questSetCategory) continue;
            containsQuestSetCategory = true;
            break;
        }

        return containsQuestSetCategory;
    }

    /// <summary>
    /// Starts at true and clears on the first unlocked set, so the container counts as locked only
    /// when every set is locked, and an empty container counts as locked.
    /// </summary>
    public bool IsLocked()
    {
        var isLocked = true;
        foreach (var questSetWrapper in questSetWrappers)
        {
            if (questSetWrapper.isLocked) continue;
            isLocked = false;
            break;
        }

        return isLocked;
    }

    public bool IsSelected()
    {
        var isSelected = false;
        foreach (var questSetWrapper in questSetWrappers)
        {
            if (!questSetWrapper.isSelected) continue;
            isSelected = true;
            break;
        }

        return isSelected;
    }

    public bool IsTracked()
    {
        var isTracked = false;
        foreach (var questSetWrapper in questSetWrappers)
        {
            if (!questSetWrapper.IsTracked()) continue;
            isTracked = true;
            break;
        }

        return isTracked;
    }
    
    /// <summary>
    /// Passes both flags unchanged to each set and adds up the three counts; all three start at
    /// zero, so an empty container reports 0, 0, 0.
    /// </summary>
    public void GetNumQuests(out int completedQuests, out int visibleQuests, out int totalQuests, bool includeLockedQuests, bool includeSubObjectives)
    {
        completedQuests = visibleQuests = totalQuests = 0;
        foreach (var questSetWrapper in questSetWrappers)
        {
            questSetWrapper.GetNumQuests(out var currentQuests, out var currentVisibleQuests, out var currentTotalQuests, includeLockedQuests, includeSubObjectives);
            completedQuests += currentQuests;
            visibleQuests += currentVisibleQuests;
            totalQuests += currentTotalQuests;
        }
    }

    /// <summary>
    /// Returns false at the first set that is not story-complete; an empty container returns true.
    /// </summary>
    public bool GetIsStoryProgressionComplete()
    {
        foreach (var questSetWrapper in questSetWrappers)
        {
            if (questSetWrapper.isStoryComplete) continue;

            return false;
        }

        return true;
    }

    /// <summary>
    /// The order of these Advance calls is part of the hash value, so reordering them changes every
    /// resulting hash.
    /// </summary>
    public int GetVerifyHash(VerifyHash verifyHash)
    {
        verifyHash.Advance(questSetContainerData.Guid);
        verifyHash.AdvanceList(questSetWrappers);
        verifyHash.Advance(isExpanded);
        return verifyHash.hash;
    }
}
