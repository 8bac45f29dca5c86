/*
 * Fills and sizes the title strip at the top of a tooltip. Set hides the icons, then styles and
 * localizes the title for cosmetic or regular data, and branches on the concrete data type. Only
 * ability data, directly or through an override base, reaches SetAbilityData, which shows the
 * resource cost, cooldown and critical hit icons. Set then resizes the title field and the strip,
 * so PreferredHeight, which reads the strip height, reflects only the last Set call.
 */
using Highlighters;
using LansaLix.Ares;
using LansaLix.Ares.SharedSOs;
using TMPro;
using UnityEngine;
using UnityEngine.Scripting;
using UnityEngine.Serialization;
using UnityEngine.UI;
using LansaLix.UI;
using WorldHandle = LansaLix.Ares.WorldHandle;

namespace LansaLix
{
	public sealed class TooltipTitleArea : BaseTooltipArea
	{
		/// <summary>
		/// These offsets replace cosmeticTopOffset for Chinese and Japanese locales, and they are
		/// also negated, so the default of -2 places the title at y = 2.
		/// </summary>
		[SerializeField]
		[Range(-100f, 100f)]
		private float cosmeticTopOffsetChinese = -2f;

		[SerializeField]
		[Range(-100f, 100f)]
		private float cosmeticTopOffsetJapanese;

		[SerializeField]
		[Range(0f, 100f)]
		private float topOffset;

		[SerializeField]
		[Range(0f, 100f)]
		private float cosmeticTopOffset = 6f;

		/// <summary>
		/// FormerlySerializedAs keeps values saved under the old name "minHeight". Set adds the
		/// reserved top offset on top of this value, so it is the height floor before that offset.
		/// </summary>
		[FormerlySerializedAs("minHeight")]
		[SerializeField]
		[Range(0f, 200f)]
		private float minHeightWithoutTopOffset = 86f;

		[Range(0f, 50f)]
		[SerializeField]
		private float defaultFontSize = 30f;

		[Range(0f, 50f)]
		[SerializeField]
		private float cosmeticFontSize = 24f;

		[SerializeField]
		private RarityVisualData rarityVisualData;

		[SerializeField]
		private CosmeticSlotTypeVisualData cosmeticSlotTypeVisualData;

		[SerializeField]
		private EquipmentTypeVisualData equipmentTypeVisualData;

		[SerializeField]
		private DataTypesVisualData dataTypesVisualData;

		[SerializeField]
		private TextMeshProUGUI titleField;

		[SerializeField]
		private TMP_FontAsset defaultFont;

		[SerializeField]
		private TMP_FontAsset cosmeticFont;

		[SerializeField]
		private Image resourceCostImage;

		[SerializeField]
		private TextMeshProUGUI resourceCostField;

		[SerializeField]
		private Sprite resourceCostSprite;

		[SerializeField]
		private Sprite resourceCostSpriteGold;

		[SerializeField]
		private Image cooldownImage;

		[SerializeField]
		private TextMeshProUGUI cooldownField;

		[SerializeField]
		private Sprite cooldownSprite;

		[SerializeField]
		private Sprite cooldownSpriteGold;

		[SerializeField]
		private Image criticalHitImage;

		[SerializeField]
		private Sprite criticalHitSprite;

		[SerializeField]
		private Sprite criticalHitSpriteGold;

		[SerializeField]
		private Color reducedValueTextColor = Color.white;

		[SerializeField]
		private Color increasedValueTextColor = Color.white;

		public override float PreferredHeight => rt.sizeDelta.y;

		public override TooltipDashUI.HeaderType HeaderType => TooltipDashUI.HeaderType.None;

		public void Initialize()
		{
			Clear();
		}

		/// <summary>
		/// Hides the three ability icons so that icons left over from earlier data do not show;
		/// only SetAbilityData turns them back on.
		/// </summary>
		private void Clear()
		{
			resourceCostImage.gameObject.SetActive(value: false);
			cooldownImage.gameObject.SetActive(value: false);
			criticalHitImage.gameObject.SetActive(value: false);
		}

		/// <summary>
		/// Calls Clear first, so calling Set again for new data starts from hidden icons. It
		/// returns this so the caller can use the area as an ITooltipArea.
		/// </summary>
		public ITooltipArea Set<T>(T data, EntityHandle localPlayerUnitHandle, bool isAscended, bool isCosmetic, AbilityDB.IReadonly abilityDbRo, UnitCombatDB.IReadonly unitCombatDbRo, LocalizationSystem.State.IReadonly localizationRo, AbilityData overrideBaseData = null) where T : INameable, IRarity, IGuid
		{
			Clear();
			// Cosmetic titles use no word wrapping, their own font and size, and centred text;
			// other titles wrap and are left-aligned.
			titleField.enableWordWrapping = !isCosmetic;
			titleField.font = LocalizationHelper.GetLocalizedFont(isCosmetic ? cosmeticFont : defaultFont);
			titleField.fontSizeMax = (isCosmetic ? cosmeticFontSize : defaultFontSize);
			titleField.horizontalAlignment = (isCosmetic ? HorizontalAlignmentOptions.Center : HorizontalAlignmentOptions.Left);
			titleField.SetText(LocalizationSystemHelper.LocalizeSafe(localizationRo, data.NameKey));
			sb.Append("<color=#").Append(ColorHelper.ToHtmlStringRGB(rarityVisualData.GetColor(data.Rarity))).Append(">");
			sb.Append(data.Rarity.ToString());
			sb.Append("</color> ");
			switch (data)
			{
			case CosmeticData cosmeticData:
			{
				CosmeticSlotType cosmeticSlotType = cosmeticData.CosmeticSlotType;
				sb.Append(cosmeticSlotTypeVisualData.GetCosmeticSlotTypeLocString(cosmeticSlotType, false).GetLocalizedString());
				break;
			}
			case EquipmentData equipmentData:
			{
				EquipmentType equipmentType = equipmentData.EquipmentType;
				sb.Append(LocalizationSystemHelper.LocalizeSafe(localizationRo, equipmentTypeVisualData.GetEquipmentTypeNameKey(equipmentType)));
				break;
			}
			case AbilityData abilityData:
				SetAbilityData<T>(localPlayerUnitHandle, isAscended, abilityDbRo, unitCombatDbRo, abilityData, localizationRo);
				break;
			// When the override has no base ability data, only the rarity text is built and every
			// icon stays hidden.
			case AbilityDataVisualStateOverride _:
				if (overrideBaseData != null)
				{
					SetAbilityData<T>(localPlayerUnitHandle, isAscended, abilityDbRo, unitCombatDbRo, overrideBaseData, localizationRo);
				}
				break;
			case PlainItemData _:
				sb.Append(LocalizationSystemHelper.LocalizeSafe(localizationRo, dataTypesVisualData.GetPlainItemNameKey()));
				break;
			case QuestRewardLootPackData _:
				sb.Append(LocalizationSystemHelper.LocalizeSafe(localizationRo, dataTypesVisualData.GetQuestRewardLootPackNameKey()));
				break;
			case PlayerRecordLootPackData playerRecordLootPackData:
			{
				// A non-empty item type name is itself used as the localization key; otherwise the
				// generic loot pack name key is used.
				string itemTypeName = playerRecordLootPackData.ItemTypeName;
				if (!string.IsNullOrEmpty(itemTypeName))
				{
					sb.Append(LocalizationSystemHelper.LocalizeSafe(localizationRo, itemTypeName));
				}
				else
				{
					sb.Append(LocalizationSystemHelper.LocalizeSafe(localizationRo, dataTypesVisualData.GetPlayerRecordLootPackNameKey()));
				}
				break;
			}
			}
			sb.Clear();
			// The preferred height is rounded up to a whole unit, so a text height of 40.3 becomes
			// 41 before it is applied to the title field.
			float titleHeight = Mathf.CeilToInt(titleField.preferredHeight);
			titleField.rectTransform.sizeDelta = new Vector2(titleField.rectTransform.sizeDelta.x, titleHeight);
			float y = -topOffset;
			if (isCosmetic)
			{
				y = -cosmeticTopOffset;

				if (UnityEngine.Localization.Settings.LocalizationSettings.SelectedLocale.Identifier == LocalizationUtil.ChineseLanguageIdentifier)
				{
					y = -cosmeticTopOffsetChinese;
				}
				else if (UnityEngine.Localization.Settings.LocalizationSettings.SelectedLocale.Identifier == LocalizationUtil.JapaneseLanguageIdentifier)
				{
					y = -cosmeticTopOffsetJapanese;
				}
			}
			titleField.rectTransform.anchoredPosition = new Vector2(titleField.rectTransform.anchoredPosition.x, y);
			// Cosmetic strips reserve no top offset. For a regular title with topOffset 10 and a
			// height of 41, the strip is max(51, 96) = 96; a cosmetic title of the same height
			// gives max(41, 86) = 86 with the defaults.
			float reservedTopOffset = (isCosmetic ? 0f : topOffset);
			float stripHeight = Mathf.Max(titleHeight + reservedTopOffset, minHeightWithoutTopOffset + reservedTopOffset);
			rt.sizeDelta = new Vector2(rt.sizeDelta.x, stripHeight);
			return this;
		}

		/// <summary>
		/// The assert reports a missing unit combat DB. Without either DB no icon is enabled, so
		/// the strip shows the title and rarity text only.
		/// </summary>
		private void SetAbilityData<T>(EntityHandle localPlayerUnitHandle, bool isAscended, AbilityDB.IReadonly abilityDbRo, UnitCombatDB.IReadonly unitCombatDbRo, AbilityData abilityData, LocalizationSystem.State.IReadonly localizationRo) where T : INameable, IRarity, IGuid
		{
			sb.Append(LocalizationSystemHelper.LocalizeSafe(localizationRo, dataTypesVisualData.GetAbilityNameKey()));
			Log.Assert(LogGroups.UI, unitCombatDbRo != null);
			if (unitCombatDbRo != null && abilityDbRo != null)
			{
				using (GenericPools.GetList(out var list, UnitResourceDBHelper.GetAbilityAdjustedResourceCosts(abilityData, localPlayerUnitHandle, unitCombatDbRo, abilityDbRo)))
				{
					// Each adjusted cost turns on the cost icon and writes its amount to the same
					// field. The colour compares that amount with the ability's unadjusted cost
					// for the same resource type.
					foreach (AbilityAdjustedResourceCost item in list)
					{
						AbilityAdjustedResourceCost abilityAdjustedResourceCost = item;
						resourceCostImage.gameObject.SetActive(value: true);
						resourceCostField.SetText(abilityAdjustedResourceCost.Amount.ToString());
						AdjustTextColor(resourceCostField, abilityAdjustedResourceCost.Amount, abilityData.GetUnadjustedCostForResource(abilityAdjustedResourceCost.ResourceType));
					}
					resourceCostImage.sprite = isAscended ? resourceCostSpriteGold : resourceCostSprite;
					int cooldownTurnCount = abilityData.CooldownTurnCount;
					int adjustedCooldownTurnCount = AbilityDBHelper.GetAdjustedCooldownTurnCount(abilityData, localPlayerUnitHandle, unitCombatDbRo);
					cooldownField.SetText(adjustedCooldownTurnCount.ToString());
					// The cooldown icon shows when either the base or the adjusted cooldown is
					// above zero, so a cooldown reduced to 0 from 2 still shows a 0 in the reduced
					// colour.
					cooldownImage.gameObject.SetActive(cooldownTurnCount > 0 || adjustedCooldownTurnCount > 0);
					AdjustTextColor(cooldownField, adjustedCooldownTurnCount, cooldownTurnCount);
					cooldownImage.sprite = (isAscended ? cooldownSpriteGold : cooldownSprite);
					// The crit icon shows only when the ability is in use by the local player unit
					// and the DB reports that it will crit; a missing entry or a failed lookup
					// leaves it hidden.
					WorldHandle.Handle<WorldHandle.AbilityInUse> handle = abilityDbRo.FindAbilityInUseByDataId(localPlayerUnitHandle, abilityData.Guid, false);
					bool value = false;
					if (handle.IsValid && abilityDbRo.TryGetAbilityInUseWillCrit(localPlayerUnitHandle, handle, out var willCrit, false))
					{
						value = willCrit;
					}
					criticalHitImage.gameObject.SetActive(value);
					criticalHitImage.sprite = (isAscended ? criticalHitSpriteGold : criticalHitSprite);
				}
			}
		}

		/// <summary>
		/// Compares an adjusted value with its base value. For example, a cooldown of 2 against a
		/// base of 3 gets the reduced colour, 4 against 3 gets the increased colour, and equal
		/// values are white.
		/// </summary>
		private void AdjustTextColor(Graphic textField, int currentValue, int baseValue)
		{
			if (currentValue < baseValue)
			{
				textField.color = reducedValueTextColor;
			}
			else if (currentValue > baseValue)
			{
				textField.color = increasedValueTextColor;
			}
			else
			{
				textField.color = Color.white;
			}
		}
	}
}
