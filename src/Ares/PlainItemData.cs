/*
 * Describes a plain inventory item as serialized data. It holds localization keys, action tags,
 * rarity, stacking and overflow rules, loot and icon asset references, a class filter, required
 * player record conditions and sell multipliers. Several answers are fixed by the code rather than
 * the asset: items never drop, carry no color set or helper data, and always report
 * EntityType.PlainItem. The quest-item flag shows only through IsSellable.
 */
namespace LansaLix.Ares
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using UnityEngine;
    using UnityEngine.AddressableAssets;

    public sealed class PlainItemData : BaseData, IItemable, INameable, IDescribeable, IFlavorText, IRarity, IGuid, IAssetAddressIcon, ILootable, ISellable
    {
        public string NameKey => itemName;
        public string DebugName => $"{nameof(PlainItemData)}-{this.name} ({NameKey} {Guid})";
        public string DescriptionKey => description;
        public string FlavorTextKey => flavorText;
        public IReadOnlyList<ActionTagData> ActionTags => this.actionTags;

        public bool CanDrop => false;
        /// <summary>
        /// RuntimeKey is used only when it is a string; any other key type, or a null reference,
        /// gives an empty string, unlike AssetAddressLoot which reads AssetGUID.
        /// </summary>
        public string AssetAddressIcon => this.assetAddressIcon?.RuntimeKey as string ?? string.Empty;
        public string AssetAddressLoot => this.assetAddressLoot?.AssetGUID ?? string.Empty;
        public RarityType Rarity => this.rarity;

        public bool IsStackable => this.isStackable;
        /// <summary>
        /// A non-stackable item always stacks to 1. A stackable one uses the stored size clamped up
        /// to 1, so 99 gives 99 and a stored 0 gives 1, even though the inspector's Min(2) normally
        /// keeps values at 2 or more.
        /// </summary>
        public int MaxStackSize => this.isStackable ? Math.Max(1, this.maxStackSize) : 1;
        public bool ShouldUseInventoryOverflow => this.isOverflowItem;

        [SerializeField, Localize] private string itemName = string.Empty;
        [SerializeField, Localize, Description] private string description = string.Empty;
        [SerializeField, Localize, Description] private string flavorText = string.Empty;
        [SerializeField] private List<ActionTagData> actionTags = new();
        [SerializeField] private RarityType rarity = RarityType.Common;
        [SerializeField] private bool isQuestItem = false;
        [SerializeField] private List<CharacterClassTypeWrapper> characterClassFilter = new();

        [Header("Stackable")]
        [SerializeField] private bool isStackable = false;
        /// <summary>
        /// Shown in the inspector only while isStackable is ticked; MaxStackSize ignores it
        /// otherwise.
        /// </summary>
        [DisplayIfTrue(nameof(isStackable)), Min(2), SerializeField] private int maxStackSize = 99;

        [Header("Overflow")]
        [Tooltip("If there's no room in Bag, put this item in Overflow")]

        [SerializeField] private bool isOverflowItem = false;

        [Header("Visuals")]
        [SerializeField] private AssetReference assetAddressLoot = default;
        [SerializeField] private AssetReferenceSprite assetAddressIcon = default;

        public EntityType EntityType => EntityType.PlainItem;
        public EquipmentColorSetData GetColorSet() { return null; }

        [Tooltip("If true, this item will not persist in a player's inventory, and will be pruned out when loading a character's data")]
        [SerializeField] private bool isTemporaryRunItem = false;

        public bool IsTemporaryRunItem => this.isTemporaryRunItem;
        /// <summary>
        /// Unwraps each serialized wrapper into a fresh list on every read, so callers get a copy
        /// that cannot edit the asset, and each read allocates again.
        /// </summary>
        public IReadOnlyList<CharacterClassType> CharacterClassFilter
        {
            get
            {
                var list = new List<CharacterClassType>();
                foreach(var item in this.characterClassFilter)
                {
                    list.Add(item.characterClassType);
                }
                return list;
            }
        }
        [SerializeField] private List<PlayerRecordCondition> requiredPlayerRecordConditions = new();
        public IReadOnlyList<PlayerRecordCondition> RequiredPlayerRecordConditions => this.requiredPlayerRecordConditions;

        /// <summary>
        /// Quest items are the only ones that cannot be sold.
        /// </summary>
        public bool IsSellable => !this.isQuestItem;

        public IReadOnlyList<CurrencyMultiplier> SellValueMultipliers => this.sellValueMultipliers;
        /// <summary>
        /// A new asset starts with one CurrencyMultiplier.Default entry rather than an empty list.
        /// </summary>
        [SerializeField] private List<CurrencyMultiplier> sellValueMultipliers = new() { CurrencyMultiplier.Default };

        public IReadOnlyList<HelperData> AdditionalHelperDatas => Array.Empty<HelperData>();
    }
}
