/*
 * Describes one sub-objective as serialized data and computes how much progress it needs for a
 * given party size. The fields fall into groups: what the sub-objective tracks and how long its
 * progress lasts, requirements that gate counting, completion blockers, and interaction, item drop
 * and map guidance data held in nested serializable classes. GetRequiredProgressForPlayerCount is
 * the only logic. It picks a fixed-point scale by player count and multiplies the base target, or
 * returns the plain target when no scales are set. Everything else is returned as stored, most
 * lists as live mutable lists.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace LansaLix.Ares.SharedSOs
{
    /// <summary>
    /// One tracked goal of a quest objective: progress comes from updates of PlayerRecord, counted
    /// only while every requirement below is met.
    /// </summary>
    [Serializable]
    public sealed class QuestSubObjectiveData
    {
        #region Init Data
        /// <summary>
        /// Each newly created instance gets a fresh value from GuidProvider at field
        /// initialization; Unity deserialization then loads the stored id over it, so existing
        /// sub-objectives keep their id.
        /// </summary>
        [SerializeField][Guid] private string id = GuidProvider.Asset.CreateGuid(true);
        [SerializeField][Localize(false)] private string description = string.Empty;
        [SerializeField] private bool showCount = true;
        [SerializeField] private bool obfuscateSubobjectiveUntilCompleted = false;
        /// <summary>
        /// The player record variable whose updates drive this sub-objective; flagged by
        /// AssertNotNull because the field defaults to null.
        /// </summary>
        [SerializeField][AssertNotNull] private PlayerRecordVariableData playerRecord = null;
        /// <summary>
        /// This is the base target. When per-player-count scales are set, it is multiplied by them
        /// rather than used directly.
        /// </summary>
        [SerializeField] private int requiredProgress = 1;
        /// <summary>
        /// Entry i applies to a party of i+1 players. Leaving the list empty disables scaling.
        /// </summary>
        [SerializeField] private List<FixedPointy.Fix> requiredProgressScalePerPlayerCount = new List<FixedPointy.Fix>();
        [SerializeField] private QuestSubObjectiveProgressLifetime progressLifetime = QuestSubObjectiveProgressLifetime.Always;
        [Tooltip("Progress made by any party member counts for everyone on this quest")]
        [SerializeField] private bool sharedSubObjective = false;

        [Header("Requirements")]
        [SerializeField] private bool requirementsMustBeMetByAllPartyMembers = false;
        [SerializeField] private bool mustBeInCombat = false;
        [SerializeField] private bool requiredRankModeOnly = false;
        /// <summary>
        /// Stage, item, ability and status effect requirements are stored as GUID strings picked
        /// through the ScriptableObjectToGuid attributes, not as direct asset references, so they
        /// must be resolved by id.
        /// </summary>
        [ScriptableObjectToGuid("Required Stage", typeof(WorldGen.Stage))]
        [SerializeField] private string requiredStage = string.Empty;
        [Tooltip("0 means any tier")]
        [SerializeField] private int requiredTier = 0;
        /// <summary>
        /// Stored as a direct asset reference, unlike requiredStage; null by default.
        /// </summary>
        [SerializeField] private DifficultyTierData requiredDifficultyTierData = null;
        [SerializeField] private ClassRequirementData characterClassData = new ClassRequirementData();
        [ScriptableObjectToGuidList("Required Items", typeof(EquipmentData))]
        [SerializeField] private List<string> requiredItems = new List<string>();
        [ScriptableObjectToGuidList("Required Abilities", typeof(AbilityData))]
        [SerializeField] private List<string> requiredAbilities = new List<string>();
        [ScriptableObjectToGuidList("Required Status Effects", typeof(StatusEffectData))]
        [SerializeField] private List<string> requiredStatusEffects = new List<string>();
        [SerializeField] private List<PlayerRecordCondition> requiredPlayerRecordConditions = new List<PlayerRecordCondition>();

        [Header("Completion Blockers")]
        [SerializeField] private List<QuestSubObjectiveCompletionBlocker> blockCompletionConditions = new List<QuestSubObjectiveCompletionBlocker>();
        /// <summary>
        /// Same lifetime type as progressLifetime, but it applies to the completion blockers' own
        /// progress.
        /// </summary>
        [SerializeField] private QuestSubObjectiveProgressLifetime completionBlockerProgressLifetime = QuestSubObjectiveProgressLifetime.Always;

        [Header("Interaction & Items")]
        [SerializeField] private InteractionRequirementData interactionData = new InteractionRequirementData();
        [SerializeField] private ItemDropData itemData = new ItemDropData();
        /// <summary>
        /// A single loot entry referenced for removal when the sub-objective completes; null by
        /// default.
        /// </summary>
        [SerializeField] private LootData itemToClearUponCompletion = null;
        [SerializeField] private QuestSubObjectiveMapChoiceTowardsObjectiveData mapTowardsObjectiveData = new QuestSubObjectiveMapChoiceTowardsObjectiveData();
        #endregion Init Data

        #region Properties
        public string Id => id;
        public string Description => description;
        public bool ShowCount => showCount;
        public bool ObfuscateSubobjectiveUntilCompleted => obfuscateSubobjectiveUntilCompleted;
        public PlayerRecordVariableData PlayerRecord => playerRecord;
        public QuestSubObjectiveProgressLifetime ProgressLifetime => progressLifetime;
        public bool SharedSubObjective => sharedSubObjective;
        public bool RequirementsMustBeMetByAllPartyMembers => requirementsMustBeMetByAllPartyMembers;
        public bool MustBeInCombat => mustBeInCombat;
        public bool RequiredRankModeOnly => requiredRankModeOnly;
        public string RequiredStage => requiredStage;
        public int RequiredTier => requiredTier;
        public DifficultyTierData RequiredDifficultyTierData => requiredDifficultyTierData;
        public ClassRequirementData CharacterClassData => characterClassData;
        /// <summary>
        /// These list properties return the serialized lists themselves, so runtime edits change
        /// the loaded data; only BlockCompletionConditions is exposed read-only.
        /// </summary>
        public List<string> RequiredItems => requiredItems;
        public List<string> RequiredAbilities => requiredAbilities;
        public List<string> RequiredStatusEffects => requiredStatusEffects;
        public List<PlayerRecordCondition> RequiredPlayerRecordConditions => requiredPlayerRecordConditions;
        public IReadOnlyList<QuestSubObjectiveCompletionBlocker> BlockCompletionConditions => blockCompletionConditions;
        public QuestSubObjectiveProgressLifetime CompletionBlockerProgressLifetime => completionBlockerProgressLifetime;
        public InteractionRequirementData InteractionData => interactionData;
        public ItemDropData ItemData => itemData;
        public LootData ItemToClearUponCompletion => itemToClearUponCompletion;
        public QuestSubObjectiveMapChoiceTowardsObjectiveData MapTowardsObjectiveData => mapTowardsObjectiveData;
        #endregion Properties

        #region Utils
        /// <summary>
        /// Same scaling as QuestObjectiveData.GetCompositeObjectiveRequiredProgressForPlayerCount:
        /// player count 1 uses the first scale, counts past the list reuse the last one.
        /// </summary>
        public int GetRequiredProgressForPlayerCount(int playerCount)
        {
            // An empty scale list means no scaling, so the raw requiredProgress is returned for
            // any player count, including zero or a negative count.
            if (requiredProgressScalePerPlayerCount.Count > 0)
            {
                // Player count maps to index count minus one, clamped into the list. With three
                // scales, 1 player uses index 0, 3 players use index 2, 5 players also use index
                // 2, and 0 or a negative count falls back to index 0.
                int index = Math.Clamp(playerCount - 1, 0, requiredProgressScalePerPlayerCount.Count - 1);
                // The multiplication runs in fixed point before converting to int. With scales [1,
                // 1.5, 2] and requiredProgress 4, two players need 1.5 × 4 = 6 and three need 2 ×
                // 4 = 8; a fractional product depends on how ToInt rounds.
                return FixedPointy.FixedPointyExtensions.ToInt(requiredProgressScalePerPlayerCount[index] * (FixedPointy.Fix)requiredProgress);
            }
            else
            {
                return requiredProgress;
            }
        }
        #endregion Utils

        /// <summary>
        /// Which classes may advance the sub-objective; with RequiresSpecificClass off, any class.
        /// </summary>
        [Serializable]
        public sealed class ClassRequirementData
        {
            /// <summary>
            /// The class is stored both as a CharacterClassType value and as a list of
            /// CharacterClassData assets; both are kept whatever requiresSpecificClass says.
            /// </summary>
            [SerializeField] private bool requiresSpecificClass = false;
            [SerializeField] private CharacterClassType characterClassType;
            [SerializeField] private List<CharacterClassData> specificCharacterClasses = new List<CharacterClassData>();

            public bool RequiresSpecificClass => requiresSpecificClass;
            public CharacterClassType CharacterClassType => characterClassType;
            public List<CharacterClassData> SpecificCharacterClasses => specificCharacterClasses;
        }

        /// <summary>
        /// An interactable the player must use to advance the sub-objective, and what using it
        /// grants.
        /// </summary>
        [Serializable]
        public sealed class InteractionRequirementData
        {
            /// <summary>
            /// All fields here default to off or null, so a new sub-objective needs no interaction
            /// until one is configured.
            /// </summary>
            [SerializeField] private bool requiresInteraction = false;
            [SerializeField] private InteractableData interactable = null;
            [SerializeField] private bool hideInteractionIndicator = false;
            [SerializeField] private LootTableData lootTableDropReward = null;
            [SerializeField] private bool dropLootOnPlayer = false;
            [SerializeField] private NpcDialogueEventData dialogEventToPlayOnInteraction = null;

            public bool RequiresInteraction => requiresInteraction;
            public InteractableData Interactable => interactable;
            public bool HideInteractionIndicator => hideInteractionIndicator;
            public LootTableData LootTableDropReward => lootTableDropReward;
            public bool DropLootOnPlayer => dropLootOnPlayer;
            public NpcDialogueEventData DialogEventToPlayOnInteraction => dialogEventToPlayOnInteraction;
        }

        /// <summary>
        /// A quest item that drops from the listed loot tables with DropChance percent while the
        /// sub-objective is active, and whether it must be collected.
        /// </summary>
        [Serializable]
        public sealed class ItemDropData
        {
            /// <summary>
            /// Whether the item must be collected is stored separately from how it drops; lootData
            /// names the item and lootTables are the sources it drops from.
            /// </summary>
            [SerializeField] private bool requiresItemCollection = false;
            [SerializeField] private LootData lootData = null;
            [SerializeField] private List<LootTableData> lootTables = new List<LootTableData>();
            /// <summary>
            /// The Range attribute limits the inspector value to 0–100, and the default of 100
            /// makes the drop certain.
            /// </summary>
            [SerializeField][Range(0, 100)] private int dropChance = 100;

            public bool RequiresItemCollection => requiresItemCollection;
            public LootData LootData => lootData;
            public List<LootTableData> LootTables => lootTables;
            public int DropChance => dropChance;
        }
    }
}
