/*
 * Describes a purchasable bundle of cosmetics that is presented as a single item. It exposes
 * localization keys, a cost record, the contained cosmetics and icon addresses through the item,
 * naming and icon interfaces it implements. Several item members are fixed rather than serialized.
 * A bundle never drops or stacks, has a stack size of 1, is always Legendary with no entity type,
 * and returns empty lists for tags, record conditions and helpers. Icons resolve from Addressables
 * sprite references, and the store icon falls back to the large one.
 */
using System.Collections.Generic;
using LansaLix.Ares;
using LansaLix.SharedDataLoader;
using UnityEngine;

namespace LansaLix.Ares.SharedSOs
{
    /// <summary>
    /// A collection of cosmetic data that acts like a single item
    /// </summary>
    public sealed class CosmeticBundleData : BaseData, IGuid, INameable, IDescribeable, IFlavorText, IAssetAddressIconLarge, IAssetAddressIconStore, IItemable, IRarity, IAssetAddressIcon
    {
        public string NameKey 
        { 
            get { return bundleName; }
        }

        public string DebugName
        {
            get => $"{nameof(CosmeticBundleData)}-{name} ({NameKey} {Guid})";
        }
		
        public string DescriptionKey 
        { 
            get { return description; }
        }
		
        public string FlavorTextKey
        {
            get { return flavorText; }
        }
		
        public CosmeticCostData CostData => costData;
		
        public IReadOnlyList<CosmeticData> Cosmetics
        {
            get { return cosmetics; }
        }
		
        /// <summary>
        /// The plain icon has no serialized reference of its own; it is the large icon address, so
        /// both always resolve to the same value.
        /// </summary>
        public string AssetAddressIcon 
        { 
            get { return AssetAddressIconLarge; } 
        }
		
        /// <summary>
        /// Returns the reference's runtime key when it is a non-empty string. A missing reference,
        /// a non-string key or an empty key all give string.Empty, so callers never receive null.
        /// </summary>
        public string AssetAddressIconLarge 
        { 
            get 
            {
                string iconAssetAddress = assetAddressIconLarge?.RuntimeKey as string;
                return !string.IsNullOrEmpty(iconAssetAddress) ? iconAssetAddress : string.Empty;
            }
        }

        /// <summary>
        /// Falls back to the large icon when no store-specific key is set, and since the large icon
        /// ends in string.Empty this never returns null. Example: with only the large sprite
        /// assigned, the store, large and plain icon addresses are all that one key.
        /// </summary>
        public string AssetAddressIconStore 
        { 
            get 
            {
                string iconAssetAddress = assetAddressIconStore?.RuntimeKey as string;
                if(string.IsNullOrEmpty(iconAssetAddress))
                {
                    iconAssetAddress = AssetAddressIconLarge;
                }
                return iconAssetAddress;
            }
        }
        
        public IReadOnlyList<CharacterClassType> CharacterClassFilter
        {
            get { return characterClassFilter; }
        }
        
        /// <summary>
        /// Array.Empty returns a shared zero-length array, so reading these fixed empty lists
        /// allocates nothing.
        /// </summary>
        public IReadOnlyList<ActionTagData> ActionTags
        {
            get { return System.Array.Empty<ActionTagData>(); }
        }

        public bool CanDrop
        {
            get { return false; }
        }
        
        public bool IsStackable {
            get { return false; }
        }
        
        /// <summary>
        /// Current game doesn't include sub 1 item stacks
        /// </summary>
        public int MaxStackSize {
            get { return 1; }
        }

        /// <summary>
        /// Current game doesn't use inventory overflow
        /// </summary>
        public bool ShouldUseInventoryOverflow
        {
            get { return false; }
        }
        
        public IReadOnlyList<PlayerRecordCondition> RequiredPlayerRecordConditions
        {
            get { return System.Array.Empty<PlayerRecordCondition>(); }
        }

        public EntityType EntityType
        {
            get { return EntityType.None; }
        }
		
        public IReadOnlyList<HelperData> AdditionalHelperDatas
        {
            get {
                return System.Array.Empty<HelperData>();
            }
        }
        
        /// <summary>
        /// Fixed value, not derived from the rarity of the contained cosmetics.
        /// </summary>
        public RarityType Rarity 
        { 
            get { return RarityType.Legendary; }
        }
        
        [SerializeField] 
        [Localize] 
        private string bundleName = string.Empty;
        [SerializeField] 
        [Localize] [Description] 
        private string description = string.Empty;
        [SerializeField] 
        [Localize] [Description] 
        private string flavorText = string.Empty;
        /// <summary>
        /// The price is held in a separate CosmeticCostData object referenced here, so bundles and
        /// single cosmetics read their cost the same way through CostData.
        /// </summary>
        [SerializeField] private CosmeticCostData costData;
        [SerializeField] private List<CosmeticData> cosmetics = new List<CosmeticData>();        
        
        [SerializeField] private UnityEngine.AddressableAssets.AssetReferenceSprite assetAddressIconLarge;
        [SerializeField] private UnityEngine.AddressableAssets.AssetReferenceSprite assetAddressIconStore;
		
        /// <summary>
        /// Exposed through CharacterClassFilter, which hands out this list itself rather than a
        /// copy.
        /// </summary>
        [SerializeField] private List<CharacterClassType> characterClassFilter = new List<CharacterClassType>();
    }
}
