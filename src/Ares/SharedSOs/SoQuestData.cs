/*
 * Holds the authored configuration of one quest and its objectives as serialized Unity data.
 * QuestData is a BaseData asset with the quest's text, Ink story reference, icons, objective list,
 * giver and endpoint interactables, player-record condition lists, rewards and display and
 * tracking flags. QuestObjectiveData is the serializable element of its objectives list. It groups
 * sub-objectives with HUD and composite-progress settings. Most properties simply return their
 * field, but a few derive values: reward amounts fall back to zero, Passive, RunOnly and Daily are
 * read from QuestType, and icon addresses come from addressable runtime keys. QuestData's
 * sub-objective lookup walks the objectives in list order, and each objective can scale its
 * required progress by player count.
 */
using LansaLix;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.Serialization;
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace LansaLix.Ares.SharedSOs
{
    /// <summary>
    /// Properties typed List return the backing list instance itself, so a caller that adds to
    /// Objectives or a condition or player-record list changes this asset's serialized data. The
    /// IReadOnlyList properties hand out the same lists behind a read-only interface.
    /// </summary>
    [LocTable("SoQuestDataStringTable")]
    public sealed class QuestData : BaseData, INameable, IAssetAddressIcon
    {
        #region Init Data
        /// <summary>
        /// Read through NameKey, which turns a null into an empty string, and shown in DebugName
        /// next to the asset name and Guid.
        /// </summary>
        [Localize(false)]
        [SerializeField] private string displayName = string.Empty;
        [SerializeField] private bool hideDisplayName;
        [SerializeField] private QuestType questType;
        [SerializeField] private string descriptionTextKnot = string.Empty;
        [SerializeField] private string completionTextKnot = string.Empty;
        /// <summary>
        /// Lets values serialized under the field name turnInText load into turnInObjectiveText.
        /// Removing the attribute would stop such assets from filling this field.
        /// </summary>
        [FormerlySerializedAs("turnInText")]
        [SerializeField][Localize(false)] private string turnInObjectiveText = string.Empty;
        [SerializeField] private bool useObjectiveTextIfPassive;
        [SerializeField][Localize(false)] private string shortDescriptionText = string.Empty;
        [Localize(false)]
        [SerializeField] private string questLogDescriptionText = string.Empty;
        [Localize(false)]
        [SerializeField] private string unlockRequirementsText = string.Empty;
        [SerializeField] private List<PlayerRecordConditionalText> conditionalUnlockRequirementsText = new List<PlayerRecordConditionalText>();
        [Localize(false)]
        [SerializeField] private string preObjectiveText = string.Empty;
        [SerializeField]
        [Localize(false)] private string tooltipTextOverride = string.Empty;
        [SerializeField] private AssetReference inkJSON = null;
        /// <summary>
        /// Only the runtime key of this reference is used. AssetAddressIcon returns it when it is a
        /// string and returns an empty string otherwise; victoryBoardIcon is read the same way.
        /// </summary>
        [SerializeField] private AssetReferenceSprite milestoneIcon = null;
        [SerializeField] private AssetReferenceSprite victoryBoardIcon = null;
        [SerializeField] private QuestFmvType questFmvType = QuestFmvType.None;
        [SerializeField] private bool showTurnInAsObjective = false;
        /// <summary>
        /// Order matters here: TryGetSubObjectiveDataWithId walks these objectives front to back
        /// and returns the first sub-objective whose Id matches.
        /// </summary>
        [SerializeField] private List<QuestObjectiveData> objectives = new List<QuestObjectiveData>();
        [SerializeField] private int level = 0;
        [SerializeField] private AbilityData associatedAbilityData = null;
        [SerializeField] private QuestAbilityType questAbilityType;

        //Interactable Progress
        [Header("Giver & Endpoint")]
        [SerializeField] private InteractableData interactableGiver = null;
        [SerializeField][AssertNotNull] private InteractableData interactableEndpoint = null;
        [SerializeField] private PlayerRecordVariableData activePlayerRecord = null;

        //Map Choice
        [Header("Give & Endpoint Map Choice Data")]
        [SerializeField] private QuestSubObjectiveMapChoiceTowardsObjectiveData giverMapChoiceData = new QuestSubObjectiveMapChoiceTowardsObjectiveData();
        [SerializeField] private QuestSubObjectiveMapChoiceTowardsObjectiveData endpointMapChoiceData = new QuestSubObjectiveMapChoiceTowardsObjectiveData();
        
        //Player Record Progress
        [Header("Player Record")]
        [SerializeField] private List<QuestUnlockCondition> unhideConditions = new();
        [SerializeField] private List<QuestUnlockCondition> unlockConditions = new();
        [SerializeField] private List<QuestUnlockCondition> prohibitionConditions = new();
        [SerializeField] private List<PlayerRecordVariableData> acceptancePlayerRecords = new List<PlayerRecordVariableData>();
        [SerializeField] private List<PlayerRecordVariableData> completionPlayerRecords = new List<PlayerRecordVariableData>();
        [SerializeField] private List<PlayerRecordVariableData> secondaryCompletionPlayerRecords = new List<PlayerRecordVariableData>();
        [SerializeField] private List<PlayerRecordVariableData> failurePlayerRecords = new List<PlayerRecordVariableData>();
        
        //Rewards
        [Header("Season")]
        [Tooltip("Indicates whether this quest should use seasonal UI.")]
        [SerializeField] private bool seasonal;
        [SerializeField] private LootTableData completionLootTableDropReward = null;
        [Header("Rewards")]
        [SerializeField] private List<QuestCompletionItemReward> completionItemRewards = new List<QuestCompletionItemReward>();
        /// <summary>
        /// May be left null; the Completion*Reward properties then report zero instead of
        /// dereferencing it.
        /// </summary>
        [SerializeField] private QuestXPGoldRewardData xpGoldRewardData = null;
        [SerializeField] private QuestFriendshipRewardData friendshipRewardData = null;
        [SerializeField] private List<AbilityData> unlockedAbilityRewards = new List<AbilityData>();
        [SerializeField] private List<EquipmentData> unlockedItemRewards = new List<EquipmentData>();
        [Localize(false)]
        [SerializeField] private string rewardsLockedText = string.Empty;
        /// <summary>
        /// Reachable only through TryGetItemDraftReward, which pairs the value with a non-null
        /// check.
        /// </summary>
        [SerializeField] private ItemDraftData itemDraftReward = null;
        [SerializeField] private List<CosmeticData> cosmeticRewards = new List<CosmeticData>();
        [SerializeField] private List<StatusEffectData> statusEffectsToApplyOnAcceptance = new List<StatusEffectData>();

        //Params
        [Header("Params")]
        [Tooltip("When the quest is completed, it is automatically turned in, rather than requiring you to turn it in")]
        [SerializeField] private bool autoComplete = false;
        [Tooltip("For quests that can be replayed repeatedly; primarily used for run quests. Do not use this for daily quests.")]
        [SerializeField] private bool repeatable = false;
        [Tooltip("Most passive quests are auto-completed or turned in at a common place using a different flow. " +
            "This flag forces the quest to use the standard turn-in flow.")]
        [SerializeField] private bool passiveQuestUsesStandardTurnInFlow = false;
        [Tooltip("Specifies platform achievement information for quests that serve as achievements.")]
        [SerializeField] private QuestAchievementData questAchievementData = new QuestAchievementData();
        [SerializeField][Tooltip("If this is set, do not instantiate the QuestItemUI if there is no progress to be shown")] private bool showHiddenIfNoProgress = false;
        [SerializeField][Tooltip("If this is set, do not instantiate the QuestItemUI if the quest is locked")] private bool hideIfLocked = false;
        [Tooltip("If this is set, do not instantiate the QuestItemUI if the quest is completed")]
        [SerializeField] private bool hideIfCompleted = false;
        [Tooltip("Determines the frequency of quest progress notifications")]
        [SerializeField] private QuestNotificationLevel notificationLevel;
        [SerializeField][Tooltip("If set, the quest will not be trackable either automatically or through player action")]
        private bool untrackable = false;
        [SerializeField][Tooltip("If set, the quest will be automatically tracked, regardless of whether or not a different quest is currently tracked.")]
        private bool forceTrack = false;
        [SerializeField][Tooltip("Don't consider this quest for auto-acceptance after turning in another quest.")] 
        private bool ignoreAutoAccept = false;
        [Tooltip("If this is a run quest, the incoming party must have at least one class in this list OR one trinket in runQuestTrinketRequirement")]
        [SerializeField] private List<CharacterClassData> runQuestCharacterClassRequirement = new List<CharacterClassData>();
        [Tooltip("If this is a run quest, the incoming party must have at least one trinket in this list OR one class in runQuestCharacterClassRequirement")]
        [SerializeField] private List<TrinketData> runQuestTrinketRequirement = new List<TrinketData>();

        //Deprecated
        [FormerlySerializedAs("obsolete")]
        [Header("Deprecated")]
        [SerializeField]
        [Tooltip("The quest is no longer relevant to the game because of design reasons. Do not use this for seasonal quests that get removed prior to a transition, there are other workflows for that.")]
        private bool deprecated = false;

        #endregion Init Data


        #region Properties
        /// <summary>
        /// Never returns null, since a null displayName falls back to an empty string.
        /// </summary>
        public string NameKey => displayName ?? string.Empty;
        public string DebugName => $"QuestData-{name} ({NameKey} {Guid})";
        public bool HideDisplayName => hideDisplayName;
        public QuestType QuestType => questType;
        public bool Seasonal => seasonal;
        public bool UseObjectiveTextIfPassive => useObjectiveTextIfPassive;
        public AssetReference InkJSON => inkJSON;
        /// <summary>
        /// Both icon addresses go through the null-conditional and the as-cast. A missing reference
        /// or a non-string RuntimeKey yields an empty string rather than null or an exception.
        /// </summary>
        public string AssetAddressIcon => milestoneIcon?.RuntimeKey as string ?? string.Empty;
        public string AssetAddressVictoryBoardIcon => victoryBoardIcon?.RuntimeKey as string ?? string.Empty;
        public string DescriptionTextKnot => descriptionTextKnot;
        public string CompletionTextKnot => completionTextKnot;
        public string TurnInObjectiveText => turnInObjectiveText;
        public bool ShowTurnInAsObjective => showTurnInAsObjective;
        public string ShortDescriptionText => shortDescriptionText;
        public string QuestLogDescriptionText => questLogDescriptionText;
        public string UnlockRequirementsText => unlockRequirementsText;
        public IReadOnlyList<PlayerRecordConditionalText> ConditionalUnlockRequirementsText => conditionalUnlockRequirementsText;
        public string PreObjectiveText => preObjectiveText;
        public string TooltipTextOverride => tooltipTextOverride;
        public int Level => level;
        public QuestFmvType QuestFmvType => questFmvType;
        public List<QuestObjectiveData> Objectives => objectives;
        public AbilityData AssociatedAbilityData => associatedAbilityData;
        public QuestAbilityType QuestAbilityType => questAbilityType;
        public InteractableData InteractableGiver => interactableGiver;
        public InteractableData InteractableEndpoint => interactableEndpoint;
        public QuestSubObjectiveMapChoiceTowardsObjectiveData GiverMapChoiceData => giverMapChoiceData;
        public QuestSubObjectiveMapChoiceTowardsObjectiveData EndpointMapChoiceData => endpointMapChoiceData;
        public List<QuestUnlockCondition> UnhideConditions => unhideConditions;
        public List<QuestUnlockCondition> UnlockConditions => unlockConditions;
        public List<QuestUnlockCondition> ProhibitionConditions => prohibitionConditions;
        public List<PlayerRecordVariableData> AcceptancePlayerRecords => acceptancePlayerRecords;
        public List<PlayerRecordVariableData> CompletionPlayerRecords => completionPlayerRecords;
        public List<PlayerRecordVariableData> SecondaryCompletionPlayerRecords => secondaryCompletionPlayerRecords;
        public List<QuestCompletionItemReward> CompletionItemRewards => completionItemRewards;
        public List<PlayerRecordVariableData> FailurePlayerRecords => failurePlayerRecords;

        public QuestXPGoldRewardData XpGoldRewardData => xpGoldRewardData;
        /// <summary>
        /// XP is an int while the three gold amounts are longs; each falls back to 0 when
        /// xpGoldRewardData is null.
        /// </summary>
        public int CompletionXPReward => (xpGoldRewardData == null) ? 0 : xpGoldRewardData.CompletionXPReward;
        public long CompletionGoldReward => (xpGoldRewardData == null) ? 0 : xpGoldRewardData.CompletionGoldReward;
        public long CompletionRunGoldReward => (xpGoldRewardData == null) ? 0 : xpGoldRewardData.CompletionRunGoldReward;
        public long CompletionTrinketGoldReward => (xpGoldRewardData == null) ? 0 : xpGoldRewardData.CompletionTrinketGoldReward;

        public QuestFriendshipRewardData FriendshipRewardData => friendshipRewardData;
        public LootTableData CompletionLootTableDropReward => completionLootTableDropReward;
        public IReadOnlyList<AbilityData> UnlockedAbilityRewards => unlockedAbilityRewards;
        public IReadOnlyList<EquipmentData> UnlockedItemRewards => unlockedItemRewards;
#pragma warning disable CS0108
        public string RewardsLockedText => rewardsLockedText;
#pragma warning restore CS0108
        /// <summary>
        /// Returns true only when a draft reward is assigned. The out value is set either way, to
        /// null when none is assigned.
        /// </summary>
        public bool TryGetItemDraftReward(out ItemDraftData value)
        {
            value = itemDraftReward;
            return itemDraftReward != null;
        }
        public IReadOnlyList<CosmeticData> CosmeticRewards => cosmeticRewards;
        public IReadOnlyList<StatusEffectData> StatusEffectsToApplyOnAcceptance => statusEffectsToApplyOnAcceptance;

        public bool AutoComplete => autoComplete;
        public bool Repeatable => repeatable;
        public bool PassiveQuestUsesStandardTurnInFlow => passiveQuestUsesStandardTurnInFlow;
        public bool ShowHiddenIfNoProgress => showHiddenIfNoProgress;
        public bool HideIfLocked => hideIfLocked;
        public bool HideIfCompleted => hideIfCompleted;
        public QuestNotificationLevel NotificationLevel => notificationLevel;

        /// <summary>
        /// These three flags come from QuestType alone. Passive covers Season_Achievement, Task and
        /// Daily, so a quest that reports Daily also reports Passive.
        /// </summary>
        public bool RunOnly => QuestType == QuestType.RunOnly;
        public bool Passive => QuestType == QuestType.Season_Achievement || QuestType == QuestType.Task || QuestType == QuestType.Daily;
        public bool Daily => QuestType == QuestType.Daily;

        public PlayerRecordVariableData ActivePlayerRecord => activePlayerRecord;
        public bool Untrackable => untrackable;
        public bool ForceTrack => forceTrack;
        public bool IgnoreAutoAccept => ignoreAutoAccept;
        public IReadOnlyList<CharacterClassData> RunQuestCharacterClassRequirement => runQuestCharacterClassRequirement;
        public IReadOnlyList<TrinketData> RunQuestTrinketRequirement => runQuestTrinketRequirement;
        public QuestAchievementData QuestAchievementData => questAchievementData;


        /// <summary>
        /// Reads return the serialized flag directly. Writes go through EditorOnlySetter.Set with
        /// the field passed by ref instead of assigning it here.
        /// </summary>
        public bool Deprecated
        {
            get => deprecated;
            set { EditorOnlySetter.Set(ref deprecated, value); }
        }
        #endregion Properties


        #region Utils
        /// <summary>
        /// Linear search over every sub-objective of every objective, in list order, so its cost
        /// grows with the total sub-objective count. The first match wins, so a duplicate Id later
        /// in the lists is never returned. With no objectives or no match it returns false and sets
        /// the out value to null.
        /// </summary>
        public bool TryGetSubObjectiveDataWithId(string id, out QuestSubObjectiveData subObjectiveData)
        {
            foreach (QuestObjectiveData e in objectives)
            {
                foreach(QuestSubObjectiveData f in e.SubObjectives)
                {
                    // Uses string equality, which is ordinal and case-sensitive, so a null id
                    // matches a sub-objective whose Id is also null.
                    if(f.Id == id)
                    {
                        subObjectiveData = f;
                        return true;
                    }
                }
            }
            subObjectiveData = null;
            return false;
        }
        #endregion Utils
    }

    /// <summary>
    /// One entry of QuestData.objectives, serialized inline in the owning quest asset. It holds its
    /// sub-objectives plus HUD, player-record and composite-progress settings.
    /// </summary>
    [Serializable]
    public sealed class QuestObjectiveData
    {
        #region Init Data
        [SerializeField] private List<QuestSubObjectiveData> subObjectives = new List<QuestSubObjectiveData>();
        /// <summary>
        /// Defaults to true for newly created entries, unlike the other flags in this class, which
        /// default to false.
        /// </summary>
        [SerializeField] private bool clearPreviousObjectivesInHUD = true;
        [SerializeField] private PlayerRecordVariableData activePlayerRecord = null;
        [Space]
        [SerializeField] private bool isCompositeObjective = false;
        [SerializeField][Localize(false)] private string compositeObjectiveDescription = string.Empty;
        /// <summary>
        /// The base amount for composite progress. It is not exposed as a property and is read only
        /// by GetCompositeObjectiveRequiredProgressForPlayerCount.
        /// </summary>
        [SerializeField] private int compositeObjectiveRequiredProgress = 0;
        /// <summary>
        /// Multipliers indexed by player count minus one: entry 0 applies to one player and entry 1
        /// to two players. Counts past the end use the last entry, and counts below one use the
        /// first.
        /// </summary>
        [SerializeField] private List<FixedPointy.Fix> compositeObjectiveRequiredProgressScalePerPlayerCount = new List<FixedPointy.Fix>();
        [SerializeField] private bool hideCompositveObjectiveCount = false;
        [Space]
        [SerializeField] private bool trackRelatedPassives = false;
        #endregion Init Data

        #region Properties
        /// <summary>
        /// Returns the serialized list itself, which QuestData.TryGetSubObjectiveDataWithId
        /// iterates when looking up a sub-objective by Id.
        /// </summary>
        public List<QuestSubObjectiveData> SubObjectives => subObjectives;
        public bool ClearPreviousObjectivesInHUD => clearPreviousObjectivesInHUD;
        public PlayerRecordVariableData ActivePlayerRecord => activePlayerRecord;
        public bool IsCompositeObjective => isCompositeObjective;
        public string CompositeObjectiveDescription => compositeObjectiveDescription;
        public bool HideCompositveObjectiveCount => hideCompositveObjectiveCount;
        public bool TrackRelatedPassives => trackRelatedPassives;
        #endregion Properties

        #region Utils
        /// <summary>
        /// Does not check IsCompositeObjective; it scales whatever required progress is set.
        /// Example: with multipliers [1, 1.5, 2] and required progress 10, two players give index 1
        /// and 1.5 × 10 = 15. Five players clamp to index 2 for 20, and a count of 0 or less clamps
        /// to index 0 for 10. An empty multiplier list returns 10 unchanged.
        /// </summary>
        public int GetCompositeObjectiveRequiredProgressForPlayerCount(int playerCount)
        {
            if(compositeObjectiveRequiredProgressScalePerPlayerCount.Count > 0)
            {
                // The Count > 0 check above guarantees Count - 1 is at least 0. Math.Clamp needs
                // this because it throws when the maximum is below the minimum.
                int index = Math.Clamp(playerCount - 1, 0, compositeObjectiveRequiredProgressScalePerPlayerCount.Count - 1);

                // The product is computed in FixedPointy's Fix type. The int base is cast to Fix
                // first, and the result is converted back with ToInt.
                return FixedPointy.FixedPointyExtensions.ToInt(compositeObjectiveRequiredProgressScalePerPlayerCount[index] * (FixedPointy.Fix)compositeObjectiveRequiredProgress);
            }
            else
            {
                return compositeObjectiveRequiredProgress;
            }
        }
        #endregion Utils
    }
}
