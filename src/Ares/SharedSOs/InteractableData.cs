/*
 * Serialized definition of a world interactable: localization keys, an addressable asset and hover
 * sprite, collision and selection shapes, an interaction state machine, currency costs,
 * player-record gating and triggers, loot tables, action lists, draft settings, merchant and
 * sea-breach links, and inventory-modification settings. Runtime code reads these through getters
 * and Try methods. The Try methods hand back the stored value with a bool saying whether it is
 * present, and the state-machine lookups also assert when expectToFind is true and nothing is
 * found. Setters route through EditorOnlySetter, except AssetAddress, whose setter always throws.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AddressableAssets;
using FixedPointy;
using LansaLix.Ares.SharedSOs.WorldGen;
using FMODUnity;

namespace LansaLix.Ares.SharedSOs {
    [LocTable("SoInteractableDataStringTable")]
    public sealed class InteractableData : BaseData, IHasInteractionStates, ICollidable, INameable, IDescribeable, IAssetAddress, IAssetAddressIcon
    {
        /// <summary>
        /// Writes go through EditorOnlySetter instead of assigning the field directly.
        /// </summary>
        public string NameKey {
            get => this.interactableName;
            set => EditorOnlySetter.Set(ref this.interactableName, value);
        }
        public string DescriptionKey => this.description;
        /// <summary>
        /// Joins the asset's object name, the raw name key and the Guid; GetDebugName builds the
        /// same shape with a localized name.
        /// </summary>
        public string DebugName => $"InteractableData-{this.name} ({this.NameKey} {this.Guid})";
        public string AssetAddress
        {
            get
            {
                // Returns an empty string when no reference is assigned, even though the field
                // carries AssertNotNull.
                return assetAddress?.AssetGUID ?? string.Empty;
            }

            // required to meet interface requirements, but not used at this time.
            set
            {
                // Every assignment throws NotSupportedException, so only the getter is usable.
                throw new System.NotSupportedException("This is only exposed for editor functionality.");
            }
        }
        /// <summary>
        /// Empty unless a hover sprite is assigned and its runtime key is a string.
        /// </summary>
        public string AssetAddressIcon => this.assetAddressChunkHoverSprite?.RuntimeKey as string ?? string.Empty;

        [SerializeField]
        [LocalizeAttribute(false)]
        private string interactableName = string.Empty;

        [SerializeField]
        [LocalizeAttribute(false)]
        [DescriptionAttribute]
        private string description = string.Empty;

        [SerializeField]
        [AssertNotNull]
        private AssetReference assetAddress;

        /// <summary>
        /// Defaults to 1.0 and is read as Fix by GetInteractionDistanceOverride; whether an
        /// override exists is the separate hasInteractionDistanceOverride flag.
        /// </summary>
        [SerializeField]
        private FixWrapper interactionDistanceOverride = new FixWrapper(1.0f);

        [SerializeField]
        private AssetReferenceSprite assetAddressChunkHoverSprite;

        /// <summary>
        /// New assets start with static capsule collision, with all three numeric arguments set to
        /// 1.0.
        /// </summary>
        [SerializeField]
        private CollisionData collisionData = new CollisionData(CollisionType.Static, CollisionShape.Capsule, 1.0f, 1.0f, 1.0f);

        [SerializeField]
        private InteractionStateMachine interactionStateMachine;

        /// <summary>
        /// Empty by default, which HasCurrencyCost counts as no cost unless showFreeCost is set.
        /// </summary>
        [SerializeField]
        private List<PurchasableDataCurrencyCost> currencyCost = new List<PurchasableDataCurrencyCost>();

        [SerializeField]
        private List<PlayerRecordCondition> transitionGatingPlayerRecordConditions = new List<PlayerRecordCondition>();

        /// <summary>
        /// Kept apart from the list above and exposed through its own property, so callers can
        /// evaluate the two condition sets separately.
        /// </summary>
        [SerializeField]
        private List<PlayerRecordCondition> transitionGatingPlayerRecordConditionsAnyPlayerCanMeet = new List<PlayerRecordCondition>();

        [SerializeField]
        private List<PlayerRecordCondition> playerRecordTransitionTriggers = new List<PlayerRecordCondition>();

        [SerializeField]
        private List<PlayerRecordVariableData> playerRecordsToUpdateOnTransition = new List<PlayerRecordVariableData>();

        /// <summary>
        /// Created here, and TryGetTransitionGatingRequireItemData reads its ItemData without first
        /// checking the condition for null.
        /// </summary>
        [SerializeField]
        private InteractionRequireItemCondition transitionGatingRequireItemCondition = new InteractionRequireItemCondition();

        [SerializeField, Space]
        private bool isSummoner;

        /// <summary>
        /// Another InteractableData, returned by Summoner next to the separate isSummoner flag.
        /// </summary>
        [SerializeField]
        private InteractableData summoner;

        [SerializeField, Space]
        private bool isNpcInteractable;

        [SerializeField]
        private bool isNpcInteractableKwill;

        [SerializeField]
        private bool isVisibleToKwills;

        [SerializeField]
        private bool hasInteractionDistanceOverride;
        [SerializeField]
        private bool hideInCombat;

        [SerializeField]
        [Tooltip("Allows overriding the collision shape used for raycast selection of this interactable")]
        private bool useSelectionShapeOverride = false;

        [SerializeField]
        [Tooltip("Collision data used for raycast selection of this interactable")]
        private SelectionShapeOverride selectionShapeOverride;

        [SerializeField]
        [LocalizeAttribute(false)]
        private string requirementsText = string.Empty;

        [SerializeField]
        private bool hideRequirementsText = false;

        [SerializeField]
        private LootTableData lootTableData;

        [SerializeField]
        private LootTableData sharedLootTableData;

        [SerializeField]
        private List<InteractionStateConditions> initialInteractionStateOverrides = new List<InteractionStateConditions>();

        [SerializeField]
        private StatusEffectEntryData statusEffectEntryData = new StatusEffectEntryData();

        [SerializeField]
        private TargetInfo actionTargetInfo = new TargetInfo();

        [SerializeField]
        private List<ActionDataWrapper> actionDataWrappers = new List<ActionDataWrapper>();

        /// <summary>
        /// Second action list, returned by GetActionDataWrappersForRollFailure, distinct from
        /// actionDataWrappers.
        /// </summary>
        [SerializeField]
        private List<ActionDataWrapper> actionDataWrappersForRollFailure = new List<ActionDataWrapper>();

        [SerializeField]
        private MerchantData merchantData;

        [SerializeField]
        private SeaBreachEventData seaBreachEventData;

        [SerializeField]
        [LocalizeAttribute(false)]
        private string seaBreachFeedbackText = string.Empty;

        [SerializeField]
        private bool rollRandomRunOnlyQuest = false;

        [SerializeField]
        private bool showFreeCost = false;

        [SerializeField]
        private bool isSegmentPortal = false;

        [SerializeField]
        private Stage stageToTransitionTo;

        /// <summary>
        /// The attribute ties this string to gameplay-tag connection descriptors; it is empty by
        /// default.
        /// </summary>
        [SerializeField]
        [ConnectionDescriptorReference(ConnectionDescriptorType.GameplayTag)]
        private string gameplayTagForChunkSelection = string.Empty;

        /// <summary>
        /// Each draft reference defaults to null, and its property returns null until one is
        /// assigned.
        /// </summary>
        [SerializeField]
        private PassiveUpgradeDraftData passiveUpgradeDraftData = null;

        [SerializeField]
        private ItemDraftData itemDraftData = null;

        [SerializeField]
        private AbilityDraftData abilityDraftData = null;

        [SerializeField]
        private AbilityUpgradeDraftData abilityUpgradeDraftData = null;

        [SerializeField]
        private AbilityAscensionDraftData abilityAscensionDraftData = null;

        /// <summary>
        /// Base and max rarities for both draft kinds default to Common, so a new asset starts with
        /// equal base and max.
        /// </summary>
        [SerializeField]
        private RarityType abilityUpgradeDraftBaseRarity = RarityType.Common;

        [SerializeField]
        private RarityType abilityUpgradeDraftMaxRarity = RarityType.Common;

        [SerializeField]
        private RarityType passiveUpgradeDraftBaseRarity = RarityType.Common;

        [SerializeField]
        private RarityType passiveUpgradeDraftMaxRarity = RarityType.Common;

        [SerializeField]
        private List<PassiveUpgradeRarityBoost> passiveUpgradeRarityBoosts = new List<PassiveUpgradeRarityBoost>();

        [SerializeField]
        private bool spawnLootOnPlayer = false;

        [SerializeField]
        private VillainData villainData = null;

        /// <summary>
        /// Both counts default to zero when never set.
        /// </summary>
        [SerializeField]
        private int numAbilitiesToUpgrade;

        [SerializeField]
        private int numUpgradesToApply;

        [SerializeField]
        private RunType runType;

        [SerializeField]
        private CharacterClassData dailyChallengeClass;

        [SerializeField]
        private DecorationData questPromptRedirect = null;

        [SerializeField]
        private bool hideFromRewardDisplay;

        [SerializeField]
        private UniqueInteractionType uniqueInteractionType;

        /// <summary>
        /// Groups the fields below under an Inventory Modifications header in the inspector.
        /// </summary>
        [Header("Inventory Modifications")]
        [SerializeField]
        private List<ActionDataWrapper> equipmentModificationActionWrappers = new List<ActionDataWrapper>();

        [SerializeField]
        private VestigeModificationType vestigeModificationType;

        [SerializeField]
        private RarityType minEquipmentModificationRarity;

        [SerializeField]
        private RarityType maxEquipmentModificationRarity;

        [SerializeField]
        private bool allowUntouchableModification = false;

        [SerializeField]
        private bool requireModificationTaken = false;

        public CollisionData GetCollisionData() => this.collisionData;

        /// <summary>
        /// Writes go through EditorOnlySetter, like the other setters in this class.
        /// </summary>
        public void SetCollisionData(CollisionData setCollisionData)
        {
            EditorOnlySetter.Set(ref this.collisionData, setCollisionData);
        }

        public bool GetUseOverrideSelectionShape() => this.useSelectionShapeOverride;

        public SelectionShapeOverride GetSelectionShapeOverride() => this.selectionShapeOverride;

        public bool HasInteractionDistanceOverride() => this.hasInteractionDistanceOverride;
        public bool HideInCombat() => this.hideInCombat;

        public Fix GetInteractionDistanceOverride() => this.interactionDistanceOverride.ToFix();

        public IReadOnlyList<PurchasableDataCurrencyCost> CurrencyCost => this.currencyCost;
        /// <summary>
        /// Scans the costs and stops at the first entry with a positive CurrencyCost; zero or
        /// negative entries count as no cost. showFreeCost forces true even when every entry is
        /// zero or the list is empty. Example: costs [0, 5] return true at the second entry; costs
        /// [0] with showFreeCost false return false.
        /// </summary>
        public bool HasCurrencyCost() {
            var hasCost = false;
            foreach (PurchasableDataCurrencyCost c in this.currencyCost) {
                if (c.CurrencyCost > 0) {
                    hasCost = true;
                    break;
                }
            }

            return hasCost || this.showFreeCost;
        }

        public IReadOnlyList<PlayerRecordCondition> TransitionGatingPlayerRecordConditions => this.transitionGatingPlayerRecordConditions;
        public IReadOnlyList<PlayerRecordCondition> TransitionGatingPlayerRecordConditionsAnyPlayerCanMeet => this.transitionGatingPlayerRecordConditionsAnyPlayerCanMeet;
        public IReadOnlyList<PlayerRecordCondition> PlayerRecordTransitionTriggers => this.playerRecordTransitionTriggers;
        public IReadOnlyList<PlayerRecordVariableData> PlayerRecordsToUpdateOnTransition => this.playerRecordsToUpdateOnTransition;

        public InteractionRequireItemCondition TransitionGatingRequireItemCondition => this.transitionGatingRequireItemCondition;

        public string RequirementsText => this.requirementsText;
        public bool HideRequirementsText => this.hideRequirementsText;

        /// <summary>
        /// These flag setters also route through EditorOnlySetter.
        /// </summary>
        public bool IsNpcInteractable {
            get => this.isNpcInteractable;
            set => EditorOnlySetter.Set(ref this.isNpcInteractable, value);
        }

        public bool IsNpcInteractableKwill {
            get => this.isNpcInteractableKwill;
            set => EditorOnlySetter.Set(ref this.isNpcInteractableKwill, value);
        }

        public bool IsVisibleToKwills {
            get => this.isVisibleToKwills;
            set => EditorOnlySetter.Set(ref this.isVisibleToKwills, value);
        }

        /// <summary>
        /// Exclusive and shared loot tables are separate fields, and either may be null.
        /// </summary>
        public LootTableData GetExclusiveLootTableData() => this.lootTableData;
        public LootTableData GetSharedLootTableData() => this.sharedLootTableData;
        public StatusEffectEntryData GetStatusEffectEntryData() => this.statusEffectEntryData;

        public TargetInfo GetActionTargetInfo() => this.actionTargetInfo;

        public IReadOnlyList<ActionDataWrapper> GetActionDataWrappers() => this.actionDataWrappers;

        public IReadOnlyList<ActionDataWrapper> GetActionDataWrappersForRollFailure() => this.actionDataWrappersForRollFailure;
        public bool IsSegmentPortal => this.isSegmentPortal;
        public Stage StageToTransitionTo => this.stageToTransitionTo;
        public PassiveUpgradeDraftData PassiveUpgradeDraftData => this.passiveUpgradeDraftData;
        public ItemDraftData ItemDraftData => this.itemDraftData;
        public AbilityDraftData AbilityDraftData => this.abilityDraftData;
        public AbilityUpgradeDraftData AbilityUpgradeDraftData => this.abilityUpgradeDraftData;
        public AbilityAscensionDraftData AbilityAscensionDraftData => this.abilityAscensionDraftData;

        public bool SpawnLootOnPlayer => this.spawnLootOnPlayer;
        public bool RollRandomRunOnlyQuest => this.rollRandomRunOnlyQuest;
        public bool ShowFreeCost => this.showFreeCost;

        public string GameplayTagForChunkSelection => this.gameplayTagForChunkSelection;
        public VillainData VillainData => this.villainData;
        public RarityType AbilityUpgradeDraftBaseRarity => this.abilityUpgradeDraftBaseRarity;
        public RarityType AbilityUpgradeDraftMaxRarity => this.abilityUpgradeDraftMaxRarity;
        public RarityType PassiveUpgradeDraftBaseRarity => this.passiveUpgradeDraftBaseRarity;
        public RarityType PassiveUpgradeDraftMaxRarity => this.passiveUpgradeDraftMaxRarity;
        public IReadOnlyList<PassiveUpgradeRarityBoost> PassiveUpgradeRarityBoosts => this.passiveUpgradeRarityBoosts;
        public int NumAbilitiesToUpgrade => this.numAbilitiesToUpgrade;
        public int NumUpgradesToApply => this.numUpgradesToApply;
        public RunType RunType => this.runType;
        public bool IsSummoner => this.isSummoner;
        public InteractableData Summoner => this.summoner;
        /// <summary>
        /// Returns the stored localization key, not translated text.
        /// </summary>
        public string SeaBreachFeedbackTextKey => this.seaBreachFeedbackText;
        public CharacterClassData DailyChallengeClass => this.dailyChallengeClass;

        public DecorationData QuestPromptRedirect => this.questPromptRedirect;
        public bool HideFromRewardDisplay => this.hideFromRewardDisplay;
        /// <summary>
        /// The property name differs from its field: UniqueInteractionPrompt returns
        /// uniqueInteractionType.
        /// </summary>
        public UniqueInteractionType UniqueInteractionPrompt => this.uniqueInteractionType;
        public IReadOnlyList<ActionDataWrapper> EquipmentModificationActionWrappers => this.equipmentModificationActionWrappers;
        public RarityType MinEquipmentModificationRarity => this.minEquipmentModificationRarity;
        public RarityType MaxEquipmentModificationRarity => this.maxEquipmentModificationRarity;
        public VestigeModificationType VestigeModificationType => this.vestigeModificationType;
        public bool AllowUntouchableModification => this.allowUntouchableModification;
        public bool RequireModificationTaken => this.requireModificationTaken;

        /// <summary>
        /// The out value is the field even when null; the assert fires only when the machine is
        /// missing and expectToFind is true, so optional lookups pass false.
        /// </summary>
        public bool TryGetInteractionStateMachine(out InteractionStateMachine stateMachine, bool expectToFind = true) {
            stateMachine = this.interactionStateMachine;
            bool result = this.interactionStateMachine != null;
            Log.Assert(LogGroups.Gameplay, result || !expectToFind, $"State machine not found in InteractableData {this.interactableName} ({this.Guid})");
            return result;
        }

        /// <summary>
        /// Succeeds only when a machine exists and it reports a default handle.
        /// </summary>
        public bool TryGetDefaultInteractionStateHandle(out InteractionStateHandle stateHandle, bool expectToFind = true) {
            if (this.interactionStateMachine != null && this.interactionStateMachine.TryGetDefaultInteractionStateHandle(out stateHandle)) {
                return true;
            }

            // Reached when the machine is null and also when it has no default state; the out
            // value from a failed inner call is replaced with StateHandleInvalid below.
            Log.Assert(LogGroups.Gameplay, !expectToFind, $"Default state not found in InteractableData {this.interactableName} ({this.Guid})");
            stateHandle = InteractionStateHandle.StateHandleInvalid;
            return false;
        }

        public IReadOnlyList<InteractionStateConditions> InitialInteractionStateOverrides => this.initialInteractionStateOverrides;

        /// <summary>
        /// expectToFind goes to the machine's own lookup and also decides this method's assertion
        /// on failure.
        /// </summary>
        public bool TryGetInteractionStateTransition(InteractionStateTransitionHandle handle, out InteractionStateTransition transition, bool expectToFind = true) {
            if (this.interactionStateMachine != null && this.interactionStateMachine.TryGetInteractionStateTransition(handle, out transition, expectToFind)) {
                return true;
            }

            Log.Assert(LogGroups.Gameplay, !expectToFind, $"Transition {handle} not found in InteractableData {this.interactableName} ({this.Guid})");
            // The out value is reset to null on every failure, overriding whatever the machine's
            // lookup set.
            transition = null;
            return false;
        }
        
        public void SetInteractionStateMachine(InteractionStateMachine machine) {
            EditorOnlySetter.Set(ref this.interactionStateMachine, machine);
        }

        /// <summary>
        /// The out value is the stored field, null when unset, and the bool says whether it is
        /// assigned.
        /// </summary>
        public bool TryGetMerchantData(out MerchantData value) {
            value = this.merchantData;
            return value != null;
        }

        /// <summary>
        /// Same pattern as TryGetMerchantData: the field goes out as is, and the bool reports
        /// whether it is set.
        /// </summary>
        public bool TryGetSeaBreachEventData(out SeaBreachEventData value) {
            value = this.seaBreachEventData;
            return value != null;
        }

        /// <summary>
        /// Succeeds only when the gating condition names item data and that data yields loot
        /// through TryGetLoot; TryGetLoot's second output is discarded, and item is null on every
        /// failure path.
        /// </summary>
        public bool TryGetTransitionGatingRequireItemData(out IItemable item) {
            if (this.transitionGatingRequireItemCondition.ItemData != null && this.transitionGatingRequireItemCondition.ItemData.TryGetLoot(out item, out var _)) {
                return true;
            }

            item = null;
            return false;
        }

        /// <summary>
        /// Same format as DebugName, but the name key goes through the supplied localizer, which is
        /// invoked directly, so a null localizeNameFn throws.
        /// </summary>
        public string GetDebugName(Func<string, string> localizeNameFn) => $"InteractableData-{this.name} ({localizeNameFn.Invoke(this.NameKey)} {this.Guid})";
    }
}
