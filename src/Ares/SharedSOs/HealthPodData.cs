/*
 * Describes a health pod as serialized item data: localization keys for its name, description and
 * flavor text, its rarity and action tags, a fixed-point heal amount, class and player-record
 * filters, and an addressable loot visual. Through the item interfaces it reports fixed answers:
 * it always stacks, never drops or sells, never uses inventory overflow, and has no icon address,
 * color set or helper data. Lists are handed out read-only, and the fixed-point value is converted
 * from its serializable wrapper on each read.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.Serialization;
using LansaLix.Ares;
using LansaLix.Ares.SharedSOs;
using FixedPointy;

namespace LansaLix.Ares.SharedSOs {
    public sealed class HealthPodData : BaseData, IItemable, INameable, IDescribeable, IFlavorText, IRarity, IGuid, IAssetAddressIcon, ILootable
    {
        public string NameKey => this.healthPodName;
        public string DebugName => $"HealthPodData-{this.name} ({this.NameKey} {this.Guid})";
        public string DescriptionKey => this.description;
        public string FlavorTextKey => this.flavorText;
        public string AssetAddressIcon => string.Empty;
        public IReadOnlyList<ActionTagData> ActionTags => this.actionTags;
        public bool CanDrop => false;
        public RarityType Rarity => this.rarity;
        public bool IsStackable => true;
        /// <summary>
        /// Returns the asset reference's GUID, or an empty string when no loot reference is
        /// assigned.
        /// </summary>
        public string AssetAddressLoot => this.assetAddressLoot?.AssetGUID ?? string.Empty;

        [SerializeField]
        [LocalizeAttribute(false)]
        private string healthPodName = string.Empty;

        [SerializeField]
        [LocalizeAttribute(false)]
        [DescriptionAttribute]
        private string description = string.Empty;

        [DescriptionAttribute]
        [LocalizeAttribute(false)]
        [SerializeField]
        private string flavorText = string.Empty;

        [SerializeField]
        private List<ActionTagData> actionTags = new List<ActionTagData>();

        [SerializeField]
        private RarityType rarity = RarityType.Common;

        /// <summary>
        /// Data serialized under the name percentTotalHealth still loads into this field; without
        /// the attribute, existing assets would fall back to the Zero default.
        /// </summary>
        [FormerlySerializedAs("percentTotalHealth")]
        [SerializeField]
        private FixWrapper percentTotalHealthOrStatMultiplier = FixWrapper.Zero;

        [SerializeField]
        private List<CharacterClassTypeWrapper> characterClassFilter = new List<CharacterClassTypeWrapper>();

        [SerializeField]
        private List<PlayerRecordCondition> requiredPlayerRecordConditions = new List<PlayerRecordCondition>();
        /// <summary>
        /// Optional stat; leaving it unset makes TryGetHealByStat return false.
        /// </summary>
        [SerializeField]
        private StatData healByStat;
        public EquipmentColorSetData GetColorSet() => null;
        /// <summary>
        /// Stack size comes from the shared default helper, given this item.
        /// </summary>
        public int MaxStackSize => ItemableHelper.GetMaxStackSizeDefault(this);
        public bool ShouldUseInventoryOverflow => false;
        public EntityType EntityType => EntityType.HealthPod;

        /// <summary>
        /// Builds a new list on every read by unwrapping each wrapper's characterClassType in
        /// serialized order; an empty filter yields an empty list, and changing the returned list
        /// does not touch the asset.
        /// </summary>
        public IReadOnlyList<CharacterClassType> CharacterClassFilter
        {
            get
            {
                var result = new List<CharacterClassType>();

                foreach(var characterClassFilterEntry in this.characterClassFilter)
                {
                    result.Add(characterClassFilterEntry.characterClassType);
                }
                return result;
            }
        }

        [Header("Visuals")]
        [SerializeField]
        private AssetReference assetAddressLoot;

        public IReadOnlyList<PlayerRecordCondition> RequiredPlayerRecordConditions => this.requiredPlayerRecordConditions;
        public Fix PercentTotalHealthOrStatMultiplier => this.percentTotalHealthOrStatMultiplier.ToFix();

        /// <summary>
        /// The out value is always the stored field, null included, and the bool reports whether a
        /// stat is assigned.
        /// </summary>
        public bool TryGetHealByStat(out StatData value) {
            bool result = this.healByStat != null;
            value = this.healByStat;
            return result;
        }

        public bool IsSellable => false;

        public IReadOnlyList<HelperData> AdditionalHelperDatas => Array.Empty<HelperData>();
    }
}
