using System;
using System.Collections.Generic;
using FixedPointy;
using QFSW.QC;
using LansaLix.Ares.WorldGen;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.Assertions;
#if UNITY_EDITOR
using UnityEditor;
#endif

namespace LansaLix.Ares
{
    [LocTable( "SoInteractableDataStringTable" )]
    public sealed class InteractableData : BaseData,
                                           IHasInteractionStates,
                                           ICollidable,
                                           INameable, IDescribeable, IAssetAddress, IAssetAddressIcon
    {
        public string NameKey { get { return interactableName; } set { EditorOnlySetter.Set( ref interactableName, value ); } }
        public string DescriptionKey { get { return description; } }
        public string DebugName { get { return $"{nameof( InteractableData )}-{name} ({NameKey} {Guid})"; } }

        public string AssetAddress
        {
            get { return assetAddress?.AssetGUID ?? string.Empty; }
            set { throw new System.NotSupportedException( "This is only exposed for editor functionality." ); }
        }

        public string AssetAddressIcon { get { return assetAddressChunkHoverSprite?.RuntimeKey as string ?? string.Empty; } }

        public CollisionData GetCollisionData()
        {
            return collisionData;
        }

        public void SetCollisionData( CollisionData setCollisionData )
        {
            EditorOnlySetter.Set( ref collisionData, setCollisionData );
        }

        public bool GetUseOverrideSelectionShape()
        {
            return useSelectionShapeOverride;
        }

        public SelectionShapeOverride GetSelectionShapeOverride()
        {
            return selectionShapeOverride;
        }

        public bool HasInteractionDistanceOverride()
        {
            return hasInteractionDistanceOverride;
        }

        public bool HideInCombat()
        {
            return hideInCombat;
        }
        
        public Fix GetInteractionDistanceOverride()
        {
            return interactionDistanceOverride.ToFix();
        }

        public IReadOnlyList<PurchasableDataCurrencyCost> CurrencyCost => currencyCost;

        public bool HasCurrencyCost()
        {
            bool hasCost = false;

            foreach ( PurchasableDataCurrencyCost cost in currencyCost )
            {
                if ( cost.CurrencyCost > 0 )
                {
                    hasCost = true;
                    break;
                }
            }

            // Free costing is sometimes displayed
            return hasCost || showFreeCost;
        }

        public IReadOnlyList<PlayerRecordCondition> TransitionGatingPlayerRecordConditions => transitionGatingPlayerRecordConditions;

        public IReadOnlyList<PlayerRecordCondition> TransitionGatingPlayerRecordConditionsAnyPlayerCanMeet => transitionGatingPlayerRecordConditionsAnyPlayerCanMeet;

        public IReadOnlyList<PlayerRecordCondition> PlayerRecordTransitionTriggers => playerRecordTransitionTriggers;

        public IReadOnlyList<PlayerRecordVariableData> PlayerRecordsToUpdateOnTransition => playerRecordsToUpdateOnTransition;

        public InteractionRequireItemCondition TransitionGatingRequireItemCondition => transitionGatingRequireItemCondition;

        public string RequirementsText => requirementsText;

        public bool HideRequirementsText => hideRequirementsText;

        public bool IsNpcInteractable
        {
            get { return isNpcInteractable; }
            set { EditorOnlySetter.Set( ref isNpcInteractable, value ); }
        }

        public bool IsNpcInteractableKwill
        {
            get { return isNpcInteractableKwill; }
            set { EditorOnlySetter.Set( ref isNpcInteractableKwill, value ); }
        }

        public bool IsVisibleToKwills
        {
            get { return isVisibleToKwills; } 
            set { EditorOnlySetter.Set(ref isVisibleToKwills, value); }
        }

        public LootTableData GetExclusiveLootTableData() { return lootTableData; }
        public LootTableData GetSharedLootTableData() { return sharedLootTableData; }
        public StatusEffectEntryData GetStatusEffectEntryData() { return statusEffectEntryData; }
        public TargetInfo GetActionTargetInfo() { return actionTargetInfo; }
        public IReadOnlyList<ActionDataWrapper> GetActionDataWrappers() { return actionDataWrappers; }
        public IReadOnlyList<ActionDataWrapper> GetActionDataWrappersForRollFailure() { return actionDataWrappersForRollFailure; }

        public bool IsSegmentPortal => isSegmentPortal;
        public WorldGen.Stage StageToTransitionTo => stageToTransitionTo;
        public PassiveUpgradeDraftData PassiveUpgradeDraftData => passiveUpgradeDraftData;
        public ItemDraftData ItemDraftData => itemDraftData;
        public AbilityDraftData AbilityDraftData => abilityDraftData;
        public AbilityUpgradeDraftData AbilityUpgradeDraftData => abilityUpgradeDraftData;
        public AbilityAscensionDraftData AbilityAscensionDraftData => abilityAscensionDraftData;
        public bool SpawnLootOnPlayer => spawnLootOnPlayer;
        public bool RollRandomRunOnlyQuest => rollRandomRunOnlyQuest;
        public bool ShowFreeCost => showFreeCost;
        public string GameplayTagForChunkSelection => gameplayTagForChunkSelection;
        public VillainData VillainData => villainData;

        public RarityType AbilityUpgradeDraftBaseRarity => abilityUpgradeDraftBaseRarity;
        public RarityType AbilityUpgradeDraftMaxRarity => abilityUpgradeDraftMaxRarity;
        public RarityType PassiveUpgradeDraftBaseRarity => passiveUpgradeDraftBaseRarity;
        public RarityType PassiveUpgradeDraftMaxRarity => passiveUpgradeDraftMaxRarity;
        public IReadOnlyList<PassiveUpgradeRarityBoost> PassiveUpgradeRarityBoosts => passiveUpgradeRarityBoosts;
        public int NumAbilitiesToUpgrade => numAbilitiesToUpgrade;
        public int NumUpgradesToApply => numUpgradesToApply;
        public RunType RunType => runType;

        public bool IsSummoner => isSummoner;
        public InteractableData Summoner => summoner;
        public string SeaBreachFeedbackTextKey => seaBreachFeedbackText;
        public CharacterClassData DailyChallengeClass => dailyChallengeClass;
        public DecorationData QuestPromptRedirect => questPromptRedirect;
        public bool HideFromRewardDisplay => hideFromRewardDisplay;
        public UniqueInteractionType UniqueInteractionPrompt => uniqueInteractionType;
        public IReadOnlyList<ActionDataWrapper> EquipmentModificationActionWrappers => equipmentModificationActionWrappers;
        public RarityType MinEquipmentModificationRarity => minEquipmentModificationRarity;
        public RarityType MaxEquipmentModificationRarity => maxEquipmentModificationRarity;
        public VestigeModificationType VestigeModificationType => vestigeModificationType;
        public bool AllowUntouchableModification => allowUntouchableModification;
        public bool RequireModificationTaken => requireModificationTaken;

        public bool TryGetInteractionStateMachine( out InteractionStateMachine stateMachine, bool expectToFind = true )
        {
            stateMachine = interactionStateMachine;
            bool found = interactionStateMachine != null;
            Log.Assert( LogGroups.Gameplay, found || !expectToFind, $"State machine not found in {nameof( InteractableData )} {interactableName} ({Guid})" );

            return found;
        }

        public bool TryGetDefaultInteractionStateHandle( out InteractionStateHandle stateHandle, bool expectToFind = true )
        {
            if ( interactionStateMachine != null && interactionStateMachine.TryGetDefaultInteractionStateHandle( out stateHandle ) )
            {
                return true;
            }

            Log.Assert( LogGroups.Gameplay, !expectToFind, $"Default state not found in {nameof( InteractableData )} {interactableName} ({Guid})" );
            stateHandle = InteractionStateHandle.StateHandleInvalid;
            return false;
        }

        public IReadOnlyList<InteractionStateConditions> InitialInteractionStateOverrides => initialInteractionStateOverrides;

        public bool TryGetInteractionStateTransition( InteractionStateTransitionHandle handle, out InteractionStateTransition transition, bool expectToFind = true )
        {
            if ( interactionStateMachine != null && interactionStateMachine.TryGetInteractionStateTransition( handle, out transition, expectToFind ) )
            {
                return true;
            }

            Log.Assert( LogGroups.Gameplay, !expectToFind, $"Transition {handle} not found in {nameof( InteractableData )} {interactableName} ({Guid})" );

            transition = null;
            return false;
        }

        public void SetInteractionStateMachine( InteractionStateMachine machine )
        {
            EditorOnlySetter.Set( ref interactionStateMachine, machine );
        }

        public bool TryGetMerchantData( out MerchantData value )
        {
            value = merchantData;
            return value != null;
        }

        public bool TryGetSeaBreachEventData( out SeaBreachEventData value )
        {
            value = seaBreachEventData;
            return value != null;
        }

        public bool TryGetTransitionGatingRequireItemData( out IItemable item )
        {
            if ( transitionGatingRequireItemCondition.ItemData != null && transitionGatingRequireItemCondition.ItemData.TryGetLoot( out item, out Type _ ) )
            {
                return true;
            }

            item = null;
            return false;
        }

        public string GetDebugName( Func<string, string> localizeNameFn )
        {
            return $"{nameof( InteractableData )}-{name} ({localizeNameFn( NameKey )} {Guid})";
        }

        // This is actually localized, but we populate it via bison so it has to match the key
        [SerializeField] [Localize( false )] private string interactableName = string.Empty;
        [SerializeField] [Localize( false )] [Description] private string description = string.Empty;
        [SerializeField] private FixWrapper interactionDistanceOverride = new FixWrapper( 1f );

        [SerializeField] private CollisionData collisionData = new CollisionData( CollisionType.Ground, CollisionShape.Sphere, 1, 1, 1 );

        [AssertNotNull]
        [SerializeField] private AssetReference assetAddress;
        [SerializeField] private AssetReferenceSprite assetAddressChunkHoverSprite;
        [SerializeField] private InteractionStateMachine interactionStateMachine;

        [Space]
        [SerializeField] private bool isSummoner;
        [SerializeField] private InteractableData summoner;

        [Space]
        [SerializeField] private bool isNpcInteractable;
        [SerializeField] private bool isNpcInteractableKwill;
        [SerializeField] private bool isVisibleToKwills;
        [SerializeField] private bool hasInteractionDistanceOverride;
        [SerializeField] private bool hideInCombat;

        [Tooltip( "Allows overriding the collision shape used for raycast selection of this interactable" )]
        [SerializeField] private bool useSelectionShapeOverride;
        [Tooltip( "Collision data used for raycast selection of this interactable" )]
        [SerializeField] private SelectionShapeOverride selectionShapeOverride;

        [SerializeField] private bool hideRequirementsText;
        [SerializeField] private LootTableData lootTableData;
        [SerializeField] private LootTableData sharedLootTableData;
        [SerializeField] private MerchantData merchantData;
        [SerializeField] private SeaBreachEventData seaBreachEventData;
        [SerializeField] private bool rollRandomRunOnlyQuest;
        [SerializeField] private bool showFreeCost;
        [SerializeField] private bool isSegmentPortal;
        [SerializeField] private WorldGen.Stage stageToTransitionTo;
        [SerializeField] private PassiveUpgradeDraftData passiveUpgradeDraftData;
        [SerializeField] private ItemDraftData itemDraftData;
        [SerializeField] private AbilityDraftData abilityDraftData;
        [SerializeField] private AbilityUpgradeDraftData abilityUpgradeDraftData;
        [SerializeField] private AbilityAscensionDraftData abilityAscensionDraftData;
        [SerializeField] private bool spawnLootOnPlayer;
        [SerializeField] private VillainData villainData;
        [SerializeField] private int numAbilitiesToUpgrade;
        [SerializeField] private int numUpgradesToApply;
        [SerializeField] private RunType runType;
        [SerializeField] private CharacterClassData dailyChallengeClass;
        [SerializeField] private DecorationData questPromptRedirect;
        [SerializeField] private bool hideFromRewardDisplay;
        [SerializeField] private UniqueInteractionType uniqueInteractionType;
        [SerializeField] private VestigeModificationType vestigeModificationType;
        [SerializeField] private RarityType minEquipmentModificationRarity;
        [SerializeField] private RarityType maxEquipmentModificationRarity;
        [SerializeField] private bool allowUntouchableModification;
        [SerializeField] private bool requireModificationTaken;

        [SerializeField] private List<PurchasableDataCurrencyCost> currencyCost = new List<PurchasableDataCurrencyCost>();

        [SerializeField] private List<PlayerRecordCondition> transitionGatingPlayerRecordConditions = new List<PlayerRecordCondition>();
        [SerializeField] private List<PlayerRecordCondition> transitionGatingPlayerRecordConditionsAnyPlayerCanMeet = new List<PlayerRecordCondition>();
        [SerializeField] private List<PlayerRecordCondition> playerRecordTransitionTriggers = new List<PlayerRecordCondition>();
        [SerializeField] private List<PlayerRecordVariableData> playerRecordsToUpdateOnTransition = new List<PlayerRecordVariableData>();
        [SerializeField] private InteractionRequireItemCondition transitionGatingRequireItemCondition = new InteractionRequireItemCondition();

        // This is actually localized, but we populate the string in JSON so it has to match the key.
        [SerializeField] [Localize( false )] private string requirementsText = string.Empty;

        [SerializeField] private List<InteractionStateConditions> initialInteractionStateOverrides = new List<InteractionStateConditions>();
        [SerializeField] private StatusEffectEntryData statusEffectEntryData = new StatusEffectEntryData();
        [SerializeField] private TargetInfo actionTargetInfo = new TargetInfo();
        [SerializeField] private List<ActionDataWrapper> actionDataWrappers = new List<ActionDataWrapper>();
        [SerializeField] private List<ActionDataWrapper> actionDataWrappersForRollFailure = new List<ActionDataWrapper>();
        [SerializeField] [Localize( false )] private string seaBreachFeedbackText = string.Empty;

        [SerializeField] [ConnectionDescriptorReference( ConnectionDescriptorType.GameplayTag )]
        private string gameplayTagForChunkSelection = string.Empty;

        [SerializeField] private RarityType abilityUpgradeDraftBaseRarity = RarityType.Common;
        [SerializeField] private RarityType abilityUpgradeDraftMaxRarity = RarityType.Common;
        [SerializeField] private RarityType passiveUpgradeDraftBaseRarity = RarityType.Common;
        [SerializeField] private RarityType passiveUpgradeDraftMaxRarity = RarityType.Common;
        [SerializeField] private List<PassiveUpgradeRarityBoost> passiveUpgradeRarityBoosts = new List<PassiveUpgradeRarityBoost>();

        [Header( "Inventory Modifications" )]
        [SerializeField] private List<ActionDataWrapper> equipmentModificationActionWrappers = new List<ActionDataWrapper>();
    }
}
