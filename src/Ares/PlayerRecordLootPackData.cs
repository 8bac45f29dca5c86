/*
 * Describes a loot pack that carries a player record variable, serialized like other items. It
 * holds name and description keys, an item type name, an open message, rarity, a class filter,
 * required conditions, and loot and icon asset references. Its inventory behavior is fixed by the
 * code: it never drops, never stacks beyond 1, always uses the inventory overflow and can never be
 * sold. The linked record and the auto-consume flag are read through plain getter methods.
 */
namespace LansaLix.Ares
{
    using System;
    using System.Collections.Generic;
    using UnityEngine;
    using UnityEngine.AddressableAssets;

    public sealed class PlayerRecordLootPackData : BaseData, IItemable, INameable, IDescribeable, IFlavorText, IRarity, IGuid, IAssetAddressIcon, ILootable
    {
        public string NameKey => itemName;
        public string DebugName => $"{nameof(PlayerRecordLootPackData)}-{this.name} ({NameKey} {Guid})";
        public string ItemTypeName => itemTypeName;

        public string DescriptionKey => description;
        public string FlavorTextKey => flavorText;
        public IReadOnlyList<ActionTagData> ActionTags => this.actionTags;
        public bool CanDrop => false;
        public string MessageOnOpen => messageOnOpen;
        /// <summary>
        /// A null reference or a non-string RuntimeKey both give an empty string.
        /// </summary>
        public string AssetAddressIcon => this.assetAddressIcon?.RuntimeKey as string ?? string.Empty;
        public string AssetAddressLoot => this.assetAddressLoot?.AssetGUID ?? string.Empty;
        public RarityType Rarity => this.rarity;

        public bool IsStackable => false;
        public int MaxStackSize => 1;
        /// <summary>
        /// Always routed to overflow; the asset has no field that can change this.
        /// </summary>
        public bool ShouldUseInventoryOverflow => true;

        [SerializeField] private string itemName = string.Empty;
        [SerializeField] private string itemTypeName = string.Empty;
        [SerializeField, Description] private string description = string.Empty;
        [SerializeField, Description] private string flavorText = string.Empty;
        [SerializeField] private List<ActionTagData> actionTags = new();
        [SerializeField] private string messageOnOpen = string.Empty;
        [SerializeField] private RarityType rarity = RarityType.Common;
        [SerializeField] private List<CharacterClassTypeWrapper> characterClassFilter = new();

        [Header("Visuals")]
        [SerializeField] private AssetReference assetAddressLoot = default;
        [SerializeField] private AssetReferenceSprite assetAddressIcon = default;

        [Header("Player Record Pack")]
        [SerializeField] private PlayerRecordVariableData playerRecord = null;
        [SerializeField] private bool willAutoConsumeOnAddToBag = false;

        public EntityType EntityType => EntityType.PlayerRecordLootPack;
        public PlayerRecordVariableData GetPlayerRecord() { return this.playerRecord; }
        public bool GetWillAutoConsumeOnAddToBag() { return this.willAutoConsumeOnAddToBag; }
        public EquipmentColorSetData GetColorSet() { return null; }
        /// <summary>
        /// Builds a new list from the wrappers on each read.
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
        /// Fixed at false; this type has no quest flag or sell multiplier list.
        /// </summary>
        public bool IsSellable => false;

        public IReadOnlyList<HelperData> AdditionalHelperDatas => Array.Empty<HelperData>();
    }
}
