/*
 * Holds the data for a cosmetic bundle: localization keys for its name, description and flavor
 * text, an optional shared cost asset, the list of cosmetics it contains, a character class filter
 * and two sprite references. Most of its item-like interface members are fixed constants: it
 * cannot drop or stack, has a stack size of 1, is Legendary, and has no action tags, record
 * conditions or helper datas. The icon addresses fall back to each other, so setting only the
 * large icon fills all three icon properties.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AddressableAssets;

namespace LansaLix.Ares {

    public sealed class CosmeticBundleData : BaseData, IGuid, INameable, IDescribeable, IFlavorText,
        IAssetAddressIconLarge, IAssetAddressIconStore, IItemable, IRarity, IAssetAddressIcon {
        [SerializeField, Localize] private string bundleName = string.Empty;
        public string NameKey => this.bundleName;

        /// <summary>
        /// Combines the Unity asset name, the name key and the Guid so that log lines can tell
        /// bundles apart even when two of them share a display name.
        /// </summary>
        public string DebugName => $"CosmeticBundleData-{this.name} ({this.NameKey} {this.Guid})";

        [SerializeField, Localize, Description] private string description = string.Empty;
        [SerializeField, Localize, Description] private string flavorText = string.Empty;
        public string DescriptionKey => description;
        public string FlavorTextKey => flavorText;

        /// <summary>
        /// Defaults to null, and nothing here replaces a null with a default cost, so a caller
        /// reading CostData must handle a bundle with no cost assigned.
        /// </summary>
        [SerializeField] private CosmeticCostData costData = null;
        public CosmeticCostData CostData => this.costData;

        [SerializeField] private List<CosmeticData> cosmetics = new List<CosmeticData>();
        /// <summary>
        /// Returned as a read-only view of the serialized list, so the order set in the inspector
        /// is the order callers see.
        /// </summary>
        public IReadOnlyList<CosmeticData> Cosmetics => this.cosmetics;


        [SerializeField] private AssetReferenceSprite assetAddressIconLarge;

        /// <summary>
        /// No small icon field exists, so the small icon is the large icon's address.
        /// </summary>
        public string AssetAddressIcon => this.AssetAddressIconLarge;


        /// <summary>
        /// The null-conditional operator and the "as string" cast mean an unassigned reference, or
        /// a RuntimeKey that is not a string, both give an empty string rather than null.
        /// </summary>
        public string AssetAddressIconLarge =>
            this.assetAddressIconLarge?.RuntimeKey as string ?? string.Empty;


        [SerializeField] private AssetReferenceSprite assetAddressIconStore;

        public string AssetAddressIconStore {
            get {
                var result = this.assetAddressIconStore?.RuntimeKey as string ?? string.Empty;
                // Example: with the store sprite unassigned and the large sprite keyed "X", the
                // store icon is "X". With both unassigned it is empty.
                if (string.IsNullOrEmpty(result)) {
                    result = this.AssetAddressIconLarge;
                }

                return result;
            }
        }

        [SerializeField] private List<CharacterClassType> characterClassFilter = new List<CharacterClassType>();
        public IReadOnlyList<CharacterClassType> CharacterClassFilter => this.characterClassFilter;
        public IReadOnlyList<ActionTagData> ActionTags => System.Array.Empty<ActionTagData>();
        public bool CanDrop => false;
        public bool IsStackable => false;
        public int MaxStackSize => 1;
        public bool ShouldUseInventoryOverflow => false;
        public IReadOnlyList<PlayerRecordCondition> RequiredPlayerRecordConditions => System.Array.Empty<PlayerRecordCondition>();
        public EntityType EntityType => EntityType.None; // Should never request a cosmetic bundle's own entity type 
        public IReadOnlyList<HelperData> AdditionalHelperDatas => System.Array.Empty<HelperData>();
        public RarityType Rarity => RarityType.Legendary;
    }
}
