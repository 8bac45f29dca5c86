/*
 * Describes a simple inventory item that cannot be dropped and has no color set: localization
 * keys, action tags, rarity, class and player-record filters, stacking and overflow rules, icon
 * and loot addresses, and sell value multipliers, all exposed through IItemable and ISellable.
 */
using System;
using System.Collections.Generic;
using LansaLix;
using UnityEngine;
using UnityEngine.AddressableAssets;

namespace LansaLix.Ares.SharedSOs;

public sealed class PlainItemData : BaseData, IItemable, ISellable
{
    [SerializeField, Localize(false)]
    private string itemName = string.Empty;

    [SerializeField, Localize(false)]
    [Description]
    private string description = string.Empty;

    [SerializeField, Localize(false)]
    [Description]
    private string flavorText = string.Empty;

    [SerializeField]
    private List<ActionTagData> actionTags = new List<ActionTagData>();

    [SerializeField]
    private RarityType rarity = RarityType.Common;

    [SerializeField]
    private List<CharacterClassTypeWrapper> characterClassFilter = new();

    [SerializeField]
    private List<PlayerRecordCondition> requiredPlayerRecordConditions = new List<PlayerRecordCondition>();

    [SerializeField]
    private bool isQuestItem;

    [SerializeField, Tooltip("If true, this item will not persist in a player's inventory, and will be pruned out when loading a character's data")]
    private bool isTemporaryRunItem;

    [SerializeField, Header("Stackable")]
    private bool isStackable;

    /// <summary>
    /// Only shown in the inspector when the item is stackable; MaxStackSize ignores it otherwise.
    /// </summary>
    [SerializeField, Min(2), DisplayIfTrue(nameof(isStackable))]
    private int maxStackSize = 99;

    [SerializeField, Header("Overflow"), Tooltip("If there's no room in Bag, put this item in Overflow")]
    private bool isOverflowItem;


    [SerializeField, Header("Visuals")]
    private AssetReference assetAddressLoot;

    [SerializeField]
    private AssetReferenceSprite assetAddressIcon;

    public string NameKey => itemName;
    public string DebugName => $"{nameof(PlainItemData)}-{name} ({NameKey} {Guid})";
    public string DescriptionKey => description;
    public string FlavorTextKey => flavorText;
    public IReadOnlyList<ActionTagData> ActionTags => actionTags;
    public bool CanDrop => false;
    /// <summary>
    /// Uses the icon's runtime key only when it is a string; a missing reference or a non-string
    /// key gives an empty string.
    /// </summary>
    public string AssetAddressIcon => assetAddressIcon?.RuntimeKey as string ?? string.Empty;
    public string AssetAddressLoot => assetAddressLoot?.AssetGUID ?? string.Empty;
    public RarityType Rarity => rarity;
    public bool IsStackable => isStackable;
    /// <summary>
    /// Non-stackable items always report 1; stackable ones clamp to at least 1, so a serialized 99
    /// gives 99 and a stored 0 gives 1.
    /// </summary>
    public int MaxStackSize => isStackable ? Math.Max(1, maxStackSize) : 1;
    public bool ShouldUseInventoryOverflow => isOverflowItem;

    public EntityType EntityType => EntityType.PlainItem;

    public EquipmentColorSetData GetColorSet()
    {
        return null;
    }

    public bool IsTemporaryRunItem => isTemporaryRunItem;

    /// <summary>
    /// Builds a fresh list from the wrapper entries on every read, in serialized order; an empty
    /// filter yields an empty list.
    /// </summary>
    public IReadOnlyList<CharacterClassType> CharacterClassFilter
    {
        get
        {
            List<CharacterClassType> characterClasses = new();

            foreach (CharacterClassTypeWrapper entry in characterClassFilter)
            {
                characterClasses.Add(entry.characterClassType);
            }

            return characterClasses;
        }
    }

    public IReadOnlyList<PlayerRecordCondition> RequiredPlayerRecordConditions => requiredPlayerRecordConditions;
    
    /// <summary>
    /// Sellability depends only on the quest flag: quest items cannot be sold.
    /// </summary>
    public bool IsSellable => !isQuestItem;
    public IReadOnlyList<CurrencyMultiplier> SellValueMultipliers => sellValueMultipliers;
    [SerializeField]
    private List<CurrencyMultiplier> sellValueMultipliers = new List<CurrencyMultiplier> { CurrencyMultiplier.Default };
    public IReadOnlyList<HelperData> AdditionalHelperDatas => Array.Empty<HelperData>();
}
