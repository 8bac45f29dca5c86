/*
 * Defines a single cosmetic item: its localized name key, slot, emote type, cost, optional
 * interactable, class filter and unlock conditions. It also holds Addressables references for the
 * worn prefab, the unequipped prefab and four sprites. Many item-interface members are fixed
 * answers. A cosmetic never drops, stacks, overflows or sells, is always a Legendary cosmetic
 * entity with a stack size of 1, and has no description, flavor text, color set or helpers.
 * Equipment placement is derived from the slot through CosmeticSlotTypeHelper. Icon lookups fall
 * back in a chain from store to large to the plain icon.
 */
using UnityEngine.AddressableAssets;
using System.Collections.Generic;
using LansaLix.SharedDataLoader;
using UnityEngine;

namespace LansaLix.Ares.SharedSOs
{
    /// <summary>
    /// General use class all cosmetics derive from
    /// </summary>
    [LocTable("SoCosmeticDataStringTable")]
    public sealed class CosmeticData : BaseData, IGuid, IItemable, INameable, IDescribeable, IFlavorText, IRarity, IAssetAddressIcon, IAssetAddressIconLarge, IAssetAddressIconStore, IAssetAddress, IEquipmentVisual
    {
        public string NameKey 
        { 
            get { return cosmeticName; }
        }

        public string DebugName
        {
            get => $"{nameof(CosmeticData)}-{name} ({NameKey} {Guid})";
        }
        
        /// <summary>
        /// Description and flavor text keys are always empty strings rather than null, so
        /// localization callers get an empty key instead of a null check.
        /// </summary>
        public string DescriptionKey 
        { 
            get { return string.Empty; } 
        }
        
        public string FlavorTextKey
        {
            get { return string.Empty; }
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
        /// The serialized slot is the only input to EquipmentType, HasEquipmentType and
        /// GetEquipmentType.
        /// </summary>
        public CosmeticSlotType CosmeticSlotType
        {
            get { return slot; }
        }

        public EmoteType EmoteType
        {
            get { return emoteType; }
        }

        public CosmeticCostData CostData => costData;

        public bool PromoDlcOrIgnoreItem
        {
            get { return promoDlcOrIgnoreItem; }
        }

        /// <summary>
        /// used for equipping a cosmetic on a unit, the same way other equipment does
        /// </summary>
        public EquipmentType EquipmentType
        {
            get
            {
                // Same helper call as GetEquipmentType, so the property and the method always
                // agree for a given slot.
                return CosmeticSlotTypeHelper.GetEquipmentType(slot);
            }
        }
        
		/// <summary>
		/// Currently we don't stack any cosmetics in this project
		/// </summary>
        public bool IsStackable
        {
            get { return false; }
        }
        
        /// <summary>
        /// Current game doesn't include sub 1 item stacks
        /// </summary>
        public int MaxStackSize
        {
            get { return 1; }
        }

        /// <summary>
        /// Current game doesn't use inventory overflow
        /// </summary>
        public bool ShouldUseInventoryOverflow
        {
            get { return false; }
        }

        public EntityType EntityType
        {
            get { return EntityType.Cosmetic; }
        }
        
        public RarityType Rarity 
        { 
            get { return RarityType.Legendary; }
        }
        
        /// <summary>
        /// Currently cosmetics are not sellable
        /// </summary>
        public bool IsSellable { 
            get { return false; }
        }
		
        //visuals
        public string AssetAddress 
        { 
            // A missing reference yields string.Empty, never null. The sprite properties below use
            // RuntimeKey instead of AssetGUID.
            get { return assetAddressWearable?.AssetGUID ?? string.Empty; } //this is a prefab, the AssetGUID is the asset reference address
        }
        
        public string AssetAddressUnequipped 
        { 
            get { return assetAddressUnequipped?.AssetGUID ?? string.Empty; } //this is a prefab, the AssetGUID is the asset reference address
        }
        
        public string AssetAddressIcon 
        { 
            get 
            {
                // Base of the icon fallback chain. A missing reference, a non-string key or an
                // empty key all end as string.Empty.
                string iconAssetAddress = assetAddressIcon?.RuntimeKey as string;
                return !string.IsNullOrEmpty(iconAssetAddress) ? iconAssetAddress : string.Empty;
            } 
        }
        
        public string AssetAddressIconLarge 
        { 
            get 
            {
                // Falls back to the plain icon when no large icon key is set.
                string iconAssetAddress = assetAddressIconLarge?.RuntimeKey as string;
                if(string.IsNullOrEmpty(iconAssetAddress))
                {
                    iconAssetAddress = AssetAddressIcon;
                }
                return iconAssetAddress;
            }
        }

        public string AssetAddressIconStore 
        { 
            get 
            {
                // Falls back to the large icon, which in turn falls back to the plain icon.
                // Example: with only assetAddressIcon assigned, the store, large and plain
                // properties all return that one key; with none assigned, all three return
                // string.Empty.
                string iconAssetAddress = assetAddressIconStore?.RuntimeKey as string;
                if(string.IsNullOrEmpty(iconAssetAddress))
                {
                    iconAssetAddress = AssetAddressIconLarge;
                }
                return iconAssetAddress;
            }
        }
        
        public string AssetAddressNameplate 
        { 
            // `as` binds tighter than `??`, so a null reference and a non-string key both give
            // string.Empty. Unlike the icons, the nameplate has no fallback.
            get { return assetAddressNameplate?.RuntimeKey as string ?? string.Empty; }
        }
        
        public InteractableData OptionalInteractableData
        {
            get { return optionalInteractableData; }
        }
        
        /// <summary>
        /// Empty list indicates no filter on cosmetic for character class
        /// </summary>
        public IReadOnlyList<CharacterClassType> CharacterClassFilter
        {
            // Returns the serialized list itself, not a copy.
            get { return characterClassFilter; }
        }

        public IReadOnlyList<PlayerRecordCondition> RequiredPlayerRecordConditions
        {
            get { return requiredPlayerRecordConditions; }
        }

        /// <summary>
        /// Used with combat units for displaying equipment on their model. Cosmetics can share potential equipment types
        /// </summary>

        public bool HasEquipmentType()
        {
            // Both equipment methods defer entirely to CosmeticSlotTypeHelper with the serialized
            // slot; the mapping from slot to equipment type is not defined in this class.
            return CosmeticSlotTypeHelper.HasEquipmentType(slot);
        }
        
        public EquipmentType GetEquipmentType()
        {
            return CosmeticSlotTypeHelper.GetEquipmentType(slot);
        }
        
		/// <summary>
		/// Isn't used by cosmetics
		/// </summary>
		public EquipmentColorSetData GetColorSet()
        {
            // Always returns null, so any caller that asks an item for its color set must handle
            // null for cosmetics.
            return null;
        }
        
		public IReadOnlyList<HelperData> AdditionalHelperDatas
        {
            get {
                return System.Array.Empty<HelperData>();
            }
        }

        [Localize]
        [SerializeField] private string cosmeticName = string.Empty;
        [SerializeField] private List<ActionTagData> actionTags = new List<ActionTagData>();
        
        [SerializeField] private CosmeticSlotType slot;
        [SerializeField] private EmoteType emoteType;
        [SerializeField] private CosmeticCostData costData;
        [SerializeField] private bool promoDlcOrIgnoreItem;
        /// <summary>
        /// Returned as-is by OptionalInteractableData; this class does not check it for null.
        /// </summary>
        [SerializeField] private InteractableData optionalInteractableData;
        [SerializeField] private List<CharacterClassType> characterClassFilter = new List<CharacterClassType>();
        [SerializeField] private List<PlayerRecordCondition> requiredPlayerRecordConditions = new List<PlayerRecordCondition>();


        //visuals
        [Header("Asset reference for a 3D prefab that will be rendered in world")]
        [SerializeField] private AssetReference assetAddressWearable;
        /// <summary>
        /// Resolved through AssetAddressUnequipped and, like the worn prefab, addressed by
        /// AssetGUID.
        /// </summary>
        [SerializeField] private AssetReference assetAddressUnequipped;
        
        [SerializeField] private UnityEngine.AddressableAssets.AssetReferenceSprite assetAddressIcon;
        [SerializeField] private UnityEngine.AddressableAssets.AssetReferenceSprite assetAddressIconLarge;
        [SerializeField] private UnityEngine.AddressableAssets.AssetReferenceSprite assetAddressIconStore;
        /// <summary>
        /// These four sprite references are resolved by RuntimeKey in the icon and nameplate
        /// properties above.
        /// </summary>
        [SerializeField] private UnityEngine.AddressableAssets.AssetReferenceSprite assetAddressNameplate;
    }
}
