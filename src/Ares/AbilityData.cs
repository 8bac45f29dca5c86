using System;
using System.Collections.Generic;
using LansaLix.SharedDataJson;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.Serialization;

namespace LansaLix.Ares
{
    [LocTable("SoAbilityDataStringTable")]
    public sealed class AbilityData : BaseData, INameable, IDescribeable, IRarity, IAssetAddressIcon, IAssetAddressIconLarge
    {
        public string NameKey => abilityName;
        // Eventually we want to create localized data from the game, but using debug for now
        public string DebugName => $"AbilityData-{base.name} ({NameKey} {Guid})";

        public string DescriptionKey => description;
        public string UpgradeText => upgradeText;

        public string LockedText
        {
            set {EditorOnlySetter.Set(ref lockedText, value);}
            get
            {
                Debug.Assert( !String.IsNullOrEmpty(lockedText), $"No upgrade text for Ability ({DebugName}). Ability Locked text is required for Tome Unlock Menu" );  
                return lockedText;
            }
        }

        [Localize(false)]
        [SerializeField] private string abilityName = string.Empty;
        [Description]
        [Localize(false)]
        [SerializeField] private string description = string.Empty;
        [Description]
        [Localize(false)]
        [FormerlySerializedAs("flavorText")]
        [SerializeField] private string upgradeText = string.Empty;
        [Localize(false)]
        [SerializeField] private string lockedText = string.Empty;

        [SerializeField] private List<ActionTagData> actionTags = new();
        public IReadOnlyList<ActionTagData> GetActionTags() { return actionTags; }

        #region Art

        public string AssetAddressIcon => this.assetAddressArt?.RuntimeKey as string ?? string.Empty;

        public string AssetAddressIconLarge => this.assetAddressArtLarge?.RuntimeKey as string ?? string.Empty;
        
        [SerializeField] private AssetReferenceSprite assetAddressArt;
        [SerializeField] private AssetReferenceSprite assetAddressArtLarge;

        public bool UseVisualStateOverride => useVisualStateOverride;
        public AbilityDataVisualStateOverride AbilityDataVisualStateOverride
            => abilityDataVisualStateOverride;

        [SerializeField] private bool useVisualStateOverride;
        [SerializeField] private AbilityDataVisualStateOverride abilityDataVisualStateOverride;
        
        #endregion

        #region Visuals

        public string AssetAddressCastFx
            => assetAbilityCastFX?.AssetGUID ?? string.Empty;
        
        public bool HasVisualEffects => !string.IsNullOrEmpty(AssetAddressCastFx);

        [SerializeField] private ComponentReferenceFxAbilityCast assetAbilityCastFX;

        #endregion
        
        #region Loot

        public RarityType Rarity => rarity;
        [SerializeField] private CharacterClassType characterClassType;
        [SerializeField] private RarityType rarity;

        #endregion

        #region Ascended

        public IReadOnlyList<AbilityData> Ascensions => ascensions;
        [Tooltip("List of AbilityData that this AbilityData can be ascended to")]
        [SerializeField] private List<AbilityData> ascensions = new();

        #endregion
        
        #region Upgrades

        public IReadOnlyList<AbilityUpgradeData> MainUpgrades => mainUpgrades;
        [SerializeField] private List<AbilityUpgradeData> mainUpgrades = new();
        public IReadOnlyList<AbilityUpgradeData> BonusUpgrades => bonusUpgrades;
        [SerializeField] private List<AbilityUpgradeData> bonusUpgrades = new();

        #endregion

        #region MutationUpgrades

        public bool TryGetMutationUpgrade(out AbilityMutationUpgrade value)
        {
            var hasValue = this.mutationUpgrade != null;
            value = this.mutationUpgrade;
            return hasValue;
        }
        
        [Tooltip("Change to the ability's VFX and targeting that is applied when the specified status effect is active on the player")]
        [SerializeField] private AbilityMutationUpgrade mutationUpgrade;

        #endregion
        
        #region ResourceModifiers
        
        public CharacterClassType CharacterClassType => characterClassType;
        
        public bool MovesToTarget => movesToTarget;

        public bool MovesToTargetIgnoreCollision => movesToTargetIgnoreCollision;

        public bool DoesNotTriggerMovement => doesNotTriggerMovement;
        

[SerializeField]        private bool movesToTarget;
        [SerializeField] private bool movesToTargetIgnoreCollision;
        [SerializeField] private bool doesNotTriggerMovement;


        public int CooldownTurnCount => cooldownTurnCount;

        [SerializeField]        private int cooldownTurnCount;

        public bool TryGetCooldownReducingStat(out StatData value)
        {
            value = cooldownReducingStat;
            return value != null;
        }

        [SerializeField]        private StatData cooldownReducingStat;

        public bool StartsCombatOnCooldown => startsCombatOnCooldown;

        [SerializeField] private bool startsCombatOnCooldown;

        public bool TryGetCritChanceIncreasingStat(out StatData value)
        {
            value = critChanceIncreasingStat;
            return value != null;
        }

        [SerializeField]        private StatData critChanceIncreasingStat;

        public bool CannotCrit => cannotCrit;

        [SerializeField]        private bool cannotCrit;

        #endregion

        #region Costs

        public IEnumerable<ResourceCost> GetResourceCosts()
        {
            return resourceCosts;
        }

        [SerializeField] private List<ResourceCost> resourceCosts = new() { new ResourceCost(ResourceType.NONE) };

        #endregion

        #region ActionData
        
        public AbilityAnimationType GetAnimationType()
        {
            return animationType;
        }

        public string GetCustomAnimationTypeTag()
        {
            return customAnimationTypeTag;
        }

        public int GetUnadjustedCostForResource(ResourceType resourceType)
        {
            foreach ( var resourceCost in GetResourceCosts() )
            {
                if ( resourceCost.ResourceType == resourceType )
                {
                    return resourceCost.Amount;
                }
            }

            return 0;
        }
        
        public bool TryGetAnimationTypeTag(out AbilityAnimationTypeTag value)
        {
            var hasValue = animationType != AbilityAnimationType.NONE &&
                           (animationType != AbilityAnimationType.Custom ||
                            !String.IsNullOrEmpty(customAnimationTypeTag));
            value = new AbilityAnimationTypeTag(animationType, customAnimationTypeTag ?? string.Empty);
            return hasValue;
        }

        public bool TryGetCustomIntentAnimationTag(out string value)
        {
            var hasValue = !String.IsNullOrEmpty(customIntentAnimationTag);
            value = this.customIntentAnimationTag;
            return hasValue;
        }
        
        public TargetInfo.IReadonly GetTargetInfo()
        {
            return targetInfo;
        }

        public StatusEffectEntryListData GetStatusEffectEntries()
        {
            return statusEffectEntries;
        }
        
        public bool GetCheckTargetPositionValidity() { return checkTargetPositionValidity;  }
        
        public IReadOnlyList<ActionDataWrapper> GetActionDataWrappers()
        {
            return actionDataWrappers.Entries;
        }

        [SerializeField] private AbilityAnimationType animationType = AbilityAnimationType.MeleeAttack;
        [SerializeField] private string customAnimationTypeTag = string.Empty;
        [SerializeField] private string customIntentAnimationTag = string.Empty;

        [SerializeField] private TargetInfo targetInfo = new();

        [SerializeField] private StatusEffectEntryListData statusEffectEntries = new();

        [Tooltip(
            "When true, the ability can only be played if the target position is valid (on navmesh and not intersecting with collision)")]
        [SerializeField] private bool checkTargetPositionValidity;

        [SerializeField] private GenericSerializedListData<ActionDataWrapper> actionDataWrappers = new();
        
        #endregion

        #region HelperDatas
        
        public IReadOnlyList<AbilityAdditionalHelperDataWrapper> GetHelperDatas()
        {
            return helperDatas;
        }

        [SerializeField] private List<AbilityAdditionalHelperDataWrapper> helperDatas = new();

        #endregion
        
        
        #region PlayerRecords

        public IReadOnlyList<PlayerRecordCondition> RequiredPlayerRecordConditions => requiredPlayerRecordConditions;
        [SerializeField] private List<PlayerRecordCondition> requiredPlayerRecordConditions = new();

        public FilteredPlayerRecordUpdateList PlayerRecordUpdates => playerRecordUpdates;
        [SerializeField] private FilteredPlayerRecordUpdateList playerRecordUpdates = new();

        public void SetRequiredPlayerRecordConditionsEditorOnly(List<PlayerRecordCondition> conditions)
        {
#if UNITY_EDITOR
            DataEditorOnlyUtil.EditorOnly();
            requiredPlayerRecordConditions = conditions;
#endif
        }
        
        #endregion

        
        public IReadOnlyList<StatusDamageBonus> StatusDamageBonuses => statusDamageBonuses;
        [SerializeField] private List<StatusDamageBonus> statusDamageBonuses = new();

        [ScriptableObjectToGuid("Optional Status Effect Numeral Reference", typeof(StatusEffectData))]
        [SerializeField] private string optionalStatusEffectNumeralReferenceGuid = string.Empty;
        public string OptionalStatusEffectNumeralReferenceGuid => optionalStatusEffectNumeralReferenceGuid;
    }
}
