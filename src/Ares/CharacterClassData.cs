/*
 * Describes one playable character class. It holds localization keys for the name, description and
 * unlock text, the class type, a difficulty rating and a light bar color, plus several addressable
 * sprites for selection screens and icon sizes. It also holds the starting status effects, stat
 * entries, abilities and active and inactive equipment, together with unlock conditions, a quest
 * to track and a force-lock flag. The sprite getters turn each addressable reference into a string
 * key and fall back to an empty string, so callers receive empty rather than null when a sprite is
 * unassigned.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AddressableAssets;

namespace LansaLix.Ares
{
    public sealed class CharacterClassData : BaseData, INameable
    {
        [SerializeField]
        [Localize(false)]
        private string className = string.Empty;
        [Description]
        [Localize(false)]
        [SerializeField]
        private string description = string.Empty;
        [Description]
        [Localize(false)]
        [SerializeField]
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
        [Tooltip("Interactable used by daily challenges to pick this character")]
        [SerializeField]
        private InteractableData classSelectionInteractable;

        /// <summary>
        /// Default status effects sit in a generic list wrapper; the DefaultStatusEffects getter
        /// exposes only its Entries, not the wrapper.
        /// </summary>
        [Header("Default Data")]
        [SerializeField]
        private GenericSerializedListData<StatusEffectEntryData> defaultStatusEffects = new GenericSerializedListData<StatusEffectEntryData>();
        [SerializeField]
        private StatEntryListData statEntries = new StatEntryListData();
        [SerializeField]
        private List<AbilityData> starterAbilities = new List<AbilityData>();
        [SerializeField]
        private EquipmentListData activeEquipmentEntries = new EquipmentListData();
        [SerializeField]
        private EquipmentListData inactiveEquipmentEntries = new EquipmentListData();
        [SerializeField]
        private List<PlayerRecordCondition> playerRecordConditions = new List<PlayerRecordCondition>();
        [SerializeField]
        private QuestData trackableQuestData;
        /// <summary>
        /// Only stored and exposed here; nothing in this class combines it with
        /// playerRecordConditions to decide whether the class is unlocked.
        /// </summary>
        [SerializeField]
        private bool isForceLocked;

        public string NameKey => className;

        public string DescriptionKey => description;

        public string UnlockDescriptionKey => unlockDescription;

        /// <summary>
        /// Builds a log label of the form CharacterClassData-&lt;object name&gt; (&lt;name key&gt;
        /// &lt;Guid&gt;), so two classes that share a name key can still be told apart by Guid.
        /// </summary>
        public string DebugName => $"CharacterClassData-{name} ({NameKey} {Guid})";

        public CharacterClassType ClassType => classType;

        public int ClassDifficultyRating => classDifficultyRating;

        public Color LightBarColor => lightBarColor;

        /// <summary>
        /// Each address getter returns the reference's RuntimeKey when that key is a string. A null
        /// reference and a non-string key both produce an empty string, never null.
        /// </summary>
        public string AssetAddressClassSelectIcon => assetAddressClassSelectIcon?.RuntimeKey as string ?? string.Empty;
        public string AssetAddressClassSelectTopBanner => assetAddressClassSelectTopBanner?.RuntimeKey as string ?? string.Empty;
        public string AssetAddressClassSelectBackground => assetAddressClassSelectBackground?.RuntimeKey as string ?? string.Empty;
        public string AssetAddressIcon24 => assetAddressIcon24?.RuntimeKey as string ?? string.Empty;
        public string AssetAddressIcon32 => assetAddressIcon32?.RuntimeKey as string ?? string.Empty;
        public string AssetAddressIcon48 => assetAddressIcon48?.RuntimeKey as string ?? string.Empty;
        public string AssetAddressIcon64 => assetAddressIcon64?.RuntimeKey as string ?? string.Empty;
        public InteractableData ClassSelectionInteractable => classSelectionInteractable;

        /// <summary>
        /// Returns the wrapper's Entries list rather than the wrapper object.
        /// </summary>
        public IReadOnlyList<StatusEffectEntryData> DefaultStatusEffects => defaultStatusEffects.Entries;

        public StatEntryListData StatEntries => statEntries;
        public IReadOnlyList<AbilityData> StarterAbilities => starterAbilities;
        public EquipmentListData ActiveEquipmentEntries => activeEquipmentEntries;
        public EquipmentListData InactiveEquipmentEntries => inactiveEquipmentEntries;
        public IReadOnlyList<PlayerRecordCondition> PlayerRecordConditions => playerRecordConditions;
        public QuestData TrackableQuestData => trackableQuestData;
        public bool IsForceLocked => isForceLocked;
    }
}
