using System;
using System.Collections.Generic;
using FMODUnity;
using LansaLix;
using LansaLix.Ares;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.Localization;
using UnityEngine.Serialization;
using UnityEngine.UI;

namespace LansaLix.Ares
{
    [LocTable("SoEquipmentDataStringTable")]
    public sealed class EquipmentData : BaseData,
        IItemable,
        IEquipmentAttributes, 
        IEquipmentVisual
    {
        #region INameable
        [Localize(false)] [SerializeField] string? equipmentName = string.Empty;
        [Localize(false), Description] [SerializeField] string? description = string.Empty;
        [Localize(false), Description] [SerializeField] string? flavorText = string.Empty;
        [Localize(false)] [SerializeField] string? lockedText = string.Empty;
        
        public string NameKey => equipmentName!;
        
        public string DebugName => $"EquipmentData-{name} ({NameKey} {Guid})";
        
        public string DescriptionKey => description!;
        public string FlavorTextKey => flavorText!;
        public string LockedText { get => lockedText!; set => EditorOnlySetter.Set(ref lockedText, value); }
        

        #endregion INameable

        #region ILootable
        [SerializeField] bool cannotDrop;
        #endregion ILootable

        #region Rarity
        [SerializeField] RarityType rarity;
        #endregion Rarity

        #region Equipment Type
        [SerializeField] EquipmentType equipmentType;
        #endregion Equipment Type

        #region Action Tags
        [SerializeField] List<ActionTagData> actionTags = new List<ActionTagData>();
        [FormerlySerializedAs("setBonusDatas")]
        [SerializeField] List<VestigeSetData> vestigeSetDatas = new List<VestigeSetData>();
        #endregion Action Tags

        #region Fixed Attributes
        [Header("Fixed Attributes")]
        [FormerlySerializedAs("fixedAttributes")]
        [SerializeField] StatEntryListData statEntries = new StatEntryListData();
        [SerializeField] StatusEffectEntryListData statusEffectEntries = new StatusEffectEntryListData();
        #endregion Fixed Attributes

        #region Character Class Filter
        [SerializeField] List<CharacterClassTypeWrapper> characterClassFilter = new List<CharacterClassTypeWrapper>();
        #endregion Character Class Filter

        #region Player Record Conditions
        [SerializeField] List<PlayerRecordCondition> requiredPlayerRecordConditions = new();
        [SerializeField] List<PlayerRecordCondition> legacyRequiredPlayerRecordConditions = new();
        #endregion Player Record Conditions

        #region Player Record Variable Update
        [Header("Player Records")]
        [SerializeField] GenericSerializedListData<PlayerRecordVariableData> playerRecordsToUpdateOnPickup = new();
        [SerializeField] GenericSerializedListData<PlayerRecordVariableData> playerRecordsToUpdateOnDrop = new();
        #endregion Player Record Variable Update

        #region Masteries
        [SerializeField] PlayerRecordVariableData masteryPlayerRecord = null;
        #endregion Masteries
        
        #region Drops
        [SerializeField] int minChallengeRatingDropFilter;
        [SerializeField] int maxChallengeRatingDropFilter;
        #endregion Drops
        
        #region Currency Value
        [SerializeField] bool isQuestItem;
        [SerializeField] List<CurrencyMultiplier> sellValueMultipliers = new List<CurrencyMultiplier>
        {
            CurrencyMultiplier.Default
        };
        
        public bool IsSellable => !isQuestItem;
        
        #endregion Currency Value
        
        #region Item
        [SerializeField] bool canConsume;
        [SerializeField, DisplayIfTrue(nameof(canConsume))] bool isCombatOnlyConsumable;
        public bool CanConsume => canConsume;
	    public bool IsCombatOnlyConsumable => isCombatOnlyConsumable;
        
        // Deliberately leaving the ItemableBase entries serialized here so that the Item On Use HelperData can make its own copy
        // and pollute the armor data less.
        [SerializeField, DisplayIfTrue(nameof(canConsume))] 
        List<ActionTagData> actionTagsForOnConsume = new List<ActionTagData>();
        public IReadOnlyList<ActionTagData> ActionTagsForOnConsume => actionTagsForOnConsume;
        
        [SerializeField, DisplayIfTrue(nameof(canConsume))] 
        TargetInfo actionTargetInfoOnConsume = new TargetInfo();
        public TargetInfo ActionTargetInfoOnConsume => actionTargetInfoOnConsume;

        [SerializeField, DisplayIfTrue(nameof(canConsume))] 
        GenericSerializedListData<ActionDataWrapper> actionDataWrappersOnConsume = new GenericSerializedListData<ActionDataWrapper>();
        public IReadOnlyList<ActionDataWrapper> ActionDataWrappersOnConsume => actionDataWrappersOnConsume.Entries;

        // Player Record Variable Update on Consume
        [SerializeField, DisplayIfTrue(nameof(canConsume))] 
        GenericSerializedListData<PlayerRecordVariableData> playerRecordsToUpdateOnConsume = new GenericSerializedListData<PlayerRecordVariableData>();
        public IReadOnlyList<PlayerRecordVariableData> PlayerRecordsToUpdateOnConsume => playerRecordsToUpdateOnConsume.Entries;
        
        // Additional Helpers (usually for Item On Use or Armor Aptitude)
        [SerializeField] List<HelperData> additionalHelperDatas = new List<HelperData>();
        public IReadOnlyList<HelperData> AdditionalHelperDatas => additionalHelperDatas;

        [ScriptableObjectToGuid("Optional Status Effect Numeral Reference", typeof(StatusEffectData)), SerializeField] 
        string optionalStatusEffectNumeralReferenceGuid = string.Empty;
        public string OptionalStatusEffectNumeralReferenceGuid => optionalStatusEffectNumeralReferenceGuid;
        #endregion Item
        
        #region Audio
        [Header("Audio")]
        [SerializeField] EventReference consumeSfx;
        #endregion Audio

        #region Visuals
        [Header("Visuals")]

        [SerializeField] AssetReference assetAddressWearable;
        [SerializeField] AssetReference assetAddressLoot = null;
        [SerializeField] AssetReferenceSprite assetAddressIcon;
        [SerializeField] AssetReferenceSprite assetAddressIconLarge;

        [SerializeField, DisplayIfTrue(nameof(equipmentType), 0), Range(1, 2)] int numHairColors = 1;
        #endregion Visuals
        
        #region Attributes
        [Header("Power Attributes\n  Attack, Defense, etc; number picked relates to rarity")]
        [SerializeField] AttributeEntryListReference powerAttributes;
        
        [Header("Utility Attributes\n  Auto-loot range, Movement speed, etc; number picked relates to rarity")]
        [SerializeField] AttributeEntryListReference utilityAttributes;
        #endregion Attributes
        
        #region Color Set
        [Header("Color Set")]
        [SerializeField] EquipmentColorSetData colorSet;
        #endregion Color Set
        
        #region Properties

        #region IActionTagable
        public IReadOnlyList<ActionTagData> ActionTags => actionTags;
        public IEnumerable<ActionTagData> GetActionTagsIncludingSetBonus()
        {
            foreach (var tag in actionTags)
                yield return tag;

            foreach (var vestigeSetData in vestigeSetDatas)
            {
                if(vestigeSetData.VestigeSetActionTag != null)
                    yield return vestigeSetData.VestigeSetActionTag;
            }
        }
        #endregion IActionTagable

        #region ILootable

        public bool CanDrop => !cannotDrop;
        #endregion ILootable

        #region IRarity
        public RarityType Rarity => rarity;
        #endregion IRarity

        #region IStackable
        public bool IsStackable => false;
        public int MaxStackSize => this.GetMaxStackSizeDefault();
        #endregion IStackable

        #region IEquipmentType
        public EquipmentType EquipmentType => equipmentType;
        #endregion IEquipmentType

        public CosmeticSlotType CosmeticSlotType => EquipmentTypeHelper.GetCosmeticSlotType(equipmentType);
        #region IItemable
        public bool ShouldUseInventoryOverflow => false;

        #endregion IItemable
        
        #region IEntity
        public EntityType EntityType => EntityType.Equipment;
        #endregion IEntity
        
        #region Audio
        public EventReference ConsumeSfx => consumeSfx;
        #endregion Audio

        #region Visuals
        public string AssetAddress => assetAddressWearable?.AssetGUID ?? string.Empty;
        public string AssetAddressLoot => assetAddressLoot?.AssetGUID ?? string.Empty;
        public string AssetAddressIcon => assetAddressIcon?.RuntimeKey as string ?? string.Empty;
        public string AssetAddressIconLarge => assetAddressIconLarge?.RuntimeKey as string ?? AssetAddressIcon;
        public int NumHairColors => numHairColors;
	    #endregion Visuals
        
        #region Attributes
        public bool HasEquipmentType() { return true; }
        
        public int GetNumFixedStatEntries() { return statEntries.StatEntries.Count; }
        public int GetNumFixedStatusEffectEntries() { return statusEffectEntries.StatusEffectEntries.Count; }
        
        public IReadOnlyList<StatEntryData> GetEquipmentAttributeStatEntries()
        {
            return statEntries.StatEntries;
        }

        public IReadOnlyList<VestigeSetData> GetVestigeSetDatas()
        {
            return vestigeSetDatas;
        }

        public IReadOnlyList<StatusEffectEntryData> GetEquipmentAttributeStatusEffectEntries()
        {
            return statusEffectEntries.StatusEffectEntries;
        }
        
        public AttributeEntryListReference GetPowerAttributes() { return powerAttributes; }
        public AttributeEntryListReference GetUtilityAttributes() { return utilityAttributes; }
        #endregion Attributes
        
        #region Color Set
        public EquipmentColorSetData GetColorSet() { return colorSet; }
        #endregion Color Set
        
        #region Character class filter
        public IReadOnlyList<CharacterClassType> CharacterClassFilter
        {
            get
            {
                List<CharacterClassType> characterClassTypes = new List<CharacterClassType>();
                foreach(CharacterClassTypeWrapper characterClassType in characterClassFilter)
                {
                    characterClassTypes.Add(characterClassType.characterClassType);
                }
                return characterClassTypes;
            }
        }
        #endregion

        #region Player record condition
        public IReadOnlyList<PlayerRecordCondition> RequiredPlayerRecordConditions => requiredPlayerRecordConditions;
        public IReadOnlyList<PlayerRecordCondition> LegacyRequiredPlayerRecordConditions => legacyRequiredPlayerRecordConditions;

        public void SetRequiredPlayerRecordConditionsEditorOnly(List<PlayerRecordCondition> conditions)
        {
#if UNITY_EDITOR
            requiredPlayerRecordConditions = conditions;
#endif
        }
        public void ClearLegacyRequiredPlayerRecordConditionsEditorOnly()
        {
#if UNITY_EDITOR
            legacyRequiredPlayerRecordConditions = new List<PlayerRecordCondition>();
#endif
        }
        #endregion

        #region Player record variable update OnPickup
        public IReadOnlyList<PlayerRecordVariableData> PlayerRecordsToUpdateOnPickup => playerRecordsToUpdateOnPickup.Entries;
        public IReadOnlyList<PlayerRecordVariableData> PlayerRecordsToUpdateOnDrop => playerRecordsToUpdateOnDrop.Entries;
        #endregion Player record variable update OnPickup

        #region Masteries
        public PlayerRecordVariableData MasteryPlayerRecord 
        { 
            get { return masteryPlayerRecord; } 
            set { EditorOnlySetter.Set(ref masteryPlayerRecord, value); } 
        }
        #endregion

        #region Drops
        public int MinChallengeRatingDropFilter => minChallengeRatingDropFilter;
        public int MaxChallengeRatingDropFilter => maxChallengeRatingDropFilter;
        #endregion

        #region LootData
        public IReadOnlyList<CurrencyMultiplier> SellValueMultipliers => sellValueMultipliers;

        #endregion LootData

        #endregion Properties
    }
}
