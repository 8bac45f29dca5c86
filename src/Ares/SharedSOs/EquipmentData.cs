/*
 * Describes one equipment item: localization keys, rarity, Addressables references for wearable,
 * loot and icon assets, action tags and set bonuses, and fixed stat and status effect entries. It
 * also holds class filters, unlock conditions, player records to update on pickup, drop and
 * consume, selling and consuming settings, attribute lists and a color set. It implements many
 * item interfaces by returning its serialized fields. A few values are derived: the combined
 * action tags, the icon fallback, the class filter list and the inverted drop and sell flags.
 * Property setters go through EditorOnlySetter.
 */
using FMODUnity;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.Serialization;

namespace LansaLix.Ares.SharedSOs
{
    /// <summary>
    /// LocTable names the string table used for this type's localized fields.
    /// </summary>
    [LocTable("SoEquipmentDataStringTable")]
    public sealed class EquipmentData : BaseData, IItemable, INameable, IDescribeable, IFlavorText, IRarity, IGuid,
        IAssetAddressIcon, IAssetAddress, 
        IAssetAddressIconLarge, ILootable, IEquipmentAttributes, ISellable, IEquipmentVisual
    {
        public string NameKey => equipmentName;
        /// <summary>
        /// Combines the type name, the Unity asset name, the name key and the Guid into one string
        /// for logs.
        /// </summary>
        public string DebugName => $"{nameof(EquipmentData)}-{name} ({NameKey} {Guid})";
        public string DescriptionKey => description;
        public string FlavorTextKey => flavorText;
        public string LockedText
        {
            get => lockedText;
            set => EditorOnlySetter.Set(ref lockedText, value);
        }
        public IReadOnlyList<ActionTagData> ActionTags => actionTags;

        /// <summary>
        /// Lazy iterator that yields the item's own action tags first, then each vestige set's tag
        /// in list order, skipping sets with no tag. It runs again on each enumeration, so it
        /// reflects the lists' current contents. A tag present in both sources is yielded twice.
        /// </summary>
        public IEnumerable<ActionTagData> GetActionTagsIncludingSetBonus()
        {
            foreach (var actionTag in actionTags)
            {
                yield return actionTag;
            }
            
            foreach (var setBonusData in vestigeSetDatas)
            {
                if (setBonusData.VestigeSetActionTag != null)
                {
                    yield return setBonusData.VestigeSetActionTag;
                }
            }
        }

        /// <summary>
        /// Inverts the stored cannotDrop flag, so a new asset can drop by default.
        /// </summary>
        public bool CanDrop => !cannotDrop;

        public RarityType Rarity => rarity;

        /// <summary>
        /// Equipment is never stackable, and the stack size is left to the shared helper.
        /// </summary>
        public bool IsStackable => false;
        public int MaxStackSize => ItemableHelper.GetMaxStackSizeDefault(this);
        public EquipmentType EquipmentType => equipmentType;
        /// <summary>
        /// Derived from equipmentType on each read, not stored.
        /// </summary>
        public CosmeticSlotType CosmeticSlotType => EquipmentTypeHelper.GetCosmeticSlotType(equipmentType);
        public bool ShouldUseInventoryOverflow => false;
        public EntityType EntityType => EntityType.Equipment;
        public EventReference ConsumeSfx => consumeSfx;
        
        /// <summary>
        /// Wearable and loot addresses are asset GUIDs, and empty when unassigned.
        /// </summary>
        public string AssetAddress => assetAddressWearable?.AssetGUID ?? string.Empty;
        public string AssetAddressLoot => assetAddressLoot?.AssetGUID ?? string.Empty;
        /// <summary>
        /// The icon address uses the runtime key instead, and the as-cast makes it empty when the
        /// key is not a string.
        /// </summary>
        public string AssetAddressIcon => assetAddressIcon?.RuntimeKey as string ?? string.Empty;

        /// <summary>
        /// Falls back to the small icon's address when the large icon is unassigned or its key is
        /// not a string; if both are missing, the result is empty.
        /// </summary>
        public string AssetAddressIconLarge => assetAddressIconLarge?.RuntimeKey as string ?? AssetAddressIcon;
        public int NumHairColors => numHairColors;
        
        [SerializeField] private bool cannotDrop;
        [SerializeField, Localize] private string equipmentName = string.Empty;
        [SerializeField, Localize, Description] private string description = string.Empty;
        [SerializeField, Localize, Description] private string flavorText = string.Empty;
        [SerializeField, Localize] private string lockedText = string.Empty;
        [SerializeField] private List<ActionTagData> actionTags = new List<ActionTagData>();
        [SerializeField] private RarityType rarity;
        [Header("Audio")]
        [SerializeField] private EventReference consumeSfx;
        
        [Header("Visuals")]
        [SerializeField] private AssetReference assetAddressWearable;
        [SerializeField] private AssetReference assetAddressLoot;
        [SerializeField] private AssetReferenceSprite assetAddressIcon;
        [SerializeField] private AssetReferenceSprite assetAddressIconLarge;
        
        /// <summary>
        /// FormerlySerializedAs keeps set lists saved under the old name loading into
        /// vestigeSetDatas.
        /// </summary>
        [FormerlySerializedAs("setBonusDatas")]
        [SerializeField] private List<VestigeSetData> vestigeSetDatas = new List<VestigeSetData>();

        /// <summary>
        /// Range limits the inspector value to 1 or 2, and DisplayIfTrue ties the field's display
        /// to equipmentType being Body.
        /// </summary>
        [SerializeField, Range(1, 2), DisplayIfTrue(nameof(equipmentType), (int)EquipmentType.Body)] 
        private int numHairColors = 1;
        
        /// <summary>
        /// FormerlySerializedAs keeps data saved as fixedAttributes loading here.
        /// </summary>
        [Header("Fixed Attributes"), FormerlySerializedAs("fixedAttributes")]
        [SerializeField] private StatEntryListData statEntries = new StatEntryListData();
        [SerializeField] private StatusEffectEntryListData statusEffectEntries = new StatusEffectEntryListData();
        [SerializeField] private List<CharacterClassTypeWrapper> characterClassFilter = new List<CharacterClassTypeWrapper>();

        [SerializeField] private List<PlayerRecordCondition> requiredPlayerRecordConditions = new List<PlayerRecordCondition>();
        [SerializeField] private List<PlayerRecordCondition> legacyRequiredPlayerRecordConditions = new List<PlayerRecordCondition>();
        [SerializeField] private EquipmentType equipmentType;

        [Header("Player Records")]
        [SerializeField] private GenericSerializedListData<PlayerRecordVariableData> playerRecordsToUpdateOnPickup = new GenericSerializedListData<PlayerRecordVariableData>();
        [SerializeField] private GenericSerializedListData<PlayerRecordVariableData> playerRecordsToUpdateOnDrop = new GenericSerializedListData<PlayerRecordVariableData>();
        
        [SerializeField] private PlayerRecordVariableData masteryPlayerRecord;
        [SerializeField] private int minChallengeRatingDropFilter;
        [SerializeField] private int maxChallengeRatingDropFilter;

        [SerializeField] private bool isQuestItem;
        /// <summary>
        /// New assets start with one default sell multiplier.
        /// </summary>
        [SerializeField] private List<CurrencyMultiplier> sellValueMultipliers = new List<CurrencyMultiplier>()
        {
            CurrencyMultiplier.Default,
        };
        
        [SerializeField] private bool canConsume;
        /// <summary>
        /// These consume settings are tied in the inspector to canConsume.
        /// </summary>
        [SerializeField, DisplayIfTrue(nameof(canConsume))] private bool isCombatOnlyConsumable;
        [SerializeField, DisplayIfTrue(nameof(canConsume))] private List<ActionTagData> actionTagsForOnConsume = new List<ActionTagData>();
        [SerializeField, DisplayIfTrue(nameof(canConsume))] private TargetInfo actionTargetInfoOnConsume = new TargetInfo();
        [SerializeField, DisplayIfTrue(nameof(canConsume))] private GenericSerializedListData<ActionDataWrapper> actionDataWrappersOnConsume = new GenericSerializedListData<ActionDataWrapper>();
        [SerializeField, DisplayIfTrue(nameof(canConsume))] private GenericSerializedListData<PlayerRecordVariableData> playerRecordsToUpdateOnConsume
            = new GenericSerializedListData<PlayerRecordVariableData>();
        
        [SerializeField] private List<HelperData> additionalHelperDatas = new List<HelperData>();
        
        /// <summary>
        /// Stores the status effect reference as a GUID string, empty when none is set.
        /// </summary>
        [ScriptableObjectToGuid("Optional Status Effect Numeral Reference", typeof(StatusEffectData))]
        [SerializeField] private string optionalStatusEffectNumeralReferenceGuid = string.Empty;

        /// <summary>
        /// Always true for equipment.
        /// </summary>
        public bool HasEquipmentType()
        {
            return true;
        }

        /// <summary>
        /// Counts come from the wrapped lists, so they match what the getters below return.
        /// </summary>
        public int GetNumFixedStatEntries()
        {
            return statEntries.StatEntries.Count;
        }

        public int GetNumFixedStatusEffectEntries()
        {
            return statusEffectEntries.StatusEffectEntries.Count;
        }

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

        /// <summary>
        /// The two attribute references and the color set are returned as stored by the getters
        /// below, and none is checked for null.
        /// </summary>
        [Header("Power Attributes\n  Attack, Defense, etc; number picked relates to rarity")]
        [SerializeField] private AttributeEntryListReference powerAttributes;

        [Header("Utility Attributes\n  Auto-loot range, Movement speed, etc; number picked relates to rarity")]
        [SerializeField] private AttributeEntryListReference utilityAttributes;
        
        [Header("Color Set")]
        [SerializeField] private EquipmentColorSetData colorSet;
        
        public AttributeEntryListReference GetPowerAttributes()
        {
            return powerAttributes;
        }

        public AttributeEntryListReference GetUtilityAttributes()
        {
            return utilityAttributes;
        }

        public EquipmentColorSetData GetColorSet()
        {
            return colorSet;
        }

        /// <summary>
        /// Builds a new list on every read by unwrapping each entry in order. The result is a copy,
        /// so changing it does not change the asset, and repeated reads allocate each time.
        /// </summary>
        public IReadOnlyList<CharacterClassType> CharacterClassFilter
        {
            get
            {
                List<CharacterClassType> characterClassTypes = new List<CharacterClassType>();
                foreach (var entry in characterClassFilter)
                {
                    characterClassTypes.Add(entry.characterClassType);
                }

                return characterClassTypes;
            }
        }

        /// <summary>
        /// Current and legacy condition lists are kept separately and exposed as stored.
        /// </summary>
        public IReadOnlyList<PlayerRecordCondition> RequiredPlayerRecordConditions =>
            requiredPlayerRecordConditions;

        public IReadOnlyList<PlayerRecordCondition> LegacyRequiredPlayerRecordConditions =>
            legacyRequiredPlayerRecordConditions;

        public PlayerRecordVariableData MasteryPlayerRecord
        {
            get => masteryPlayerRecord;
            set => EditorOnlySetter.Set(ref masteryPlayerRecord, value);
        }

        public int MinChallengeRatingDropFilter => minChallengeRatingDropFilter;

        public int MaxChallengeRatingDropFilter => maxChallengeRatingDropFilter;
        
        /// <summary>
        /// Quest items cannot be sold, and every other item can.
        /// </summary>
        public bool IsSellable => !isQuestItem;
        public IReadOnlyList<CurrencyMultiplier> SellValueMultipliers => sellValueMultipliers;

        public bool CanConsume => canConsume;
        public bool IsCombatOnlyConsumable => isCombatOnlyConsumable;
        public IReadOnlyList<ActionTagData> ActionTagsForOnConsume => actionTagsForOnConsume;
        public TargetInfo ActionTargetInfoOnConsume => actionTargetInfoOnConsume;
        /// <summary>
        /// These four lists expose the Entries of their serialized wrappers.
        /// </summary>
        public IReadOnlyList<ActionDataWrapper> ActionDataWrappersOnConsume => actionDataWrappersOnConsume.Entries;
        public IReadOnlyList<PlayerRecordVariableData> PlayerRecordsToUpdateOnConsume => playerRecordsToUpdateOnConsume.Entries;
        public IReadOnlyList<PlayerRecordVariableData> PlayerRecordsToUpdateOnPickup => playerRecordsToUpdateOnPickup.Entries;
        public IReadOnlyList<PlayerRecordVariableData> PlayerRecordsToUpdateOnDrop => playerRecordsToUpdateOnDrop.Entries;
        
        public IReadOnlyList<HelperData> AdditionalHelperDatas => additionalHelperDatas;

        public string OptionalStatusEffectNumeralReferenceGuid => optionalStatusEffectNumeralReferenceGuid;
        
        public void SetRequiredPlayerRecordConditionsEditorOnly(List<PlayerRecordCondition> conditions)
        {
        }

        public void ClearLegacyRequiredPlayerRecordConditionsEditorOnly()
        {
        }
    }
}
