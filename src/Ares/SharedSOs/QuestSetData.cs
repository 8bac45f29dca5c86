/*
 * Stores the serialized data of one quest set: localization keys for its name, description and
 * locked text, flags for season reset and passive tracking, three lists of unlock-style
 * conditions, and the sections that hold its quests. Callers read the condition and section lists
 * directly. Unlike the text keys, these lists are returned as mutable lists, so anything added or
 * removed at runtime changes the asset's loaded data.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AddressableAssets;

namespace LansaLix.Ares.SharedSOs
{
    /// <summary>
    /// A quest set shown in the logbook: its sections of quests, the conditions that unhide and
    /// unlock it, and the conditions that complete its story.
    /// </summary>
    [LocTable("SoQuestSetDataStringTable")]
    public sealed class QuestSetData : BaseData, INameable, IDescribeable, IAssetAddressIcon
    {
        [Localize(false)]
        [SerializeField] private string displayName = string.Empty;
        [Localize(false)]
        [SerializeField] private string description = string.Empty;
        [Localize(false)]
        [SerializeField] private string lockedText = string.Empty;
        /// <summary>
        /// Locked texts paired with player record conditions, stored apart from the single
        /// lockedText key.
        /// </summary>
        [SerializeField] private List<PlayerRecordConditionalText> conditionalLockedText = new List<PlayerRecordConditionalText>();
        [SerializeField] private AssetReferenceSprite assetAddressIcon;
        [SerializeField] private QuestSetCategory category;
        [SerializeField] private bool containsMilestones;
        [Tooltip("Progress of the quests in this set is cleared when a new season starts")]
        [SerializeField] private bool resetProgressOnSeasonTransition;
        [Tooltip("Tracking a passive quest of this set tracks the whole set")]
        [SerializeField] private bool extendingPassiveAutoTrackingToEntireSet;
        /// <summary>
        /// Unhide and unlock conditions are separate lists of the same QuestUnlockCondition type;
        /// this asset only stores them.
        /// </summary>
        [SerializeField] private List<QuestUnlockCondition> unhideConditions = new();
        [SerializeField] private List<QuestUnlockCondition> unlockConditions = new();
        /// <summary>
        /// When empty, the story counts as complete once the set's quests are.
        /// </summary>
        [SerializeField] private List<QuestUnlockCondition> storyProgressionCompleteConditions = new();
        /// <summary>
        /// Each section carries its own hide and lock conditions on top of the set's.
        /// </summary>
        [SerializeField] private List<QuestSetSection> sections = new List<QuestSetSection>();

        public string NameKey => displayName;
        public string DescriptionKey => description;
        public string LockedTextKey => lockedText;
        /// <summary>
        /// Joins the type name, the asset's name, the name key and Guid into one identifying
        /// string.
        /// </summary>
        public string DebugName => $"{nameof(QuestSetData)}-{name} ({NameKey} {Guid})";
        public IReadOnlyList<PlayerRecordConditionalText> ConditionalLockedText => conditionalLockedText;
        public string AssetAddressIcon => assetAddressIcon?.RuntimeKey as string ?? string.Empty;
        public QuestSetCategory Category => category;
        public bool ContainsMilestones => containsMilestones;
        public bool ResetProgressOnSeasonTransition => resetProgressOnSeasonTransition;
        public bool ExtendingPassiveAutoTrackingToEntireSet => extendingPassiveAutoTrackingToEntireSet;
        /// <summary>
        /// Returns the serialized list itself rather than a read-only view, unlike
        /// ConditionalLockedText.
        /// </summary>
        public List<QuestUnlockCondition> UnhideConditions => unhideConditions;
        public List<QuestUnlockCondition> UnlockConditions => unlockConditions;
        public List<QuestUnlockCondition> StoryProgressionCompleteConditions => storyProgressionCompleteConditions;
        public List<QuestSetSection> Sections => sections;
    }
}
