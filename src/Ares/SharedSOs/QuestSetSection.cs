/*
 * Serializable plain class, embedded in a quest set, that groups quests under a title and carries
 * its own text keys plus unhide and unlock condition lists. It has no behavior beyond exposing
 * these fields, and the condition and quest lists are returned as the live serialized lists.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace LansaLix.Ares.SharedSOs
{
    /// <summary>
    /// A titled group of quests inside a quest set, with its own hide and lock conditions.
    /// </summary>
    [Serializable]
    public sealed class QuestSetSection
    {
        [SerializeField][Localize(false)] private string title = string.Empty;
        [SerializeField][Localize(false)] private string description = string.Empty;
        [SerializeField][Localize(false)] private string lockedText = string.Empty;
        [SerializeField] private List<PlayerRecordConditionalText> conditionalLockedText = new List<PlayerRecordConditionalText>();
        [SerializeField] private List<QuestUnlockCondition> unhideConditions = new();
        [SerializeField] private List<QuestUnlockCondition> unlockConditions = new();
        [SerializeField] private List<QuestData> quests = new List<QuestData>();

        public string TitleKey => title;
        public string DescriptionKey => description;
        public string LockedTextKey => lockedText;
        /// <summary>
        /// Only this list is wrapped read-only; the list properties below return the serialized
        /// lists themselves.
        /// </summary>
        public IReadOnlyList<PlayerRecordConditionalText> ConditionalLockedText => conditionalLockedText;
        public List<QuestUnlockCondition> UnhideConditions => unhideConditions;
        public List<QuestUnlockCondition> UnlockConditions => unlockConditions;
        public List<QuestData> Quests => quests;
    }
}
