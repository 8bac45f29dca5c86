/*
 * Holds the data for a currency that behaves as an item: localization keys, rarity (Common unless
 * set), currency type, a base amount, a class filter, required player record conditions and a loot
 * prefab reference. Unlike cosmetics it is stackable, and its maximum stack size comes from
 * ItemableHelper's default for this item. It has no icon field, so AssetAddressIcon is always
 * empty. Its only visual address is the loot prefab, read through AssetGUID.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AddressableAssets;

namespace LansaLix.Ares
{
    public sealed class CurrencyData : BaseData, IItemable, INameable, IDescribeable, IFlavorText, IRarity, IGuid, IAssetAddressIcon, ILootable
    {
        [SerializeField, Localize] private string currencyName = string.Empty;
        
        [SerializeField, Localize, Description] private string description = string.Empty;
        
        [SerializeField, Description, Localize] private string flavorText = string.Empty;
        
        [SerializeField] private List<ActionTagData> actionTags = new List<ActionTagData>();
        
        [SerializeField]
        private RarityType rarity = RarityType.Common;

        [SerializeField] private CurrencyType currencyType;
        
        /// <summary>
        /// Raw amount. This class applies no multipliers to it.
        /// </summary>
        [SerializeField] private int baseAmountBeforeMultipliers;
        
        /// <summary>
        /// Stored as wrapper objects rather than plain enum values. The CharacterClassFilter getter
        /// unwraps them into CharacterClassType values.
        /// </summary>
        [SerializeField] private List<CharacterClassTypeWrapper> characterClassFilter = new List<CharacterClassTypeWrapper>();
        
        [SerializeField] private List<PlayerRecordCondition> requiredPlayerRecordConditions = new List<PlayerRecordCondition>();
        
#pragma warning disable 169
        [Header("Visuals")]
        [SerializeField]
        private AssetReference assetAddressLoot = null;
#pragma warning restore 169

        public string NameKey => this.currencyName;
        public string DebugName => $"CurrencyData-{this.name} ({this.NameKey} {this.Guid})";
        public string DescriptionKey => this.description;
        public string FlavorTextKey => this.flavorText;
        public IReadOnlyList<ActionTagData> ActionTags => this.actionTags;
        /// <summary>
        /// Always false, even though the class also implements ILootable.
        /// </summary>
        public bool CanDrop => false;
        public string AssetAddressIcon => string.Empty;
        public RarityType Rarity => this.rarity;
        public bool IsStackable => true;
        public CurrencyType CurrencyType => this.currencyType;
        public int BaseAmountBeforeMultipliers => this.baseAmountBeforeMultipliers;
        public string AssetAddressLoot => this.assetAddressLoot?.AssetGUID ?? string.Empty;
        public EquipmentColorSetData GetColorSet() { return null; }
        /// <summary>
        /// Delegates to the shared default, passing this item so the helper can read its
        /// properties.
        /// </summary>
        public int MaxStackSize => ItemableHelper.GetMaxStackSizeDefault(this);
        public bool ShouldUseInventoryOverflow => false;
        public EntityType EntityType => EntityType.Currency;
        
        public IReadOnlyList<CharacterClassType> CharacterClassFilter
        {
            get
            {
                // Builds a new list on every read, in serialized order. An empty filter gives an
                // empty list. Because a new list is returned, changes by a caller never reach the
                // asset, but each access allocates.
                var merged = new List<CharacterClassType>();
                foreach(var wrapper in this.characterClassFilter)
                {
                    merged.Add(wrapper.characterClassType);
                }

                return merged;
            }
        }

        public IReadOnlyList<PlayerRecordCondition> RequiredPlayerRecordConditions =>
            this.requiredPlayerRecordConditions;
        public bool IsSellable => false;
        
        public IReadOnlyList<HelperData> AdditionalHelperDatas => System.Array.Empty<HelperData>();
    }
}
