/*
 * Stores one ability's authored settings as a Unity data asset and exposes them to game code
 * without letting it write them: localization keys, icon and cast-effect addresses, upgrade and
 * ascension lists, costs, cooldown and crit options, targeting, animation choice, and the action
 * and helper data it runs. Most members hand back the serialized field itself, so list-typed
 * members give callers the asset's own lists behind read-only interfaces rather than copies. The
 * Try- methods pair an out value with a flag for whether an optional reference or tag is set. The
 * only setter writes through EditorOnlySetter instead of assigning the field.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using FixedPointy;
using LansaLix;
using LansaLix.SharedDataLoader;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.Serialization;
using TMPro;
using Unity.Mathematics;
using UnityEngine.Events;
using UnityEngine.InputSystem;
using UnityEngine.Rendering;
using UnityEngine.Scripting;
using UnityEngine.Timeline;
namespace LansaLix.Ares.SharedSOs
{
	[LocTable("SoAbilityDataStringTable")]
	public sealed class AbilityData : BaseData, INameable, IDescribeable, IRarity, IAssetAddressIcon, IAssetAddressIconLarge
	{
		/// <summary>
		/// Returned unchanged as NameKey.
		/// </summary>
		[SerializeField]
		[Localize(false)]
		private string abilityName = string.Empty;

		[Description]
		[Localize(false)]
		[SerializeField]
		private string description = string.Empty;

		/// <summary>
		/// The Unity attribute lets values saved under the old field name "flavorText" still load
		/// into this field.
		/// </summary>
		[FormerlySerializedAs("flavorText")]
		[SerializeField]
		[Description]
		[Localize(false)]
		private string upgradeText = string.Empty;

		[SerializeField]
		[Localize(false)]
		private string lockedText = string.Empty;

		/// <summary>
		/// Only this reference's runtime key is exposed, and only when that key is a string; see
		/// AssetAddressIcon.
		/// </summary>
		[SerializeField]
		private AssetReferenceSprite assetAddressArt;

		[SerializeField]
		private AssetReferenceSprite assetAddressArtLarge;

		/// <summary>
		/// Exposed alongside the override below; this class never checks the flag before returning
		/// the override.
		/// </summary>
		[SerializeField]
		private bool useVisualStateOverride;

		[SerializeField]
		private AbilityDataVisualStateOverride abilityDataVisualStateOverride;

		[SerializeField]
		private ComponentReferenceFxAbilityCast assetAbilityCastFX;

		[SerializeField]
		private List<ActionTagData> actionTags = new List<ActionTagData>();

		[SerializeField]
		private CharacterClassType characterClassType;

		[SerializeField]
		private RarityType rarity;

		[Tooltip("List of AbilityData that this AbilityData can be ascended to")]
		[SerializeField]
		private List<AbilityData> ascensions = new List<AbilityData>();

		[SerializeField]
		private List<AbilityUpgradeData> mainUpgrades = new List<AbilityUpgradeData>();

		[SerializeField]
		private List<AbilityUpgradeData> bonusUpgrades = new List<AbilityUpgradeData>();

		[Tooltip("Change to the ability's VFX and targeting that is applied when the specified status effect is active on the player")]
		[SerializeField]
		private AbilityMutationUpgrade mutationUpgrade;

		/// <summary>
		/// A new asset starts with one cost entry of ResourceType.NONE, so the list is not empty
		/// unless emptied in the inspector.
		/// </summary>
		[SerializeField]
		private List<ResourceCost> resourceCosts = new List<ResourceCost> { new ResourceCost(ResourceType.NONE) };

		[SerializeField]
		private bool movesToTarget;

		[SerializeField]
		private bool movesToTargetIgnoreCollision;

		[SerializeField]
		private bool doesNotTriggerMovement;

		[SerializeField]
		private int cooldownTurnCount;

		[SerializeField]
		private StatData cooldownReducingStat;

		[SerializeField]
		private bool startsCombatOnCooldown;

		[SerializeField]
		private StatData critChanceIncreasingStat;

		[SerializeField]
		private bool cannotCrit;

		/// <summary>
		/// Handed out only through the TargetInfo.IReadonly interface, so callers of GetTargetInfo
		/// see the read-only view.
		/// </summary>
		[SerializeField]
		private TargetInfo targetInfo = new TargetInfo();

		[Tooltip("When true, the ability can only be played if the target position is valid (on navmesh and not intersecting with collision)")]
		[SerializeField]
		private bool checkTargetPositionValidity;

		[SerializeField]
		private StatusEffectEntryListData statusEffectEntries = new StatusEffectEntryListData();

		[SerializeField]
		private AbilityAnimationType animationType = AbilityAnimationType.MeleeAttack;

		[SerializeField]
		private string customAnimationTypeTag = string.Empty;

		[SerializeField]
		private string customIntentAnimationTag = string.Empty;

		[SerializeField]
		private GenericSerializedListData<ActionDataWrapper> actionDataWrappers = new GenericSerializedListData<ActionDataWrapper>();

		[SerializeField]
		private List<AbilityAdditionalHelperDataWrapper> helperDatas = new List<AbilityAdditionalHelperDataWrapper>();

		[SerializeField]
		private List<PlayerRecordCondition> requiredPlayerRecordConditions = new List<PlayerRecordCondition>();

		[SerializeField]
		private FilteredPlayerRecordUpdateList playerRecordUpdates = new FilteredPlayerRecordUpdateList();

		[SerializeField]
		private List<StatusDamageBonus> statusDamageBonuses = new List<StatusDamageBonus>();

		/// <summary>
		/// Kept as a GUID string rather than an object reference, and returned as-is by
		/// OptionalStatusEffectNumeralReferenceGuid.
		/// </summary>
		[ScriptableObjectToGuid("Optional Status Effect Numeral Reference", typeof(StatusEffectData))]
		[SerializeField]
		private string optionalStatusEffectNumeralReferenceGuid = string.Empty;

		public string NameKey => abilityName;

		/// <summary>
		/// For an asset named "Fireball" with NameKey "k" and Guid "g" this yields
		/// "AbilityData-Fireball (k g)".
		/// </summary>
		public string DebugName => "AbilityData-" + name + " (" + NameKey + " " + Guid + ")";

		public string DescriptionKey => description;

		public string UpgradeText => upgradeText;

		public string LockedText
		{
			get
			{
				return lockedText;
			}
			set
			{
				// Writes go through EditorOnlySetter by reference rather than assigning the field
				// directly.
				EditorOnlySetter.Set(ref lockedText, value);
			}
		}

		public IReadOnlyList<ActionTagData> GetActionTags()
		{
			return actionTags;
		}

		/// <summary>
		/// Falls back to an empty string both when no sprite reference is set and when its
		/// RuntimeKey is not a string, since the "as" cast yields null.
		/// </summary>
		public string AssetAddressIcon => (assetAddressArt?.RuntimeKey as string) ?? string.Empty;

		public string AssetAddressIconLarge => (assetAddressArtLarge?.RuntimeKey as string) ?? string.Empty;

		public bool UseVisualStateOverride => useVisualStateOverride;

		public AbilityDataVisualStateOverride AbilityDataVisualStateOverride => abilityDataVisualStateOverride;

		/// <summary>
		/// Uses the reference's AssetGUID, not its RuntimeKey as the icon addresses do.
		/// </summary>
		public string AssetAddressCastFx => assetAbilityCastFX?.AssetGUID ?? string.Empty;

		/// <summary>
		/// True only when a cast-effect reference with a non-empty GUID is assigned.
		/// </summary>
		public bool HasVisualEffects => !string.IsNullOrEmpty(AssetAddressCastFx);

		public RarityType Rarity => rarity;

		public IReadOnlyList<AbilityData> Ascensions => ascensions;

		public IReadOnlyList<AbilityUpgradeData> MainUpgrades => mainUpgrades;

		public IReadOnlyList<AbilityUpgradeData> BonusUpgrades => bonusUpgrades;

		public bool TryGetMutationUpgrade(out AbilityMutationUpgrade value)
		{
			// The out value is assigned even when unset, so callers get null alongside false.
			bool result = mutationUpgrade != null;
			value = mutationUpgrade;
			return result;
		}

		public CharacterClassType CharacterClassType => characterClassType;

		public bool MovesToTarget => movesToTarget;

		public bool MovesToTargetIgnoreCollision => movesToTargetIgnoreCollision;

		public bool DoesNotTriggerMovement => doesNotTriggerMovement;

		public int CooldownTurnCount => cooldownTurnCount;

		public bool StartsCombatOnCooldown => startsCombatOnCooldown;

		public bool CannotCrit => cannotCrit;

		/// <summary>
		/// Returns the serialized list itself, typed as IEnumerable.
		/// </summary>
		public IEnumerable<ResourceCost> GetResourceCosts()
		{
			return resourceCosts;
		}

		public bool TryGetCooldownReducingStat(out StatData value)
		{
			// Assigned before the test, so a false result always comes with a null value.
			value = cooldownReducingStat;
			return value != null;
		}

		public bool TryGetCritChanceIncreasingStat(out StatData value)
		{
			value = critChanceIncreasingStat;
			return value != null;
		}

		public AbilityAnimationType GetAnimationType()
		{
			return animationType;
		}

		public string GetCustomAnimationTypeTag()
		{
			return customAnimationTypeTag;
		}

		/// <summary>
		/// Scans the costs in order and returns the first matching entry's Amount, ignoring later
		/// duplicates; with no match it returns 0. Example: costs [(Mana, 2), (Mana, 5)] give 2 for
		/// Mana and 0 for any type not listed.
		/// </summary>
		public int GetUnadjustedCostForResource(ResourceType resourceType)
		{
			foreach (ResourceCost resourceCost in GetResourceCosts())
			{
				if (resourceCost.ResourceType == resourceType)
				{
					return resourceCost.Amount;
				}
			}

			return 0;
		}

		public bool TryGetAnimationTypeTag(out AbilityAnimationTypeTag value)
		{
			// False for NONE, and for Custom when its tag is null or empty; any other type counts
			// as valid whatever the custom tag holds. Example: Custom with "" gives false,
			// MeleeAttack with "" gives true.
			bool result = animationType != AbilityAnimationType.NONE && (animationType != AbilityAnimationType.Custom || !string.IsNullOrEmpty(customAnimationTypeTag));
			// The tag struct is built even on false, with a null custom tag replaced by an empty
			// string.
			value = new AbilityAnimationTypeTag(animationType, customAnimationTypeTag ?? string.Empty);
			return result;
		}

		public bool TryGetCustomIntentAnimationTag(out string value)
		{
			// The raw field goes out even when empty, so the flag, not the value, tells whether a
			// tag exists.
			bool result = !string.IsNullOrEmpty(customIntentAnimationTag);
			value = customIntentAnimationTag;
			return result;
		}

		public TargetInfo.IReadonly GetTargetInfo()
		{
			return targetInfo;
		}

		public StatusEffectEntryListData GetStatusEffectEntries()
		{
			return statusEffectEntries;
		}

		public bool GetCheckTargetPositionValidity()
		{
			return checkTargetPositionValidity;
		}

		public IReadOnlyList<ActionDataWrapper> GetActionDataWrappers()
		{
			// Unwraps the serialized list wrapper and returns its Entries.
			return actionDataWrappers.Entries;
		}

		public IReadOnlyList<AbilityAdditionalHelperDataWrapper> GetHelperDatas()
		{
			return helperDatas;
		}

		public IReadOnlyList<PlayerRecordCondition> RequiredPlayerRecordConditions => requiredPlayerRecordConditions;

		public FilteredPlayerRecordUpdateList PlayerRecordUpdates => playerRecordUpdates;

		public void SetRequiredPlayerRecordConditionsEditorOnly(List<PlayerRecordCondition> conditions)
		{
		}

		public IReadOnlyList<StatusDamageBonus> StatusDamageBonuses => statusDamageBonuses;

		/// <summary>
		/// Not resolved to an asset here; callers receive the raw GUID string.
		/// </summary>
		public string OptionalStatusEffectNumeralReferenceGuid => optionalStatusEffectNumeralReferenceGuid;
	}
}
