/*
 * Holds one section of a quest set that passed its unhide conditions, with its lock flag, the
 * localized text shown while it is locked, and the quest infos listed under it. IsTracked is true
 * when any listed quest info is tracked. scrollToQuest is raised by
 * PlayerQuestsWrapper.OpenToQuestData on the section holding the requested quest. GetVerifyHash
 * hashes the quest infos, the locked string's keys and both flags in that order.
 */
using System.Collections.Generic;
using System.Linq;
using LansaLix.Ares.SharedSOs;
using UnityEngine.Localization;

namespace LansaLix;

public sealed class PlayerQuestSetSectionWrapper : IVerifyHash
{
    public readonly QuestSetSection questSetSection;
    /// <summary>
    /// PlayerQuestsWrapper adds infos only for sections that were unlocked when it was built and
    /// only for quests shown in the UI, so a locked section starts with this list empty.
    /// </summary>
    public readonly List<ActiveQuestInfo> activeQuestInfos = new();
    public readonly LocalizedString sectionLockedLocString;
    public bool isLocked;
    public bool scrollToQuest;

    public PlayerQuestSetSectionWrapper(QuestSetSection setQuestSetSection, bool setIsLocked, LocalizedString setSectionLockedLocString)
    {
        this.questSetSection = setQuestSetSection;
        this.isLocked = setIsLocked;
        this.sectionLockedLocString = setSectionLockedLocString;
    }

    public bool IsTracked()
    {
        var isTracked = false;
        foreach (var activeQuestInfo in activeQuestInfos)
        {
            if (!activeQuestInfo.IsTracked) continue;
            isTracked = true;
            break;
        }

        return isTracked;
    }

    public int GetVerifyHash(VerifyHash verifyHash)
    {
        verifyHash.AdvanceList(activeQuestInfos);
        // Only the keys of the localized string are hashed.
        verifyHash.AdvanceList(sectionLockedLocString.Keys.ToList());
        verifyHash.Advance(isLocked);
        verifyHash.Advance(scrollToQuest);
        return verifyHash.hash;
    }
}
