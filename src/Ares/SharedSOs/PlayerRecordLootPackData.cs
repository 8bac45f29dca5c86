/*
 * Describes a loot pack item tied to a single player record variable, carrying localization keys,
 * visuals, rarity, an open message and class and player-record filters. Its stacking, selling,
 * dropping and overflow behaviour is fixed in code rather than serialized.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AddressableAssets;

namespace LansaLix.Ares.SharedSOs;

public sealed class PlayerRecordLootPackData : BaseData, IItemable
{
    [SerializeField]
    private string itemName = string.Empty;

    [SerializeField]
    private string itemTypeName = string.Empty;

    [SerializeField]
    [Description]
    private string description = string.Empty;

    [SerializeField]
    [Description]
    private string flavorText = string.Empty;

    [SerializeField]
    private List<ActionTagData> actionTags = new List<ActionTagData>();

    [SerializeField]
    [Header("Visuals")]
    private AssetReference assetAddressLoot;

    [SerializeField]
    private AssetReferenceSprite assetAddressIcon;

    [SerializeField]
    private string messageOnOpen = string.Empty;

    [SerializeField]
    private RarityType rarity = RarityType.Common;

    /// <summary>
    /// The player record variable this pack refers to; GetPlayerRecord returns it unchanged, so it
    /// is null if none is assigned.
    /// </summary>
    [SerializeField]
    [Header("Player Record Pack")]
    private PlayerRecordVariableData playerRecord;

    /// <summary>
    /// Stored flag exposed by GetWillAutoConsumeOnAddToBag; nothing in this class acts on it.
    /// </summary>
    [SerializeField]
    private bool willAutoConsumeOnAddToBag;

    [SerializeField]
    private List<CharacterClassTypeWrapper> characterClassFilter = new();

    [SerializeField]
    private List<PlayerRecordCondition> requiredPlayerRecordConditions = new List<PlayerRecordCondition>();

    public string NameKey => itemName;
    public string DebugName => $"{nameof(PlayerRecordLootPackData)}-{name} ({NameKey} {Guid})";

    public string ItemTypeName => itemTypeName;
    public string DescriptionKey => description;
    public string FlavorTextKey => flavorText;
    public IReadOnlyList<ActionTagData> ActionTags => actionTags;
    public bool CanDrop => false;
    public string MessageOnOpen => messageOnOpen;
    /// <summary>
    /// Gives the icon's runtime key only when it is a string, otherwise an empty string; the loot
    /// address below uses the asset GUID instead.
    /// </summary>
    public string AssetAddressIcon => assetAddressIcon?.RuntimeKey as string ?? string.Empty;
    public string AssetAddressLoot => assetAddressLoot?.AssetGUID ?? string.Empty;
    public RarityType Rarity => rarity;
    /// <summary>
    /// Packs never stack, so each has a maximum stack of one, and they always request inventory
    /// overflow.
    /// </summary>
    public bool IsStackable => false;
    public int MaxStackSize => 1;
    public bool ShouldUseInventoryOverflow => true;

    public EntityType EntityType => EntityType.PlayerRecordLootPack;

    public PlayerRecordVariableData GetPlayerRecord()
    {
        return playerRecord;
    }

    public bool GetWillAutoConsumeOnAddToBag()
    {
        return willAutoConsumeOnAddToBag;
    }

    public EquipmentColorSetData GetColorSet()
    {
        return null;
    }

    /// <summary>
    /// Rebuilt from the wrapper list on each access, so repeated reads allocate new lists with the
    /// same class types in serialized order.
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
    public bool IsSellable => false;
    public IReadOnlyList<HelperData> AdditionalHelperDatas => Array.Empty<HelperData>();
}
