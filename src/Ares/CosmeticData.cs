/*
 * Holds the data for a single cosmetic: a localized name key, its slot and emote type, action
 * tags, class filter, required player record conditions, an optional cost, a promo/ignore flag,
 * optional interactable data, and addressable references for a wearable prefab, an unequipped
 * prefab, three icon sizes and a nameplate. The equipment type is not stored. It is derived from
 * the slot each time through CosmeticSlotTypeHelper. Icons chain fallbacks, store to large to
 * small, so assigning only the small icon fills all three. The item-like members are constants:
 * not droppable, stackable or sellable, a stack size of 1, Legendary, with the entity type
 * Cosmetic.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AddressableAssets;

namespace LansaLix.Ares {
    [LocTable("SoCosmeticDataStringTable")]
    public sealed class CosmeticData : BaseData, IGuid, IItemable, INameable, IDescribeable, IFlavorText, IRarity,
        IAssetAddressIcon, IAssetAddressIconLarge, IAssetAddressIconStore, IAssetAddress, IEquipmentVisual {
        [Localize, SerializeField] private string cosmeticName = string.Empty;

        [SerializeField] private CosmeticSlotType slot;
        [SerializeField] private EmoteType emoteType;
        [SerializeField] private List<ActionTagData> actionTags = new List<ActionTagData>();
        [SerializeField] private List<CharacterClassType> characterClassFilter = new List<CharacterClassType>();
        [SerializeField] private List<PlayerRecordCondition> requiredPlayerRecordConditions = new List<PlayerRecordCondition>();
        
        /// <summary>
        /// May stay null. The CostData property passes it through as-is, so readers must allow a
        /// cosmetic with no cost.
        /// </summary>
        [SerializeField] private CosmeticCostData costData = null;
        [SerializeField] private bool promoDlcOrIgnoreItem = false;
        
        /// <summary>
        /// Passed through unchanged by OptionalInteractableData and may be null.
        /// </summary>
        [SerializeField] private InteractableData optionalInteractableData = null;
        
#pragma warning disable 169
        [SerializeField, Header("Asset reference for a 3D prefab that will be rendered in world")]
        private AssetReference assetAddressWearable = null;
        
        [SerializeField]
        private AssetReference assetAddressUnequipped = null;
#pragma warning restore 169

        public string NameKey => this.cosmeticName;

        public string DebugName => $"CosmeticData-{this.name} ({this.NameKey} {this.Guid})";
        /// <summary>
        /// Cosmetics have no description or flavor fields, so both keys are always empty strings.
        /// </summary>
        public string DescriptionKey => string.Empty;
        public string FlavorTextKey => string.Empty;
        public IReadOnlyList<ActionTagData> ActionTags => this.actionTags;
        public bool CanDrop => false;
        public CosmeticSlotType CosmeticSlotType => this.slot;
        public EmoteType EmoteType => this.emoteType;
        public CosmeticCostData CostData => this.costData;
        public bool PromoDlcOrIgnoreItem =>this.promoDlcOrIgnoreItem;
        
        /// <summary>
        /// Recomputed from the slot on every read. It returns the same value as GetEquipmentType
        /// below, since both pass the same slot to the same helper.
        /// </summary>
        public EquipmentType EquipmentType => CosmeticSlotTypeHelper.GetEquipmentType(this.slot);
        public bool IsStackable => false;
        public int MaxStackSize => 1;
        public bool ShouldUseInventoryOverflow => false;
        public EntityType EntityType => EntityType.Cosmetic;
        public RarityType Rarity => RarityType.Legendary;
        public bool IsSellable => false;

        /// <summary>
        /// The prefab addresses use AssetGUID, while the sprite addresses below use RuntimeKey. An
        /// unassigned reference gives an empty string.
        /// </summary>
        public string AssetAddress => this.assetAddressWearable?.AssetGUID ?? string.Empty;
        public string AssetAddressUnequipped => this.assetAddressUnequipped?.AssetGUID ?? string.Empty;

        [SerializeField] private AssetReferenceSprite assetAddressIcon;

        public string AssetAddressIcon =>
            this.assetAddressIcon?.RuntimeKey as string ?? string.Empty;

        [SerializeField] private AssetReferenceSprite assetAddressIconLarge;

        public string AssetAddressIconLarge {
            get {
                var result = this.assetAddressIconLarge?.RuntimeKey as string ?? string.Empty;
                // Example: with no large sprite and a small icon keyed "S", the large icon is "S".
                // The store icon then also resolves to "S" through this property.
                if (string.IsNullOrEmpty(result)) {
                    result = this.AssetAddressIcon;
                }

                return result;
            }
        }

        [SerializeField] private AssetReferenceSprite assetAddressIconStore;

        public string AssetAddressIconStore {
            get {
                var result = this.assetAddressIconStore?.RuntimeKey as string ?? string.Empty;
                if (string.IsNullOrEmpty(result)) {
                    result = this.AssetAddressIconLarge;
                }

                return result;
            }
        }

        [SerializeField] private AssetReferenceSprite assetAddressNameplate;

        /// <summary>
        /// Unlike the icons, the nameplate has no fallback and is empty when unassigned.
        /// </summary>
        public string AssetAddressNameplate =>
            this.assetAddressNameplate?.RuntimeKey as string ?? string.Empty;

        public InteractableData OptionalInteractableData => this.optionalInteractableData;
        public IReadOnlyList<CharacterClassType> CharacterClassFilter =>
            this.characterClassFilter;

        public IReadOnlyList<PlayerRecordCondition> RequiredPlayerRecordConditions =>
            this.requiredPlayerRecordConditions;

        /// <summary>
        /// Asks the helper whether the slot maps to an equipment type at all. Callers can check
        /// this before using GetEquipmentType.
        /// </summary>
        public bool HasEquipmentType() { return CosmeticSlotTypeHelper.HasEquipmentType(slot); }
        public EquipmentType GetEquipmentType() { return CosmeticSlotTypeHelper.GetEquipmentType(slot); }
        /// <summary>
        /// Always null, because a cosmetic carries no color set.
        /// </summary>
        public EquipmentColorSetData GetColorSet() { return null; }

        public IReadOnlyList<HelperData> AdditionalHelperDatas => System.Array.Empty<HelperData>();
    }
}
