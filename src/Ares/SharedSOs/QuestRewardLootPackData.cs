/*
 * Defines a quest reward item whose real content is the loot list and filter pair it hands out
 * when opened. Most IItemable members are fixed values rather than serialized fields: the pack
 * can't drop, can't be sold, never stacks past one and always goes to inventory overflow. Only the
 * name and text keys, action tags, icon, rarity, loot pair and required player record conditions
 * come from the asset.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AddressableAssets;

namespace LansaLix.Ares.SharedSOs
{
    /// <summary>
    /// A quest reward item that rolls its loot list when opened. It never drops, is never sold and
    /// always goes to overflow.
    /// </summary>
    public sealed class QuestRewardLootPackData : BaseData, IItemable
    {
        [SerializeField]
        private string itemName = string.Empty;

        [SerializeField]
        [Description]
        private string description = string.Empty;

        [SerializeField]
        [Description]
        private string flavorText = string.Empty;

        [SerializeField]
        private List<ActionTagData> actionTags = new List<ActionTagData>();

        [SerializeField]
        private AssetReferenceSprite assetAddressIcon;

        [SerializeField]
        private RarityType rarity = RarityType.Common;

        [SerializeField]
        [Header("Loot")]
        private LootListFilterPair lootListFilterPair = new LootListFilterPair();

        [SerializeField]
        private List<PlayerRecordCondition> requiredPlayerRecordConditions = new List<PlayerRecordCondition>();

        public string NameKey => itemName;
        public string DebugName => $"{nameof(QuestRewardLootPackData)}-{name} ({NameKey} {Guid})";
        public string DescriptionKey => description;
        public string FlavorTextKey => flavorText;
        public IReadOnlyList<ActionTagData> ActionTags => actionTags;
        public bool CanDrop => false;
        /// <summary>
        /// Yields the addressable runtime key when the sprite reference is set and its key is a
        /// string; an unset reference or a non-string key both give an empty string.
        /// </summary>
        public string AssetAddressIcon => assetAddressIcon?.RuntimeKey as string ?? string.Empty;
        public RarityType Rarity => rarity;
        public bool IsStackable => false;
        public int MaxStackSize => 1;
        public bool ShouldUseInventoryOverflow => true;
        public EntityType EntityType => EntityType.QuestRewardLootPack;
        /// <summary>
        /// Returns a shared empty array on every call, so the pack carries no class filter.
        /// </summary>
        public IReadOnlyList<CharacterClassType> CharacterClassFilter => Array.Empty<CharacterClassType>();
        public IReadOnlyList<PlayerRecordCondition> RequiredPlayerRecordConditions => requiredPlayerRecordConditions;
        public bool IsSellable => false;
        public IReadOnlyList<HelperData> AdditionalHelperDatas => Array.Empty<HelperData>();

        public LootListFilterPair GetLootListFilterPair()
        {
            return lootListFilterPair;
        }

        public EquipmentColorSetData GetColorSet()
        {
            // Always null: a loot pack has no equipment color set.
            return null;
        }
    }
}
