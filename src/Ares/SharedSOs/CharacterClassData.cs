/*
 * Defines a playable character class as serialized asset data: localization keys, a class type and
 * difficulty rating, a light bar color, addressable sprite references for class select and icons,
 * and the default loadout of status effects, stats, abilities and equipment. The sprite references
 * are turned into string keys when read, and the other properties return the stored objects
 * directly. Unlock inputs are the player record conditions list and the force-locked flag, and how
 * they are weighed is left to callers.
 */
using System.Collections.Generic;
using FixedPointy;
using UnityEngine;
using UnityEngine.AddressableAssets;
using Color = UnityEngine.Color;

namespace LansaLix.Ares.SharedSOs;

public sealed class CharacterClassData : BaseData, INameable
{
    [Localize(false)]
    [SerializeField]
    private string className = string.Empty;
    [Description]
    [Localize(false)]
    [SerializeField]
    private string description = string.Empty;
    [Localize(false)]
    [SerializeField]
    [Description]
    private string unlockDescription = string.Empty;
    [SerializeField]
    private CharacterClassType classType;
    [SerializeField]
    private int classDifficultyRating;
    [SerializeField]
    private Color lightBarColor = Color.white;
    [SerializeField]
    private AssetReferenceSprite assetAddressClassSelectIcon;
    [SerializeField]
    private AssetReferenceSprite assetAddressClassSelectTopBanner;
    [SerializeField]
    private AssetReferenceSprite assetAddressClassSelectBackground;
    [SerializeField]
    private AssetReferenceSprite assetAddressIcon24;
    [SerializeField]
    private AssetReferenceSprite assetAddressIcon32;
    [SerializeField]
    private AssetReferenceSprite assetAddressIcon48;
    [SerializeField]
    private AssetReferenceSprite assetAddressIcon64;
    [SerializeField]
    [Tooltip("Interactable used by daily challenges to pick this character")]
    private InteractableData classSelectionInteractable;
    [Header("Default Data")]
    [SerializeField]
    private GenericSerializedListData<StatusEffectEntryData> defaultStatusEffects = new();
    [SerializeField]
    private StatEntryListData statEntries = new();
    [SerializeField]
    private List<AbilityData> starterAbilities = new();
    [SerializeField]
    private EquipmentListData activeEquipmentEntries = new();
    [SerializeField]
    private EquipmentListData inactiveEquipmentEntries = new();
    [SerializeField]
    private List<PlayerRecordCondition> playerRecordConditions = new();
    [SerializeField]
    private QuestData trackableQuestData;
    /// <summary>
    /// Kept separate from playerRecordConditions, and this class does not combine the two.
    /// </summary>
    [SerializeField]
    private bool isForceLocked;

    public string NameKey => className;
    public string DescriptionKey => description;
    public string UnlockDescriptionKey => unlockDescription;
    /// <summary>
    /// Builds a log label from the type name, the Unity object name, the name key and Guid. For
    /// example, an asset named Knight with key class_knight gives CharacterClassData-Knight
    /// followed by class_knight and its Guid in parentheses.
    /// </summary>
    public string DebugName => $"{nameof(CharacterClassData)}-{name} ({NameKey} {Guid})";

    public CharacterClassType ClassType => classType;
    public int ClassDifficultyRating => classDifficultyRating;
    public Color LightBarColor => lightBarColor;
    
    /// <summary>
    /// Each sprite address gives the reference's runtime key when that key is a string. An
    /// unassigned reference or a non-string key gives an empty string, so callers should test for
    /// empty rather than null.
    /// </summary>
    public string AssetAddressClassSelectIcon => assetAddressClassSelectIcon?.RuntimeKey as string ?? string.Empty;
    public string AssetAddressClassSelectTopBanner => assetAddressClassSelectTopBanner?.RuntimeKey as string ?? string.Empty;
    public string AssetAddressClassSelectBackground => assetAddressClassSelectBackground?.RuntimeKey as string ?? string.Empty;
    public string AssetAddressIcon24 => assetAddressIcon24?.RuntimeKey as string ?? string.Empty;
    public string AssetAddressIcon32 => assetAddressIcon32?.RuntimeKey as string ?? string.Empty;
    public string AssetAddressIcon48 => assetAddressIcon48?.RuntimeKey as string ?? string.Empty;
    public string AssetAddressIcon64 => assetAddressIcon64?.RuntimeKey as string ?? string.Empty;

    public InteractableData ClassSelectionInteractable => classSelectionInteractable;
    
    public IReadOnlyList<StatusEffectEntryData> DefaultStatusEffects => defaultStatusEffects.Entries;
    public StatEntryListData StatEntries => statEntries;
    /// <summary>
    /// The list properties hand out the serialized lists themselves, not copies, so they reflect
    /// the asset's current contents.
    /// </summary>
    public IReadOnlyList<AbilityData> StarterAbilities => starterAbilities;
    public EquipmentListData ActiveEquipmentEntries => activeEquipmentEntries;
    public EquipmentListData InactiveEquipmentEntries => inactiveEquipmentEntries;
    public IReadOnlyList<PlayerRecordCondition> PlayerRecordConditions => playerRecordConditions;
    public QuestData TrackableQuestData => trackableQuestData;
    public bool IsForceLocked => isForceLocked;
}
