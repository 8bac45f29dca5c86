/*
 * Inspector-serialized data definitions for stage books, stage mutators, stats, stat tags and
 * status damage bonuses. Each class keeps its values in private serialized fields and hands them
 * out through getters, so callers cannot reassign a field but do receive the stored lists
 * themselves. The only logic here turns addressable sprite references into string keys, builds a
 * debug label, reports whether an optional ability draft asset is set, and asks StatDataGuids
 * whether a stat's id is a core stat. Classes refer to one another either by direct reference, as
 * when a stat tag entry links an ActionTagData to a StatData, or by lists of string ids.
 */
using System;
using System.Collections.Generic;
using LansaLix.Ares;
using LansaLix.SharedDataLoader;
using UnityEngine;
using UnityEngine.AddressableAssets;
using FixedPointy;
using LansaLix.Ares.SharedSOs.WorldGen;

namespace LansaLix.Ares.SharedSOs
{
	/// <summary>
	/// Links an interactable to the stage it leads to, and adds a list of other books excluded when
	/// this one is selected, an optional icon and a list of player record conditions.
	/// </summary>
	public sealed class StageBookData : BaseData, IAssetAddressIcon
	{
		public InteractableData InteractableData
		{
			get { return interactableData; }
		}

		public Stage TargetStage
		{
			get { return targetStage; }
		}

		/// <summary>
		/// Returns the serialized list itself, not a copy, so adding or removing through it edits
		/// the asset's data; the field is initialized to an empty list rather than null.
		/// </summary>
		public List<StageBookData> BooksExcludedWhenSelected
		{
			get { return booksExcludedWhenSelected; }
		}

		public string AssetAddressIcon
		{
			// Gives the addressable runtime key as a string; when no reference is assigned or the
			// key is not a string, the null-conditional and the as-cast fall through to an empty
			// string, so callers get "" rather than null.
			get { return assetAddressIcon?.RuntimeKey as string ?? string.Empty; }
		}

		public List<PlayerRecordCondition> PlayerRecordConditions
		{
			get { return playerRecordConditions; }
		}

		/// <summary>
		/// interactableData and targetStage are tagged AssertNotNull, unlike the icon reference and
		/// the two lists, which may be left empty.
		/// </summary>
		[AssertNotNull]
		[UnityEngine.SerializeField]
		private InteractableData interactableData;

		[AssertNotNull]
		[UnityEngine.SerializeField]
		private Stage targetStage;

		[UnityEngine.SerializeField]
		private List<StageBookData> booksExcludedWhenSelected = new List<StageBookData>();

		[UnityEngine.SerializeField]
		private AssetReferenceSprite assetAddressIcon;

		[UnityEngine.SerializeField]
		private List<PlayerRecordCondition> playerRecordConditions = new List<PlayerRecordCondition>();
	}
}

namespace LansaLix.Ares.SharedSOs
{
	/// <summary>
	/// Bundles a difficulty adjustment, mutator elements, rewards granted on selection, a forced
	/// random ability draft, daily challenge tagging and allow or block id lists for drafts, with
	/// its name text taken from the required helperData.
	/// </summary>
	public sealed class StageMutatorData : BaseData, INameable
	{
		public string NameKey
		{
			// Reads through helperData, which is tagged AssertNotNull; if it were unassigned, this
			// getter and DebugName would throw a NullReferenceException.
			get { return helperData.NameKey; }
		}

		public string DebugName
		{
			get
			{
				// For example an asset named "Frost" with NameKey "k" and Guid "g" gives
				// "StageMutatorData-Frost (k g)"; name is the Unity object name and Guid is
				// inherited.
				return "StageMutatorData-" + name + " (" + NameKey + " " + Guid + ")";
			}
		}

		public int DifficultyAdjustment
		{
			get { return difficultyAdjustment; }
		}

		public List<StageMutatorDataElement> MutatorElements
		{
			get { return mutatorElements; }
		}

		public HelperData HelperData
		{
			get { return helperData; }
		}

		public int RunCurrencyGainedOnSelection
		{
			get { return runCurrencyGainedOnSelection; }
		}

		public int GlyphsGainedOnSelection
		{
			get { return glyphsGainedOnSelection; }
		}

		public int AbilityDraftForcedRandomDraftCount
		{
			get { return abilityDraftForcedRandomDraftCount; }
		}

		/// <summary>
		/// Returns true only when abilityDraftDataForRandomDraft is assigned; value is set to the
		/// field either way, so on a false result it is null.
		/// </summary>
		public bool TryGetAbilityDraftData(out AbilityDraftData value)
		{
			bool result = abilityDraftDataForRandomDraft != null;
			value = abilityDraftDataForRandomDraft;
			return result;
		}

		public bool IsHiddenFromUI
		{
			get { return isHiddenFromUI; }
		}

		/// <summary>
		/// Returns the stored list, so changes made by the caller change this asset's tags.
		/// </summary>
		public List<string> GetDailyChallengeTags()
		{
			return dailyChallengeTags;
		}

		public float GetDailyChallengeWeight()
		{
			return dailyChallengeWeight;
		}

		/// <summary>
		/// Exposes the stored ids as read-only; each id refers to an ActionTagData, as the
		/// attribute on the backing field records.
		/// </summary>
		public IReadOnlyList<string> AllowedDraftVestigeActionTagDataIds
		{
			get { return allowedDraftVestigeActionTagDataIds; }
		}

		public IReadOnlyList<string> BlockedDraftVestigeDataIds
		{
			get { return blockedDraftVestigeDataIds; }
		}

		public IReadOnlyList<string> AllowedDraftAbilityActionTagDataIds
		{
			get { return allowedDraftAbilityActionTagDataIds; }
		}

		public IReadOnlyList<string> BlockedDraftAbilityDataIds
		{
			get { return blockedDraftAbilityDataIds; }
		}

		[UnityEngine.SerializeField]
		private int difficultyAdjustment;

		[UnityEngine.SerializeField]
		private List<StageMutatorDataElement> mutatorElements = new List<StageMutatorDataElement>();

		[AssertNotNull]
		[UnityEngine.SerializeField]
		private HelperData helperData;

		[UnityEngine.SerializeField]
		private int runCurrencyGainedOnSelection;

		[UnityEngine.SerializeField]
		private int glyphsGainedOnSelection;

		[UnityEngine.SerializeField]
		private int abilityDraftForcedRandomDraftCount;

		[UnityEngine.SerializeField]
		private AbilityDraftData abilityDraftDataForRandomDraft;

		[UnityEngine.SerializeField]
		private bool isHiddenFromUI;

		[UnityEngine.SerializeField]
		private List<string> dailyChallengeTags = new List<string>();

		/// <summary>
		/// Defaults to 1 when not changed in the inspector.
		/// </summary>
		[UnityEngine.SerializeField]
		private float dailyChallengeWeight = 1;

		/// <summary>
		/// These four lists store asset ids as strings rather than object references; the
		/// ScriptableObjectToGuidList attribute carries a label and the asset type each id refers
		/// to: ActionTagData for the allowed tag lists, EquipmentData and AbilityData for the
		/// blocked lists.
		/// </summary>
		[ScriptableObjectToGuidList("Allowed Draft Vestige Tag", typeof(ActionTagData))]
		[UnityEngine.SerializeField]
		private List<string> allowedDraftVestigeActionTagDataIds = new List<string>();

		[ScriptableObjectToGuidList("Blocked Draft Vestige", typeof(EquipmentData))]
		[UnityEngine.SerializeField]
		private List<string> blockedDraftVestigeDataIds = new List<string>();

		[ScriptableObjectToGuidList("Allowed Draft Ability Tag", typeof(ActionTagData))]
		[UnityEngine.SerializeField]
		private List<string> allowedDraftAbilityActionTagDataIds = new List<string>();

		[ScriptableObjectToGuidList("Blocked Draft Ability", typeof(AbilityData))]
		[UnityEngine.SerializeField]
		private List<string> blockedDraftAbilityDataIds = new List<string>();
	}
}

namespace LansaLix.Ares.SharedSOs
{
	/// <summary>
	/// Groups stage mutators in one list asset; the list keeps the order and any duplicates it was
	/// authored with.
	/// </summary>
	public sealed class StageMutatorListData : BaseData
	{
		public List<StageMutatorData> StageMutators
		{
			get { return stageMutators; }
		}

		[UnityEngine.SerializeField]
		private List<StageMutatorData> stageMutators = new List<StageMutatorData>();
	}
}

namespace LansaLix.Ares.SharedSOs
{
	/// <summary>
	/// Holds the localization keys for a stat's name, replacement string and description, plus an
	/// accent color, two icon sizes and a primary flag.
	/// </summary>
	[LocTable("SoStatDataStringTable")]
	public sealed class StatData : BaseData, INameable, IDescribeable
	{
		public string NameKey
		{
			get { return statName; }
		}

		public string ReplacementStringKey
		{
			get { return replacementString; }
		}

		public string DescriptionKey
		{
			get { return description; }
		}

		public string AssetAddressIcon24
		{
			get { return assetAddressIcon24?.RuntimeKey as string ?? string.Empty; }
		}

		public string AssetAddressIcon32
		{
			get { return assetAddressIcon32?.RuntimeKey as string ?? string.Empty; }
		}

		public Color Color
		{
			get { return accentColor; }
		}

		/// <summary>
		/// Decided by the inherited Guid through StatDataGuids, not by any serialized field, so it
		/// is independent of isPrimaryStat.
		/// </summary>
		public bool IsCoreStat()
		{
			return StatDataGuids.IsCoreStat(Guid);
		}

		public bool IsPrimaryStat()
		{
			return isPrimaryStat;
		}

		[Localize(false)]
		[UnityEngine.SerializeField]
		private string statName = string.Empty;

		/// <summary>
		/// Defaults to Color.clear, so a stat left unset has a fully transparent accent with all
		/// four components zero.
		/// </summary>
		[UnityEngine.SerializeField]
		private Color accentColor = Color.clear;

		[Localize(false)]
		[UnityEngine.SerializeField]
		private string replacementString = string.Empty;

		[Description]
		[Localize(false)]
		[UnityEngine.SerializeField]
		private string description = string.Empty;

		/// <summary>
		/// The header covers the fields below it, so per its text a stat with isPrimaryStat set
		/// needs both icons assigned; nothing in this class checks that, and without them the icon
		/// getters return "".
		/// </summary>
		[UnityEngine.Header("Primary stats require the following fields to be set")]
		[UnityEngine.SerializeField]
		private bool isPrimaryStat;

		[UnityEngine.SerializeField]
		private AssetReferenceSprite assetAddressIcon24;

		[UnityEngine.SerializeField]
		private AssetReferenceSprite assetAddressIcon32;
	}
}

namespace LansaLix.Ares.SharedSOs
{
	/// <summary>
	/// Holds lists mapping action tags to stats with damage or find multipliers, weakness and
	/// resistance lists, a bonus ticket curve and six flags toggling tag-based draft find bonuses,
	/// all false by default.
	/// </summary>
	[UnityEngine.CreateAssetMenu(fileName = "StatTagData", menuName = "Artemis/StatTagData")]
	public sealed class StatTagData : BaseData
	{
		public IEnumerable<StatTagDataEntry> StatTagEntries
		{
			get { return statTagEntries; }
		}

		public IEnumerable<StatTagDamageMultiplierDataEntry> BindingOnlyMultiplierStats
		{
			get { return bindingOnlyMultiplierStats; }
		}

		public IEnumerable<StatTagDataEntry> WeaknessTagEntries
		{
			get { return weaknessTagEntries; }
		}

		public IEnumerable<FlatStatTagDataEntry> ResistanceTagEntries
		{
			get { return resistanceTagEntries; }
		}

		public IEnumerable<StatTagFindMultiplierDataEntry> DraftFindMultiplierStatTagEntries
		{
			get { return draftFindMultiplierStatTagEntries; }
		}

		/// <summary>
		/// Despite the singular name, this returns the whole list of guaranteed ability entries.
		/// </summary>
		public IEnumerable<StatTagGuaranteedAbilityFindDataEntry> GuaranteedAbilityFindDataEntry
		{
			get { return guaranteedAbilityFindDataEntries; }
		}


		public IEnumerable<StatTagFindBonusTicketCurveEntry> DraftFindBonusTicketCurveEntries
		{
			get { return draftFindBonusTicketCurveEntries; }
		}

		public bool EnableAbilityUnlockDraftFindBonusForTags
		{
			get { return enableAbilityUnlockDraftFindBonusForTags; }
		}

		public bool EnableAbilityUpgradeDraftFindBonusForTags
		{
			get { return enableAbilityUpgradeDraftFindBonusForTags; }
		}

		public bool EnableAbilityUpgradeSingleRandomDraftFindBonusForTags
		{
			get { return enableAbilityUpgradeSingleRandomDraftFindBonusForTags; }
		}

		public bool EnableStatusEffectUnlockDraftFindBonusForTags
		{
			get { return enableStatusEffectUnlockDraftFindBonusForTags; }
		}

		public bool EnableItemDraftFindBonusForTags
		{
			get { return enableItemDraftFindBonusForTags; }
		}

		public bool EnableGuaranteedAbilityDraftForTags
		{
			get { return enableGuaranteedAbilityDraftForTags; }
		}

		[System.SerializableAttribute]
		public class StatTagDataEntry
		{
			[AssertNotNull]
			[UnityEngine.SerializeField]
			private ActionTagData actionTag;

			[UnityEngine.SerializeField]
			private StatData statData;

			[UnityEngine.SerializeField]
			private FixWrapper damageMultiplier = FixWrapper.One;

			public ActionTagData GetActionTag()
			{
				return actionTag;
			}

			public StatData GetStatData()
			{
				return statData;
			}

			public Fix GetDamageMultiplier()
			{
				return damageMultiplier.ToFix();
			}
		}

		[UnityEngine.SerializeField]
		private List<StatTagDataEntry> statTagEntries = new List<StatTagDataEntry>();

		[System.SerializableAttribute]
		public class StatTagDamageMultiplierDataEntry
		{
			[UnityEngine.SerializeField]
			private StatData statData;

			[UnityEngine.SerializeField]
			private FixWrapper damageMultiplier = FixWrapper.One;

			public StatData GetStatData()
			{
				return statData;
			}

			public Fix GetDamageMultiplier()
			{
				return damageMultiplier.ToFix();
			}
		}

		[UnityEngine.SerializeField]
		private List<StatTagDamageMultiplierDataEntry> bindingOnlyMultiplierStats = new List<StatTagDamageMultiplierDataEntry>();

		[UnityEngine.SerializeField]
		private List<StatTagDataEntry> weaknessTagEntries = new List<StatTagDataEntry>();

		[System.SerializableAttribute]
		public class FlatStatTagDataEntry
		{
			[AssertNotNull]
			[UnityEngine.SerializeField]
			private ActionTagData actionTag;

			[UnityEngine.SerializeField]
			private StatData statData;

			public ActionTagData GetActionTag()
			{
				return actionTag;
			}

			public StatData GetStatData()
			{
				return statData;
			}
		}

		[UnityEngine.SerializeField]
		private List<FlatStatTagDataEntry> resistanceTagEntries = new List<FlatStatTagDataEntry>();

		[System.SerializableAttribute]
		public class StatTagFindMultiplierDataEntry
		{
			[AssertNotNull]
			[UnityEngine.SerializeField]
			private ActionTagData actionTag;

			[AssertNotNull]
			[UnityEngine.SerializeField]
			private StatData statData;

			[UnityEngine.SerializeField]
			private Fix findMultiplier = Fix.One;

			public ActionTagData ActionTag
			{
				get { return actionTag; }
			}

			public StatData StatData
			{
				get { return statData; }
			}

			public Fix FindMultiplier
			{
				get { return findMultiplier; }
			}
		}

		[UnityEngine.SerializeField]
		private List<StatTagFindMultiplierDataEntry> draftFindMultiplierStatTagEntries = new List<StatTagFindMultiplierDataEntry>();

		[System.SerializableAttribute]
		public class StatTagGuaranteedAbilityFindDataEntry
		{
			[UnityEngine.SerializeField]
			[AssertNotNull]
			private ActionTagData actionTag;

			[UnityEngine.SerializeField]
			[AssertNotNull]
			private StatData statData;

			public ActionTagData ActionTag
			{
				get { return actionTag; }
			}

			public StatData StatData
			{
				get { return statData; }
			}
		}

		[UnityEngine.SerializeField]
		private List<StatTagGuaranteedAbilityFindDataEntry> guaranteedAbilityFindDataEntries =
			new List<StatTagGuaranteedAbilityFindDataEntry>();

		[System.SerializableAttribute]
		public class StatTagFindBonusTicketCurveEntry
		{
			[UnityEngine.SerializeField]
			private int statThreshold;

			[UnityEngine.SerializeField]
			private int additionalTickets;

			public int StatThreshold
			{
				get { return statThreshold; }
			}

			public int AdditionalTickets
			{
				get { return additionalTickets; }
			}
		}

		[UnityEngine.SerializeField]
		private List<StatTagFindBonusTicketCurveEntry> draftFindBonusTicketCurveEntries = new List<StatTagFindBonusTicketCurveEntry>();

		[UnityEngine.SerializeField]
		private bool enableAbilityUnlockDraftFindBonusForTags = false;

		[UnityEngine.SerializeField]
		private bool enableAbilityUpgradeDraftFindBonusForTags = false;

		[UnityEngine.SerializeField]
		private bool enableAbilityUpgradeSingleRandomDraftFindBonusForTags = false;

		[UnityEngine.SerializeField]
		private bool enableStatusEffectUnlockDraftFindBonusForTags = false;

		[UnityEngine.SerializeField]
		private bool enableItemDraftFindBonusForTags = false;

		[UnityEngine.SerializeField]
		private bool enableGuaranteedAbilityDraftForTags = false;
	}
}

namespace LansaLix.Ares.SharedSOs
{
	[System.SerializableAttribute]
	public sealed class StatusDamageBonus
	{
		public StatData StatData
		{
			get { return statData; }
		}

		public StatusEffectData RequiredStatusEffectData
		{
			get { return requiredStatusEffectData; }
		}

		[AssertNotNull]
		[UnityEngine.SerializeField]
		private StatData statData;

		[AssertNotNull]
		[UnityEngine.SerializeField]
		private StatusEffectData requiredStatusEffectData;
	}
}

namespace LansaLix.Ares.SharedSOs
{
	public sealed class StatusDamageBonusesData : BaseData
	{
		/// <summary>
		/// Exposed as IReadOnlyCollection, which offers a count and enumeration but no indexer.
		/// </summary>
		public IReadOnlyCollection<StatusDamageBonus> Entries
		{
			get { return entries; }
		}

		[UnityEngine.SerializeField]
		private List<StatusDamageBonus> entries = new List<StatusDamageBonus>();
	}
}
