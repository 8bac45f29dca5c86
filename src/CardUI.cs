/*
 * A pooled card widget that shows one of four kinds of content: a status effect or ability
 * upgrade, a trinket, an ability, or an equipment item with its vestige set icons. Initialize must
 * run before any Set, because it wires the vestige icon callbacks and stores the localization
 * reader that SetCommonProperties uses. Each Set overload starts with Clear, records its source
 * data, picks a background, then calls SetCommonProperties for art, title, description, rarity and
 * cost. Every frame, Update eases the scale, feeds the async sprite loaders and refreshes gamepad
 * hints; ApplyScreenInput turns input signals into the selection and hover callbacks.
 */
using DG.Tweening;
using LansaLix.Ares;
using LansaLix.Ares.SharedSOs;
using LansaLix.Ares.WorldHandle;
using LansaLix.EcsEventSystem;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using LansaLix.UI;
using TMPro;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Localization.Components;
using UnityEngine.UI;
using EquipmentType = LansaLix.Ares.EquipmentType;

namespace LansaLix
{
	public sealed class CardUI : MonoBehaviour
	{
		public EntityHandle OwnerEntHandle { get; private set; } = EntityHandle.InvalidEntity;

		public Handle<AbilityInUse> AbilityInUseHandle { get; private set; } = Handle<AbilityInUse>.Invalid;
		public EntityHandle ItemEntityHandle { get; private set; } = EntityHandle.InvalidEntity;
		public bool IsAffordable { get; private set; } = true;
		/// <summary>
		/// True while either async sprite load (main art or action tag icon) is still running, so
		/// callers can wait before revealing a freshly set card.
		/// </summary>
		public bool IsLoading => mainArtSpriteHelper.GetIsLoading() || abilityTypeSpriteHelper.GetIsLoading();

		/// <summary>
		/// Stored only by the ability upgrade Set; Clear does not reset it, so it keeps its value
		/// across later Set calls.
		/// </summary>
		public AbilityUpgradeData AbilityUpgradeData { get; private set; }
		public StatusEffectData PassiveStatusEffectData { get; private set; }
		public AbilityData AbilityData { get; private set; }
		public IItemable ItemData { get; private set; }
		public TrinketData TrinketData { get; private set; }
		public GameUIButton Button => button;
		public bool IsHovered { get; set; }
		/// <summary>
		/// Set by the ability Set and DisableForAscension and reset by Clear; it changes the hover
		/// scale rule, the cost and cooldown tint and how descriptions are localized.
		/// </summary>
		private bool IsAscension { get; set; }
		public Vector3 LeftTooltipPos => leftTooltipPos.position;
		public Vector3 RightTooltipPos => rightTooltipPos.position;
		public IReadOnlyList<VestigeIconUI> VestigeIcons => vestigeIcons;


		[SerializeField] private Transform leftTooltipPos;
		[SerializeField] private Transform rightTooltipPos;

		/// <summary>
		/// When true, the card always eases to hoveredScale and the hover, affordability and banner
		/// checks in UpdateScaleAndArt are skipped.
		/// </summary>
		[SerializeField] private bool alwaysMaxScale = true;
		[Range(0f, 2f)]
		[SerializeField] private float unhoveredScale = .95f;
		[Range(0f, 2f)]
		[SerializeField] private float hoveredScale = 1f;
		[SerializeField] private Color ascensionCooldownCostChangeColor = Color.white;

		[Header("Shared Areas")]
		[SerializeField] private GameUIButton button;
		[SerializeField] private Image mainArt;
		[SerializeField] private RarityVisualData rarityVisualData;
		[SerializeField] private Image rarityBorderBottom;
		[SerializeField] private Image rarityBorderTop;
		[SerializeField] private TextMeshProUGUI titleLabel;
		[SerializeField] private RectTransform scalableArea;
		[SerializeField] private GameObject soldBanner;
		[SerializeField] private GameObject disabledBanner;
		[SerializeField] private Image horizontalRule;
		[SerializeField] private Sprite horizontalRuleImageDefault;
		[SerializeField] private Sprite horizontalRuleImageAscension;
		[Header("Highlight Areas")]
		[SerializeField] private Image highlight;
		[SerializeField] private SpriteState highlightSpriteState;
		[SerializeField] private SpriteState highlightDisabledSpriteState;


		[Header("Description Area")]
		[SerializeField] private LocalizedString statEntryLocString;
		[SerializeField] private TextMeshProUGUI descriptionLabel;
		[SerializeField] private RectTransform descriptionRt;
		[SerializeField, Range(0f, 200f)] private float descriptionHeightDefault;
		/// <summary>
		/// Shorter description height used when vestige icons take up part of the card body;
		/// descriptionHeightDefault applies otherwise.
		/// </summary>
		[SerializeField, Range(0f, 200f)] private float descriptionHeightVestige;

		[Header("Backgrounds")]
		[SerializeField] private Image cardBackground;
		[SerializeField] private Sprite abilityBg;
		[SerializeField] private Sprite abilityLegendaryBg;
		[SerializeField] private Sprite itemBg;
		[SerializeField] private Sprite itemLegendaryBg;
		[SerializeField] private Sprite consumableBg;
		[SerializeField] private Sprite statBg;
		[SerializeField] private Sprite trinketBg;

		[Header("Item Areas")]
		[SerializeField] private List<VestigeIconUI> vestigeIcons = new List<VestigeIconUI>();
		/// <summary>
		/// One entry per vestige set count: entry n lists which vestigeIcons slots to fill when an
		/// item has n plus one sets.
		/// </summary>
		[SerializeField] private List<IconMapping> iconMappings = new List<IconMapping>();

		[Header("Ability Areas")]
		[SerializeField] private GameObject abilityAreaParent;
		[SerializeField] private TextMeshProUGUI abilityCostLabel;
		[SerializeField] private LocalizeStringEvent abilityCostLocEvent;
		[SerializeField] private GameObject abilityTypeArea;
		[SerializeField] private Image abilityTypeImage;
		[SerializeField] private GameObject cooldownArea;
		[SerializeField] private TextMeshProUGUI cooldownLabel;
		[SerializeField] private LocalizeStringEvent cooldownLocEvent;
		[SerializeField] private CurrencyVisualData currencyVisualData;
		[SerializeField] private GameObject costArea;
		[SerializeField] private TextMeshProUGUI costLabel;
		[SerializeField] private LocalizeStringEvent costLocEvent;
		[SerializeField] private LocalizedString costLocString;
		[SerializeField] private LocalizedString freeLocString;

		[Header("Quest Areas")]
		[SerializeField] private GameObject questIcon;

		[Header("Gamepad Icons")]
		[SerializeField] private InputIconContainerUI inputIconContainerB;
		[SerializeField] private InputIconContainerUI inputIconContainerX;
		[SerializeField] private InputIconContainerUI inputIconContainerY;

		private readonly AddressableSpriteHelper mainArtSpriteHelper = new AddressableSpriteHelper();
		private readonly AddressableSpriteHelper abilityTypeSpriteHelper = new AddressableSpriteHelper();
		/// <summary>
		/// Distinct stats shown on the current item card, collected by the item Set and passed as
		/// tooltip stats by CreateHelperHoverEvent.
		/// </summary>
		private readonly List<StatData> hoverStatDatas = new List<StatData>();
		private readonly List<HelperData> hoverHelperDatas = new List<HelperData>();

		/// <summary>
		/// Initialize copies these delegate values into each vestige icon, so handlers must be
		/// assigned before Initialize; a later assignment or += makes a new delegate that the icons
		/// never see.
		/// </summary>
		public Action<VestigeSetState> OnVestigeIconSelected;
		public Action<VestigeSetState> OnVestigeIconHovered;
		public Action<VestigeIconUI> OnVestigeIconGamepadCloseInputPressed;
		public Action<bool> OnVestigeIconUnhovered;
		public Action<CardUI> OnCardSelected;
		public Action<CardUI> OnCardHovered;
		public Action<CardUI> OnCardXGenericPressed;
		public Action OnCardUnhovered;

		private GamepadHintFlags gamepadHintFlags;

		/// <summary>
		/// Bits chosen by SetGamepadHints: the Show flags enable the B, X and Y icons, BHintHide
		/// switches B to its hide state, and the Only and No flags add extra conditions in
		/// UpdateGamepadHints.
		/// </summary>
		[Flags]
		public enum GamepadHintFlags
		{
			ShowBHints = 1 << 0,
			ShowXHints = 1 << 1,
			ShowYHints = 1 << 2,
			BHintHide = 1 << 3,
			OnlyXYHintIfVestige = 1 << 4,
			NoInspectHintIfAnyElementSelected = 1 << 5,
			OnlyHintIfHovered = 1 << 6,
			OnlyBIfVestigeSet = 1 << 7,
		}

		/// <summary>
		/// Hash of the inputs that last drove the hint icons; -1 marks that no hints have been
		/// applied since Clear.
		/// </summary>
		private int lastHintsHash = -1;
		private LocalizationSystem.State.IReadonly localizationRo;


		private void Update()
		{
			UpdateScaleAndArt();
			UpdateGamepadHints();
		}

		/// <summary>
		/// Both sprite helpers get a frame tick here so their pending loads can land on mainArt and
		/// abilityTypeImage.
		/// </summary>
		private void UpdateScaleAndArt()
		{
			mainArtSpriteHelper.Update(mainArt, fallback: null);
			abilityTypeSpriteHelper.Update(abilityTypeImage, fallback: null);
			// A sold card keeps only the sold banner; the disabled banner would otherwise stack on
			// top of it.
			if (soldBanner.activeSelf && disabledBanner.activeSelf)
			{
				disabledBanner.SetActive(false);
			}

			float targetScale = unhoveredScale;
			// Without alwaysMaxScale, the card grows only when it is hovered, affordable, shows no
			// banner, and is not a disabled ascension card.
			if (alwaysMaxScale || (IsHovered && IsAffordable && !soldBanner.activeSelf && !disabledBanner.activeSelf && (!IsAscension || button.State != GameUIButton.StateType.Disabled)))
			{
				targetScale = hoveredScale;
			}
			// Each frame the scale covers 95% of the remaining gap, so with scales 0.95 and 1.0 a
			// hover gives 0.9975 after one frame and is nearly settled after two.
			scalableArea.localScale = Vector3.Lerp(scalableArea.localScale, new Vector3(targetScale, targetScale, targetScale), 0.95f);
		}

		private void UpdateGamepadHints()
		{
			bool usingGamepad = NavigationHelper.IsUsingGamepad;
			// Only equipment data can carry vestige sets; any other item type, or no item, counts
			// as having none.
			bool hasVestigeSets = ItemData is EquipmentData equipmentData && equipmentData.GetVestigeSetDatas().Count > 0;
			bool isAnyElementSelected = IsAnyElementNavigationSelected(out bool _, out bool isVestigeSetFocused);

			// All inputs that decide the hint icons are folded into one hash, so the icon objects
			// and states are only rewritten on frames when that hash changes.
			VerifyHash verifyHash = new VerifyHash(null);
			verifyHash.Advance((int)gamepadHintFlags);
			verifyHash.Advance(usingGamepad);
			verifyHash.Advance(hasVestigeSets);
			verifyHash.Advance(isAnyElementSelected);
			verifyHash.Advance(isVestigeSetFocused);
			verifyHash.Advance(IsHovered);
			int hintsHash = verifyHash.hash;

			if (lastHintsHash != hintsHash)
			{
				lastHintsHash = hintsHash;
				// Each check is true when its flag is off, so a flag only restricts the hints when
				// it is set.
				bool xYHintVestigeCheck = !gamepadHintFlags.HasFlag(GamepadHintFlags.OnlyXYHintIfVestige) || hasVestigeSets;
				bool noInspectHintIfAnyElementSelectedCheck = !gamepadHintFlags.HasFlag(GamepadHintFlags.NoInspectHintIfAnyElementSelected) || !isAnyElementSelected;
				bool onlyHintIfHoveredCheck = !gamepadHintFlags.HasFlag(GamepadHintFlags.OnlyHintIfHovered) || IsHovered;
				bool onlyBButtonIfVestigeSet = !gamepadHintFlags.HasFlag(GamepadHintFlags.OnlyBIfVestigeSet) || isVestigeSetFocused;
				// The B (return) icon also needs the card or a vestige icon to hold navigation
				// focus.
				inputIconContainerB.gameObject.SetActive(onlyHintIfHoveredCheck && (isAnyElementSelected) && onlyBButtonIfVestigeSet && gamepadHintFlags.HasFlag(GamepadHintFlags.ShowBHints));
				inputIconContainerX.gameObject.SetActive(onlyHintIfHoveredCheck && xYHintVestigeCheck && noInspectHintIfAnyElementSelectedCheck && gamepadHintFlags.HasFlag(GamepadHintFlags.ShowXHints) && HasAnyTooltips());
				inputIconContainerY.gameObject.SetActive(onlyHintIfHoveredCheck && xYHintVestigeCheck && noInspectHintIfAnyElementSelectedCheck && gamepadHintFlags.HasFlag(GamepadHintFlags.ShowYHints) && HasAnyTooltips());

				inputIconContainerB.SetState(gamepadHintFlags.HasFlag(GamepadHintFlags.BHintHide) ? InputIconContainerUI.State.Hide : InputIconContainerUI.State.Return);
				// A focused vestige icon or an item with sets and nothing focused gives
				// InspectVestigeSet; an item with sets and the card focused gives NavigateSets; a
				// card without sets gives plain Inspect.
				InputIconContainerUI.State xYState = isVestigeSetFocused ? InputIconContainerUI.State.InspectVestigeSet : hasVestigeSets ? (isAnyElementSelected ? InputIconContainerUI.State.NavigateSets : InputIconContainerUI.State.InspectVestigeSet) : InputIconContainerUI.State.Inspect;
				inputIconContainerX.SetState(xYState);
				inputIconContainerY.SetState(xYState);
			}
		}

		/// <summary>
		/// Resets the card to a blank state so a pooled instance can show new content; every Set
		/// overload calls it first, which is why they assign their own fields after it.
		/// </summary>
		public void Clear()
		{
			SetAffordable(true);
			IsHovered = false;
			IsAscension = false;

			PassiveStatusEffectData = null;
			OwnerEntHandle = EntityHandle.InvalidEntity;
			AbilityInUseHandle = Handle<AbilityInUse>.Invalid;
			AbilityData = null;
			ItemData = null;
			TrinketData = null;
			ItemEntityHandle = EntityHandle.InvalidEntity;
			hoverStatDatas.Clear();
			hoverHelperDatas.Clear();

			soldBanner.SetActive(false);
			disabledBanner.SetActive(false);
			button.Button.targetGraphic = highlight;
			button.Button.spriteState = highlightSpriteState;
			horizontalRule.sprite = horizontalRuleImageDefault;
			titleLabel.verticalAlignment = VerticalAlignmentOptions.Middle;
			foreach (VestigeIconUI vestigeIcon in vestigeIcons)
			{
				vestigeIcon.gameObject.SetActive(false);
				vestigeIcon.SetGlow(false);
			}
			questIcon.SetActive(false);

			// Clearing the flags and the stored hash makes the next Update compare against -1, so
			// the hints are reapplied for whatever flags are set next.
			this.gamepadHintFlags = (GamepadHintFlags)0;
			this.lastHintsHash = -1;
		}

		public void Initialize(ClientAssetDB setClientAssetDb, EventDB setEventDb, LocalizationSystem.State.IReadonly setLocalizationRo)
		{
			this.localizationRo = setLocalizationRo;

			// The helpers and icons are initialized before Clear runs, so the reset works on fully
			// wired components.
			mainArtSpriteHelper.Initialize(setClientAssetDb, setEventDb);
			abilityTypeSpriteHelper.Initialize(setClientAssetDb, setEventDb);
			foreach (VestigeIconUI vestigeIcon in vestigeIcons)
			{
				vestigeIcon.OnSelected = OnVestigeIconSelected;
				vestigeIcon.OnHovered = OnVestigeIconHovered;
				vestigeIcon.OnUnhovered = OnVestigeIconUnhovered;
				vestigeIcon.OnGamepadCloseInputPressed = OnVestigeIconGamepadCloseInputPressed;
				vestigeIcon.Initialize(setClientAssetDb, setEventDb);
			}

			this.Clear();
			// Hint icons start hidden; UpdateGamepadHints only touches them once the input hash
			// differs from the stored one.
			inputIconContainerB.gameObject.SetActive(false);
			inputIconContainerX.gameObject.SetActive(false);
			inputIconContainerY.gameObject.SetActive(false);
		}

		/// <summary>
		/// Reports whether navigation focus is on the card button or on any vestige icon button;
		/// the vestige loop stops at the first focused icon.
		/// </summary>
		public bool IsAnyElementNavigationSelected(out bool isCardFocused, out bool isVestigeSetFocused)
		{
			isCardFocused = NavigationHelper.IsCurrentlySelectedInNavigation(this.Button.GetSelectable());
			isVestigeSetFocused = false;
			foreach (VestigeIconUI vestigeIcon in vestigeIcons)
			{
				GameUIButton vestigeButton = vestigeIcon.Button;
				if (NavigationHelper.IsCurrentlySelectedInNavigation(vestigeButton.GetSelectable()))
				{
					isVestigeSetFocused = true;
					break;
				}
			}

			return isCardFocused || isVestigeSetFocused;
		}

		/// <summary>
		/// Builds a tooltip event only to test whether one would exist, and hands it straight back
		/// to its pool; the null database argument means ability tooltips are found without status
		/// effect database lookups.
		/// </summary>
		public bool HasAnyTooltips()
		{
			EventHoverUI hoverEvent = this.CreateHelperHoverEvent(this.OwnerEntHandle, null);
			bool retVal = hoverEvent != null;
			hoverEvent?.ReleaseToPool();

			return retVal;
		}

		/// <summary>
		/// Must be called after a Set overload, because their Clear resets IsAscension and the
		/// button sprite state.
		/// </summary>
		public void DisableForAscension()
		{
			button.SetState(GameUIButton.StateType.Disabled, false);
			this.Button.Button.spriteState = highlightDisabledSpriteState;
			this.IsAscension = true;
		}

		/// <summary>
		/// The card is rebuilt through the status effect overload only when the upgrade has a
		/// status effect; the upgrade data, handle and quest icon are assigned after that call so
		/// its Clear does not undo them.
		/// </summary>
		public void Set(AbilityUpgradeData abilityUpgradeData, Handle<AbilityInUse> abilityInUseHandle, AbilityData abilityData, EntityHandle playerEntHandle, bool isNecessaryToCompleteQuest, ILocalizationParameterContext localizationContext)
		{
			if (abilityUpgradeData.StatusEffect != null)
			{
				this.Set(abilityUpgradeData.StatusEffect, abilityData, abilityInUseHandle, true, abilityUpgradeData.Rarity, playerEntHandle, localizationContext);
			}

			this.AbilityUpgradeData = abilityUpgradeData;
			this.AbilityInUseHandle = abilityInUseHandle;

			questIcon.SetActive(isNecessaryToCompleteQuest);
		}

		public void Set(StatusEffectData statusEffectData, AbilityData abilityData, Handle<AbilityInUse> abilityHandle, bool isAbilityUpgrade, RarityType rarityType, EntityHandle playerEntHandle, ILocalizationParameterContext localizationContext)
		{
			Clear();
			PassiveStatusEffectData = statusEffectData;
			AbilityInUseHandle = abilityHandle;
			abilityAreaParent.SetActive(false);
			// Ability upgrades use the ability background; other status effects use the stat
			// background.
			cardBackground.sprite = isAbilityUpgrade ? abilityBg : statBg;
			rarityBorderBottom.gameObject.SetActive(false);
			rarityBorderTop.gameObject.SetActive(true);

			string iconLargeAddress = statusEffectData.AssetAddressIconLarge;
			// An ability's large icon takes priority over the status effect's own icon when both
			// exist.
			if (abilityData != null)
			{
				iconLargeAddress = abilityData.AssetAddressIconLarge;
			}
			SetCommonProperties(statusEffectData, playerEntHandle, iconLargeAddress, localizationContext, -1, rarityType);
		}

		public void Set(TrinketData trinketData, EntityHandle playerEntHandle, ILocalizationParameterContext localizationContext)
		{
			Clear();
			TrinketData = trinketData;
			abilityAreaParent.SetActive(false);
			cardBackground.sprite = trinketBg;
			rarityBorderBottom.gameObject.SetActive(false);
			rarityBorderTop.gameObject.SetActive(true);

			string iconLargeAddress = trinketData.AssetAddressIcon256;
			SetCommonProperties(trinketData, playerEntHandle, iconLargeAddress, localizationContext, -1, RarityType.None);
		}

		public void Set(AbilityData ability, EntityHandle playerEntHandle, bool isAscension, bool isNecessaryToCompleteQuest, ILocalizationParameterContext localizationContext, int? originalCooldown = null, int? originalCost = null, AbilityDataVisualStateOverride visualStateOverride = null)
		{
			Clear();
			IsAscension = isAscension;
			AbilityData = ability;
			abilityAreaParent.SetActive(true);
			cardBackground.sprite = abilityBg;
			rarityBorderBottom.gameObject.SetActive(false);
			rarityBorderTop.gameObject.SetActive(true);

			// common properties
			SetCommonProperties(ability, playerEntHandle, ability.AssetAddressIconLarge, localizationContext, rarity: RarityType.None, visualOverride: visualStateOverride);

			// cost
			int abilityCost = 0;
			// Only the first mana cost counts; an ability with no mana cost shows 0.
			foreach (ResourceCost cost in ability.GetResourceCosts())
			{
				if (cost.ResourceType == ResourceType.ManaPoints)
				{
					abilityCost = cost.Amount;
					break;
				}
			}
			LocalizationHelper.SetIntVariable(abilityCostLocEvent, "count", abilityCost);

			// action tags
			abilityTypeArea.SetActive(false);
			abilityTypeImage.gameObject.SetActive(false);
			// The type icon comes from the first action tag with a non-blank icon address; if none
			// has one, the type area stays hidden.
			foreach (ActionTagData actionTagData in ability.GetActionTags())
			{
				string iconAddress = actionTagData.AssetAddressIcon;
				if (!string.IsNullOrWhiteSpace(iconAddress))
				{
					abilityTypeSpriteHelper.StartSpriteLoad(playerEntHandle, iconAddress);
					abilityTypeArea.SetActive(true);
					break;
				}
			}

			// cooldown
			this.SetCooldown(ability.CooldownTurnCount);

			// On an ascension card a value that differs from the original is tinted: an original
			// cooldown of 3 against a new cooldown of 2 gives the change color, while a missing
			// original leaves it white.
			this.cooldownLabel.color = this.IsAscension && originalCooldown.HasValue && originalCooldown.Value != ability.CooldownTurnCount ? this.ascensionCooldownCostChangeColor : Color.white;
			this.abilityCostLabel.color = this.IsAscension && originalCost.HasValue && originalCost.Value != abilityCost ? this.ascensionCooldownCostChangeColor : Color.white;
			questIcon.SetActive(isNecessaryToCompleteQuest);
		}

		/// <summary>
		/// Item overload without dynamic stats; it forwards an empty list so both paths share one
		/// build.
		/// </summary>
		public void Set(IItemable itemable, EntityHandle itemEntHandle, IEnumerable<StatEntryData> statEntries, bool isMastered, long cost, bool isAffordable, bool isPurchased, EntityHandle ownerEntHandle, UnitCombatDB.IReadonly unitCombatDbRo, ILocalizationParameterContext localizationContext)
		{
			this.Set(itemable, itemEntHandle, statEntries, Array.Empty<(StatData, int)>(), isMastered, cost, isAffordable, isPurchased, ownerEntHandle, unitCombatDbRo, localizationContext );
		}

		public void Set(IItemable itemable, EntityHandle itemEntHandle, IEnumerable<StatEntryData> statEntries, IEnumerable<(StatData, int)> dynamicStats, bool isMastered, long cost, bool isAffordable, bool isPurchased, EntityHandle ownerEntHandle, UnitCombatDB.IReadonly unitCombatDbRo, ILocalizationParameterContext localizationContext)
		{
			Clear();

			ItemData = itemable;
			ItemEntityHandle = itemEntHandle;
			abilityAreaParent.SetActive(false);
			// The sold banner needs a non-negative cost as well, so a purchased card passed a
			// negative cost shows no banner.
			soldBanner.SetActive(isPurchased && cost >= 0);

			string iconAddress = itemable.AssetAddressIcon;
			// Items that offer a large icon use it instead of the regular icon address.
			if (itemable is IAssetAddressIconLarge asset)
			{
				iconAddress = asset.AssetAddressIconLarge;
			}

			bool isConsumable = false;
			bool hasVestigeSets = false;
			if (itemable is EquipmentData equipmentData)
			{
				// World items count as consumables and get the consumable background even when
				// mastered.
				isConsumable = equipmentData.EquipmentType == EquipmentType.WorldItem;
				IReadOnlyList<VestigeSetData> vestigeSetDatas = equipmentData.GetVestigeSetDatas();
				int vestigeSetCount = vestigeSetDatas.Count;
				if (vestigeSetCount > 0)
				{
					titleLabel.verticalAlignment = VerticalAlignmentOptions.Top;
					// Picks the layout for the number of sets: mapping index is set count minus
					// one, so three sets use iconMappings[2]. A count past the last mapping uses
					// the last mapping.
					vestigeSetCount = Mathf.Clamp(vestigeSetCount - 1, 0, this.iconMappings.Count - 1);
					IconMapping map = iconMappings[vestigeSetCount];
					int vestigeCount = 0;
					foreach (int iconIndex in map.Map)
					{
						VestigeIconUI icon = vestigeIcons[iconIndex];
						// The n-th entry of the chosen map shows the n-th vestige set, so the map
						// order decides which slot each set appears in.
						VestigeSetData vestigeSetData = vestigeSetDatas[vestigeCount];
						VestigeSetState vestigeSetState = new VestigeSetState(vestigeSetData, new StatEntryState(vestigeSetData.SetBonusStatGuid, 0, false, false));
						// Each set starts with a zero-value bonus state; if the owner has a
						// positive set bonus entry with the same stat guid, a copy of it replaces
						// the default, and a later match overwrites an earlier one.
						if (unitCombatDbRo != null && unitCombatDbRo.TryGetStatsRo(ownerEntHandle, out StatEntryListState.IReadonly statsRo))
						{
							foreach (StatEntryState.IReadonly setBonusStatEntry in statsRo.GetSetBonusStatEntriesRo())
							{
								if (setBonusStatEntry.StatValue > 0 && setBonusStatEntry.StatDataGuid == vestigeSetData.SetBonusStatGuid)
								{
									vestigeSetState = new VestigeSetState(vestigeSetData, setBonusStatEntry.CopyTo(new StatEntryState()));
								}
							}
						}
						icon.Set(vestigeSetState, itemEntHandle, false);
						icon.gameObject.SetActive(true);
						vestigeCount++;
					}
					hasVestigeSets = vestigeCount > 0;
				}
			}
			this.cardBackground.sprite = isConsumable ? this.consumableBg : (isMastered ? this.itemLegendaryBg : this.itemBg);
			// The ascension rule is used only when the mastered item background was picked.
			horizontalRule.sprite = cardBackground.sprite == itemLegendaryBg ? horizontalRuleImageAscension : horizontalRuleImageDefault;
			// Vestige icons are linked for horizontal navigation, including slots hidden by Clear.
			NavigationHelper.SetButtonNavigation(NavigationHelper.Axis.Horizontal, vestigeIcons.Select(ui => ui.Button).ToList(), true);
			rarityBorderBottom.gameObject.SetActive(true);
			rarityBorderTop.gameObject.SetActive(false);
			// A purchased card loses hover and is treated as unaffordable, which hides its cost
			// area, since cost -1 is passed below.
			if (isPurchased)
			{
				IsHovered = false;
			}
			// Affordability must be set before SetCommonProperties, because that method shows the
			// disabled banner from IsAffordable.
			SetAffordable(isAffordable && !isPurchased);
			SetCommonProperties(itemable, ownerEntHandle, iconAddress, localizationContext, !isPurchased ? cost : -1);
			// setting description
			using (GenericPools.GetStringBuilder(out StringBuilder finalString))
			{
				int statsCount = 0;
				using UsingGenericPoolObject<List<(StatData, int)>> pooledStatDatas = GenericPools.GetList(out List<(StatData, int)> combinedStats);
				// Stats are merged by guid first, so each stat shows one line even when it appears
				// in both the entries and the dynamic stats.
				CombineEquipmentStats(statEntries, dynamicStats, combinedStats);
				foreach ((StatData statData, int statValue) in combinedStats)
				{
					if (hoverStatDatas.Contains(statData) == false)
					{
						hoverStatDatas.Add(statData);
					}
					statsCount ++;
					statEntryLocString.SetStringVariable("color", statData.Color.ToHtmlStringRGB());
					// The format gives positives a plus sign: 5 becomes "+5", -3 becomes "-3" and
					// 0 becomes "0".
					statEntryLocString.SetStringVariable("amountString", $"{statValue:+0;-#;0}");
					statEntryLocString.SetStringVariable("statIcon", localizationRo!.LocalizeSafe(statData.ReplacementStringKey));
					statEntryLocString.SetStringVariable("statName", localizationRo!.LocalizeSafe(statData.NameKey));
					finalString.AppendLine(statEntryLocString.GetLocalizedString());
				}

				// Stat lines come first, then the description already written by
				// SetCommonProperties; Trim removes the trailing newline when that description is
				// empty.
				finalString.Append(descriptionLabel.text);
				descriptionLabel.SetText(finalString.ToString().Trim());

				float descHeight = hasVestigeSets ? this.descriptionHeightVestige : this.descriptionHeightDefault;
				this.descriptionRt.sizeDelta = new Vector2(this.descriptionRt.sizeDelta.x, descHeight);
			}

		}





		/// <summary>
		/// Finds the original ability's first mana cost, where -1 means none, so the cost tint only
		/// applies when there is a real cost to compare against.
		/// </summary>
		public void SetForAscension(AbilityData ability, AbilityData originalAbility, Handle<AbilityInUse> abilityInUseHandle, EntityHandle playerEntHandle, bool isNecessaryToCompleteQuest, ILocalizationParameterContext localizationContext)
		{
			int originalCost = -1;
			foreach (ResourceCost cost in originalAbility?.GetResourceCosts() ?? Array.Empty<ResourceCost>())
			{
				if (cost.ResourceType == ResourceType.ManaPoints)
				{
					originalCost = cost.Amount;
					break;
				}
			}
			// The call to Set clears the card, so the legendary background, ascension rule and
			// handle are applied after it.
			Set(ability, playerEntHandle, true, isNecessaryToCompleteQuest, localizationContext, originalAbility?.CooldownTurnCount, originalCost < 0 ? null : originalCost);
			cardBackground.sprite = abilityLegendaryBg;
			horizontalRule.sprite = horizontalRuleImageAscension;
			AbilityInUseHandle = abilityInUseHandle;
		}

		/// <summary>
		/// Moves navigation focus to the card and fires the hover callback only if the card
		/// actually became the current selection.
		/// </summary>
		public void FocusNavigation()
		{
			NavigationHelper.SetNavigationSelectable(this.Button.GetSelectable());
			if (NavigationHelper.IsCurrentlySelectedInNavigation(this.Button.GetSelectable()))
			{
				OnCardHovered?.Invoke(this);
			}
		}

		private void SetAffordable(bool isAffordable)
		{
			IsAffordable = isAffordable;
			button.SetState(IsAffordable ? GameUIButton.StateType.Enabled : GameUIButton.StateType.Disabled, false);
			this.Button.Button.spriteState = IsAffordable ? highlightSpriteState : highlightDisabledSpriteState;
			// The cost label uses the currency color when affordable and the unaffordable cost
			// color otherwise.
			costLabel.color = IsAffordable ? currencyVisualData.KwillingsVisualEntry.Color : currencyVisualData.CostUnaffordableColor;

		}

		/// <summary>
		/// Shared fill step for every Set overload; a visual override, when given, replaces the
		/// icon address, name key and description key.
		/// </summary>
		private void SetCommonProperties<T>(T data, EntityHandle ownerEntHandle, string iconAddress, ILocalizationParameterContext localizationContext, long cost = -1, RarityType rarity = RarityType.None, AbilityDataVisualStateOverride visualOverride = null) where T : INameable, IDescribeable
		{
			// Data that carries its own rarity overrides the rarity argument.
			if (data is IRarity dataRarity)
			{
				rarity = dataRarity.Rarity;
			}
			this.OwnerEntHandle = ownerEntHandle;
			iconAddress = visualOverride != null ? visualOverride.AssetAddressIconLargeOverride : iconAddress;
			// The main art stays hidden while the sprite helper loads; with an empty address no
			// load starts and nothing is shown.
			mainArt.gameObject.SetActive(false);
			if (string.IsNullOrEmpty(iconAddress) == false)
			{
				mainArtSpriteHelper.StartSpriteLoad(ownerEntHandle, iconAddress);
			}
			// name
			titleLabel.SetText(this.localizationRo!.LocalizeSafe(visualOverride != null ? visualOverride.NameKey : data.NameKey));

			// description
			string descriptionKey = visualOverride != null ? visualOverride.DescriptionKey : data.DescriptionKey ?? string.Empty;
			// The [oa]/[ca] format codes are stripped only outside ascension; nodraft text is left out.
			string description = this.localizationRo.ReplaceNoDraftForKey(descriptionKey, !this.IsAscension, false, localizationContext: localizationContext);
			descriptionLabel.SetText(description);
			descriptionRt.sizeDelta = new Vector2(descriptionRt.sizeDelta.x, descriptionHeightDefault);

			// Rarity drives the color of the highlight and both borders at once.
			SetRarity(rarity);

			// set cost
			SetCost(cost);
			// Reads IsAffordable as set by Clear or by the caller's earlier SetAffordable.
			this.disabledBanner.SetActive(!IsAffordable);
		}

		private void SetRarity(RarityType rarityType)
		{
			Color rarityColor = rarityVisualData.GetColor(rarityType);
			highlight.color = rarityColor;
			rarityBorderBottom.color = rarityColor;
			rarityBorderTop.color = rarityColor;
		}

		/// <summary>
		/// True while the cost area is visible, which SetCost decides from the cost sign.
		/// </summary>
		public bool HasCostArea()
		{
			return this.costArea.gameObject.activeSelf;
		}

		/// <summary>
		/// A negative cost hides the cost area, 0 shows the free text, and a positive value such as
		/// 120 shows the cost text with count 120.
		/// </summary>
		private void SetCost(long cost)
		{
			costArea.SetActive(cost >= 0);
			costLocEvent.StringReference = cost > 0 ? costLocString : freeLocString;
			LocalizationHelper.SetLongVariable(costLocEvent, "count", cost);
		}

		/// <summary>
		/// Cooldowns of zero or less hide the cooldown area; the count variable is still updated.
		/// </summary>
		private void SetCooldown(int cooldown)
		{
			cooldownArea.SetActive(cooldown > 0);
			LocalizationHelper.SetIntVariable(cooldownLocEvent, "count", cooldown);
		}

		/// <summary>
		/// Builds a tooltip from the first data source present, in the order status effect,
		/// ability, item, trinket; once a source is found, an empty result returns null without
		/// trying the rest. A non-null result must be released by the caller.
		/// </summary>
		public EventHoverUI CreateHelperHoverEvent(EntityHandle ownerEntHandle, StatusEffectDB.IReadonly statusEffectDbRo)
		{
			this.hoverHelperDatas.Clear();
			if (this.PassiveStatusEffectData != null)
			{
				IReadOnlyList<HelperData> additonalHelperDatas = this.PassiveStatusEffectData.GetAdditionalHelperDatas();

				if (additonalHelperDatas.Count > 0)
				{
					return EventHoverUI.Create(this.OwnerEntHandle, additonalHelperDatas, Array.Empty<StatData>(), this.leftTooltipPos.position, this.rightTooltipPos.position, TooltipAnchor.RightTop);
				}
			}
			else if (this.AbilityData != null)
			{
				// The ability path fills the shared hoverHelperDatas list, which was cleared above
				// so earlier calls add nothing.
				StatusEffectHelper.PopulateAdditionalHelperDatasFromAbilityData(this.AbilityData, ownerEntHandle, statusEffectDbRo, this.hoverHelperDatas);
				if (this.hoverHelperDatas.Count > 0)
				{
					return EventHoverUI.Create(this.OwnerEntHandle, this.hoverHelperDatas, Array.Empty<StatData>(), this.leftTooltipPos.position, this.rightTooltipPos.position, TooltipAnchor.RightTop);
				}
			}
			else if (this.ItemData != null)
			{
				IReadOnlyList<HelperData> additonalHelperDatas = this.ItemData.AdditionalHelperDatas;

				// Item tooltips appear if there is at least one stat line or one extra helper
				// entry.
				if (hoverStatDatas.Count + additonalHelperDatas.Count > 0)
				{
					return EventHoverUI.Create(this.OwnerEntHandle, additonalHelperDatas, hoverStatDatas, this.leftTooltipPos.position, this.rightTooltipPos.position, TooltipAnchor.RightTop);
				}
			}
			else if (this.TrinketData != null)
			{
				if (this.TrinketData.AdditionalHelperDatas.Count > 0)
				{
					return EventHoverUI.Create(this.OwnerEntHandle, this.TrinketData, false, this.leftTooltipPos.position, this.rightTooltipPos.position, TooltipAnchor.RightTop);
				}
			}
			return null;
		}

		/// <summary>
		/// Adds the primary-attribute stat entries, then the dynamic stats, merging duplicates by
		/// guid: a +3 primary entry and a dynamic +2 for the same stat give one entry of 5.
		/// </summary>
		private void CombineEquipmentStats(IEnumerable<StatEntryData> statEntries, IEnumerable<(StatData, int)> dynamicStats, List<(StatData, int)> result)
		{
			foreach (StatEntryData item in statEntries)
			{
				if (item.IsPrimaryAttribute)
				{
					AddAndCombine(result, item.StatData, item.Value);
				}
			}
			foreach ((StatData statData, int statValue) in dynamicStats)
			{
				AddAndCombine(result, statData, statValue);
			}
			return;

			static void AddAndCombine(List<(StatData statData, int value)> combinedStats, StatData newStatData, int newStatValue)
			{
				bool found = false;
				for (int i = 0; i < combinedStats.Count; i++)
				{
					(StatData statData, int value) item = combinedStats[i];
					StatData statData = item.statData;
					int statValue = item.value;

					if (newStatData.Guid == statData.Guid)
					{
						// A merged entry keeps its position in the list but takes the newer
						// StatData object.
						combinedStats[i] = new(newStatData, newStatValue + statValue);
						found = true;
						break;
					}
				}
				if (!found)
				{
					combinedStats.Add(new(newStatData, newStatValue));
				}
			}
		}

		public bool DoesHoverMatch(IGameUIComponent gameUI)
		{
			return button.IsGameUIComponent(gameUI);
		}

		public void SetGamepadHints(GamepadHintFlags setGamepadHintFlags)
		{
			this.gamepadHintFlags = setGamepadHintFlags;
		}

		/// <summary>
		/// Vestige icons get the signal first; if none uses it, the X press on the focused card,
		/// then a button trigger, then hover enter and exit are tried. Returns true once a step
		/// uses the signal.
		/// </summary>
		public bool ApplyScreenInput(InputSignal inputSignal)
		{
			foreach (VestigeIconUI vestigeIcon in vestigeIcons)
			{
				if (vestigeIcon.ApplyScreenInput(inputSignal))
				{
					return true;
				}
			}

			if (inputSignal.GetDidPressThisFrame(GameInputName.XGeneric) && NavigationHelper.IsCurrentlySelectedInNavigation(this.Button.GetSelectable()))
			{
				OnCardXGenericPressed?.Invoke(this);
				return true;
			}

			// A trigger is checked before hover changes, so a signal that triggers the button
			// never also changes IsHovered.
			if (button.TryTrigger(inputSignal))
			{
				OnCardSelected?.Invoke(this);
				return true;
			}
			else if (button.IsGameUIComponent(inputSignal.GameUI))
			{
				if (inputSignal.InputName == GameInputName.PointerEnter || inputSignal.InputName == GameInputName.NavEnter)
				{
					IsHovered = true;
					OnCardHovered?.Invoke(this);
					return true;
				}
				else if (inputSignal.InputName == GameInputName.PointerExit || inputSignal.InputName == GameInputName.NavExit)
				{
					IsHovered = false;
					OnCardUnhovered?.Invoke();
					return true;
				}
			}
			return false;
		}


		/// <summary>
		/// Serialized list of vestigeIcons slot indices for one vestige set count.
		/// </summary>
		[Serializable]
		private sealed class IconMapping
		{
			public IReadOnlyList<int> Map => map;

			[SerializeField] private List<int> map = new List<int>();
		}
	}
}
