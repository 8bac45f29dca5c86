/*
 * Defines a currency as a stackable, lootable item. It holds localization keys, action tags,
 * rarity, a class filter, unlock conditions, a currency type, a base amount and an Addressables
 * loot prefab. Several item members are fixed. CanDrop is false, a currency is never sellable and
 * never uses inventory overflow, and it has no icon address, color set or helpers. Its stack limit
 * comes from ItemableHelper rather than from a serialized value.
 */
using System.Collections.Generic;
using System.Linq;
using LansaLix.SharedDataLoader;
using UnityEngine;

namespace LansaLix.Ares.SharedSOs {
    public sealed class CurrencyData : BaseData, IItemable, INameable, IDescribeable, IFlavorText, IRarity, IGuid, IAssetAddressIcon, ILootable {

        public string NameKey 
        { 
            get { return currencyName; }
        }
        
        public string DebugName
        {
            get => $"{nameof(CurrencyData)}-{name} ({NameKey} {Guid})";
        }
        
        public string DescriptionKey
        { 
            get { return description; }
        }
	   
        public string FlavorTextKey
        {
            get { return flavorText; }
        }
	   
        public IReadOnlyList<ActionTagData> ActionTags
        {
            get { return actionTags; }
        }

        public bool CanDrop
        {
            get { return false; }
        }

        /// <summary>
        /// No icon sprite is defined for currencies, so the address is always empty.
        /// </summary>
        public string AssetAddressIcon {
            get { return string.Empty; }
        }

        public RarityType Rarity {
            get { return rarity; }
        }
        
        public bool IsStackable {
            get { return true; }
        }

        public CurrencyType CurrencyType
        {
            get { return currencyType; }
        }
        
        public int BaseAmountBeforeMultipliers
        {
            get { return baseAmountBeforeMultipliers; }
        }

        public string AssetAddressLoot
        {
            get
            {
                // The loot prefab is addressed by AssetGUID; an unassigned reference gives
                // string.Empty.
                return assetAddressLoot?.AssetGUID ?? string.Empty;
            }
        }
		
        public EquipmentColorSetData GetColorSet()
        {
            return null;
        }

        /// <summary>
        /// ItemableData
        /// </summary>		
        public int MaxStackSize {
            // Delegates to ItemableHelper with this instance; no per-currency stack limit is
            // stored here.
            get { return ItemableHelper.GetMaxStackSizeDefault(this); }
        }

        public bool ShouldUseInventoryOverflow
        {
            get { return false; }
        }

        public EntityType EntityType
        {
            get { return EntityType.Currency; }
        }
        
        public IReadOnlyList<CharacterClassType> CharacterClassFilter
        {
            // Unwraps each CharacterClassTypeWrapper into its class type and builds a new list on
            // every read. Repeated reads therefore allocate, and edits to the result never reach
            // the serialized data.
            get { return characterClassFilter.Select(item => item.characterClassType).ToList(); }
        }
        
        public IReadOnlyList<PlayerRecordCondition> RequiredPlayerRecordConditions
        {
            get { return requiredPlayerRecordConditions; }
        }

        public bool IsSellable
        {
            get { return false; }
        }
        
        public IReadOnlyList<HelperData> AdditionalHelperDatas
        {
            get {
                return System.Array.Empty<HelperData>();
            }
        }

        [Localize]
        [SerializeField] private string currencyName = string.Empty;
        [Localize] [Description]
        [SerializeField] private string description = string.Empty;
        [Description] [Localize] 
        [SerializeField] private string flavorText = string.Empty;
        [SerializeField] private List<ActionTagData> actionTags = new List<ActionTagData>();
        /// <summary>
        /// Serialized and defaulting to Common, unlike the fixed Legendary rarity of cosmetics.
        /// </summary>
        [SerializeField] private RarityType rarity = RarityType.Common;
        /// <summary>
        /// Stored as wrappers and unwrapped on each read by CharacterClassFilter.
        /// </summary>
        [SerializeField] private List<CharacterClassTypeWrapper> characterClassFilter = new List<CharacterClassTypeWrapper>();
        [SerializeField] private List<PlayerRecordCondition> requiredPlayerRecordConditions = new List<PlayerRecordCondition>();

        [SerializeField] private CurrencyType currencyType;
        /// <summary>
        /// Exposed unchanged as BaseAmountBeforeMultipliers; no multiplier is applied in this
        /// class.
        /// </summary>
        [SerializeField] private int baseAmountBeforeMultipliers = 0;
        
        [Header("Visuals")]
        [SerializeField] private UnityEngine.AddressableAssets.AssetReference assetAddressLoot;

    }
}
