/*
 * Fills a single tooltip section, made of a title, a description and an optional icon, from many
 * kinds of game data, one `Set` overload per kind. Every `Set` calls `PrepareSet` to clear what
 * the previous call left behind, fills the two text fields, and then calls one of the two sprite
 * loaders. The sprite loaders read the title text that was just set to lay out the icon, title and
 * description. `Update` forwards the icon image to the addressable sprite helper every frame.
 * `Initialize` must run before any overload that localizes, because those read `localizationRo`.
 */
using System.Collections.Generic;
using LansaLix.Ares;
using LansaLix.Ares.SharedSOs;
using LansaLix.EcsEventSystem;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using LansaLix.UI;

namespace LansaLix {
    public sealed class TooltipHelperArea : BaseTooltipArea, ITooltipAreaAddressable {
        /// <summary>
        /// Maps equipment rarity to the title color in the equipment overload.
        /// </summary>
        [SerializeField] private RarityVisualData rarityVisualData;
        [SerializeField] private Image icon;
        [SerializeField] private RectTransform titleRt;
        [SerializeField] private RectTransform descriptionRt;
        [SerializeField] private TextMeshProUGUI titleField;
        [SerializeField] private TextMeshProUGUI descriptionField;
        /// <summary>
        /// The two font and max-size pairs switch the title between a default look and an
        /// inventory-item look; `PrepareSet` restores the default pair on every call.
        /// </summary>
        [SerializeField] private TMP_FontAsset fontAssetDefault;
        [SerializeField] private TMP_FontAsset fontAssetInventoryItem;
        
        [Range(0f, 30f)]
        [SerializeField] private float maxFontSizeDefault;
        [Range(0f, 30f)]
        [SerializeField] private float maxFontSizeInventoryItem;
        
        /// <summary>
        /// Left inset of the title rect; the with-icon value is used only when an icon is requested
        /// or a manual sprite is given.
        /// </summary>
        [SerializeField, Range(0f, 128f)] private float titleOffsetWithIcon;
        [Range(0f, 128f)]
        [SerializeField] private float titleOffsetWithoutIcon;

        /// <summary>
        /// Vertical gap above the description, chosen by whether the title has visible text. It is
        /// used both for the description's anchored Y position and in `PreferredHeight`, so the
        /// layout and the reported height agree.
        /// </summary>
        [SerializeField, Range(0f, 128f)] private float heightOffset;
        [SerializeField, Range(0f, 128f)] private float heightOffsetWithoutTitle;
        
        /// <summary>
        /// Each currency kind has a name/description pair; the value overload picks a pair by
        /// `HoverItemValueType`.
        /// </summary>
        [SerializeField, Header("Value Localizations")]
        private UnityEngine.Localization.LocalizedString xpLocString;
        [SerializeField] private UnityEngine.Localization.LocalizedString glyphsLocString;
        [SerializeField] private UnityEngine.Localization.LocalizedString kwillingsLocString;
        [SerializeField] private UnityEngine.Localization.LocalizedString trinketKeyLocString;
        [SerializeField] private UnityEngine.Localization.LocalizedString vaultDustLocString;
        [SerializeField] private UnityEngine.Localization.LocalizedString xpDescriptionLocString;
        [SerializeField] private UnityEngine.Localization.LocalizedString glyphsDescriptionLocString;
        [SerializeField] private UnityEngine.Localization.LocalizedString kwillingsDescriptionLocString;
        [SerializeField] private UnityEngine.Localization.LocalizedString trinketKeyDescriptionLocString;
        [SerializeField] private UnityEngine.Localization.LocalizedString vaultDustDescriptionLocString;
        
        /// <summary>
        /// These strings are appended to descriptions; several carry variables that are written
        /// just before each `GetLocalizedString` call.
        /// </summary>
        [SerializeField, Header("Special Appended Localizations")]
        private UnityEngine.Localization.LocalizedString combatOnlyConsumableLocString;
        [SerializeField] private UnityEngine.Localization.LocalizedString rightClickDetailsLocString;
        [SerializeField] private UnityEngine.Localization.LocalizedString leftClickRangeLocString;
        [SerializeField] private UnityEngine.Localization.LocalizedString questRewardLocString;
        [SerializeField] private UnityEngine.Localization.LocalizedString statsLocString;
        [SerializeField] private UnityEngine.Localization.LocalizedString unitStackCountLocString;

        private readonly AddressableSpriteHelper addressableSpriteHelper = new();
        private LocalizationSystem.State.IReadonly localizationRo;
        
        public bool IsLoadingAddressableAsset => addressableSpriteHelper.GetIsLoading();
        /// <summary>
        /// Description height plus the title gap. For example, a description preferredHeight of 40
        /// with a non-blank title and heightOffset 24 gives 64; with a blank title it gives 40 plus
        /// heightOffsetWithoutTitle.
        /// </summary>
        public override float PreferredHeight => descriptionField.preferredHeight + (!string.IsNullOrWhiteSpace(titleField.text) ? heightOffset : heightOffsetWithoutTitle);
        
        private TooltipDashUI.HeaderType headerType;
        public override TooltipDashUI.HeaderType HeaderType => headerType;
        
        /// <summary>
        /// Only the `HelperData` overload can set this to true; `PrepareSet` resets it to false on
        /// every other `Set`.
        /// </summary>
        public bool IsStatHelper { get; private set; }

        /// <summary>
        /// The helper is polled every frame with the icon image, so an asynchronous load begun in
        /// `LoadAddressableSprite` can reach the image after `Set` has returned.
        /// </summary>
        private void Update() {
            addressableSpriteHelper.Update(icon, null, 1f, false, 1f, false);
        }

        /// <summary>
        /// Hides the icon until a `Set` asks for one.
        /// </summary>
        public void Initialize(ClientAssetDB setClientAssetDb, EventDB setEventDb, LocalizationSystem.State.IReadonly setLocalizationRo) {
            localizationRo = setLocalizationRo;
            addressableSpriteHelper.Initialize(setClientAssetDb, setEventDb);
            icon.gameObject.SetActive(false);
        }

        /// <summary>
        /// Resets every piece of per-call state, including color, fonts, alignment, text, icon,
        /// pending sprite load, header type, stat flag and the inherited builder. This lets the
        /// same component be reused across tooltip kinds without values leaking from one call to
        /// the next.
        /// </summary>
        private void PrepareSet() {
            titleField.color = Color.white;
            titleField.SetText(string.Empty);
            titleField.font = LocalizationHelper.GetLocalizedFont(fontAssetDefault);
            titleField.fontSizeMax = maxFontSizeDefault;
            titleField.horizontalAlignment = HorizontalAlignmentOptions.Center;
            descriptionField.font = LocalizationHelper.GetLocalizedFont(fontAssetDefault);
            descriptionField.horizontalAlignment = HorizontalAlignmentOptions.Center;
            descriptionField.SetText(string.Empty);
            icon.gameObject.SetActive(false);
            addressableSpriteHelper.Clear();
            headerType = TooltipDashUI.HeaderType.None;
            IsStatHelper = false;
            sb.Clear();
        }

        /// <summary>
        /// Must run after the title text is set, because the blank-title check decides the layout.
        /// An icon load starts only when both an address and a non-blank title exist; otherwise the
        /// sprite is cleared and the narrower no-icon title inset is used. The icon is hidden here
        /// even when a load starts, so the image stays hidden until the helper's per-frame update
        /// acts on it.
        /// </summary>
        private void LoadAddressableSprite(EntityHandle localPlayerUnitHandle, string iconAddress) {
            var titleOffset = titleOffsetWithoutIcon;
            icon.gameObject.SetActive(false);
            var hasTitle = !string.IsNullOrWhiteSpace(titleField.text);
            if (string.IsNullOrEmpty(iconAddress) || !hasTitle) {
                icon.sprite = null;
            } else {
                titleOffset = titleOffsetWithIcon;
                addressableSpriteHelper.StartSpriteLoad(localPlayerUnitHandle, iconAddress);
            }
            titleRt.offsetMin = new Vector2(titleOffset, titleRt.offsetMin.y);
            titleRt.gameObject.SetActive(hasTitle);
            // Negated so the description sits below the title area; with no title it moves up by
            // the smaller gap.
            descriptionRt.anchoredPosition = new Vector2(descriptionRt.anchoredPosition.x, -1 * (hasTitle ? heightOffset : heightOffsetWithoutTitle));
        }

        /// <summary>
        /// Shows the given sprite at once, with a white tint so no earlier tint remains. The
        /// with-icon inset is applied even when the title is blank, although the title rect is then
        /// hidden.
        /// </summary>
        private void LoadManualSprite(Sprite manualSprite) {
            icon.gameObject.SetActive(true);
            icon.sprite = manualSprite;
            icon.color = Color.white;
            titleRt.offsetMin = new Vector2(titleOffsetWithIcon, titleRt.offsetMin.y);
            var hasTitle = !string.IsNullOrWhiteSpace(titleField.text);
            titleRt.gameObject.SetActive(hasTitle);
            descriptionRt.anchoredPosition = new Vector2(descriptionRt.anchoredPosition.x, -1 * (hasTitle ? heightOffset : heightOffsetWithoutTitle));
        }

        /// <summary>
        /// Free-text title and description. A non-null sprite is shown directly; otherwise the
        /// empty address keeps the icon hidden.
        /// </summary>
        public ITooltipArea Set(EntityHandle localPlayerUnitHandle, string title, string description, Sprite manualSprite = null, HorizontalAlignmentOptions horizontalAlignment = HorizontalAlignmentOptions.Center) {
            PrepareSet();
            titleField.SetText(title);
            descriptionField.SetText(description);
            titleField.horizontalAlignment = horizontalAlignment;
            descriptionField.horizontalAlignment = horizontalAlignment;
            if (manualSprite != null) {
                LoadManualSprite(manualSprite);
            } else {
                LoadAddressableSprite(localPlayerUnitHandle, string.Empty);
            }
            return this;
        }

        /// <summary>
        /// Title-only variant: the description stays empty, as `PrepareSet` left it.
        /// </summary>
        public ITooltipArea Set(EntityHandle localPlayerUnitHandle, string text, HorizontalAlignmentOptions horizontalAlignment = HorizontalAlignmentOptions.Center) {
            PrepareSet();
            titleField.SetText(text);
            titleField.horizontalAlignment = horizontalAlignment;
            LoadAddressableSprite(localPlayerUnitHandle, string.Empty);
            return this;
        }

        /// <summary>
        /// The description is resolved through `ReplaceNoDraftForKey`, which receives the parameter
        /// context, while the name goes through plain `LocalizeSafe`.
        /// </summary>
        public ITooltipArea Set(EntityHandle localPlayerUnitHandle, HelperData helperData, ILocalizationParameterContext localizationContext) {
            PrepareSet();
            titleField.SetText(localizationRo.LocalizeSafe(helperData.NameKey));
            var description = localizationRo.ReplaceNoDraftForKey(helperData.DescriptionKey, false, false, localizationContext);
            descriptionField.SetText(description);
            LoadAddressableSprite(localPlayerUnitHandle, helperData.AssetAddressIcon);
            headerType = TooltipDashUI.HeaderType.StatusEffect;
            IsStatHelper = helperData.IsStatHelper;
            return this;
        }

        /// <summary>
        /// Builds the description before `PrepareSet`. The local `sb` from the pool shadows the
        /// inherited builder, so the `sb.Clear()` inside `PrepareSet` does not touch it, and the
        /// pooled builder is returned when the method exits.
        /// </summary>
        public ITooltipArea Set(EntityHandle attachedUnitHandle, EntityHandle localPlayerUnitHandle, StatusEffectData statusEffectData, List<(EntityHandle unitHandle, string unitName, int amount)> unitStackInfo, bool isInCombat, ILocalizationParameterContext localizationContext) {
            using var _ = GenericPools.GetStringBuilder(out var sb);
            sb.Append(localizationRo.LocalizeSafe(statusEffectData.DescriptionKey, null, false));
            // Per-unit stack lines are added only when the effect keeps a separate instance per
            // unit and more than one unit holds it; a null or single-entry list gives the plain
            // description.
            if (statusEffectData.CreateNewInstancePerUnit && unitStackInfo != null && unitStackInfo.Count > 1) {
                var isShownToPlayer = false;
                foreach (var unitInfo in unitStackInfo) {
                    if (unitInfo.unitHandle == localPlayerUnitHandle) {
                        isShownToPlayer = true;
                    }
                }
                // With source-player-only visibility, the per-unit lines are reduced to the local
                // player's own entry. Otherwise every entry is listed, but only when the local
                // player is one of the holders.
                var localPlayerExclusive = statusEffectData.GetVisualizeInUILocation() ==
                                           VisualizeInUILocation.VisibleForSourcePlayerOnly;
                if (localPlayerExclusive || isShownToPlayer) {
                    sb.Append("<br>");
                    foreach (var unitInfo in unitStackInfo) {
                        var unitHandle = unitInfo.unitHandle;
                        var unitName = unitInfo.unitName;
                        var unitAmount = unitInfo.amount;
                        // For example, with holders A, B and the local player P, and no
                        // source-only visibility, all three lines are appended; with source-only
                        // visibility, only P's line is appended.
                        if (unitHandle == localPlayerUnitHandle || !localPlayerExclusive) {
                            // The same `LocalizedString` is reused for each unit, so its variables
                            // must be written immediately before each `GetLocalizedString`.
                            LocalizationHelper.SetStringVariable(unitStackCountLocString, "unitName", unitName);
                            LocalizationHelper.SetIntVariable(unitStackCountLocString, "amount", unitAmount);
                            sb.Append(unitStackCountLocString.GetLocalizedString());
                        }
                    }
                }
            }
            var description = sb.ToString();
            // The in-combat flag is passed only here and in the main area, so the replacement can
            // depend on combat state.
            description = localizationRo.ReplaceNoDraftInText(description, false, isInCombat, localizationContext);
            PrepareSet();
            titleField.SetText(localizationRo.LocalizeSafe(statusEffectData.NameKey));
            descriptionField.SetText(description);
            // The icon load uses the unit the effect is attached to, not the local player.
            LoadAddressableSprite(attachedUnitHandle, statusEffectData.AssetAddressIcon);
            headerType = TooltipDashUI.HeaderType.StatusEffect;
            return this;
        }

        public ITooltipArea Set(EntityHandle localPlayerUnitHandle, TotemAuraData totemAuraData, ILocalizationParameterContext localizationContext) {
            PrepareSet();
            titleField.SetText(localizationRo.LocalizeSafe(totemAuraData.NameKey));
            descriptionField.SetText(localizationRo.LocalizeSafe(totemAuraData.DescriptionKey, localizationContext));
            LoadAddressableSprite(localPlayerUnitHandle, totemAuraData.AssetAddressIcon);
            headerType = TooltipDashUI.HeaderType.StatusEffect;
            return this;
        }

        /// <summary>
        /// Stat titles take the stat's own color instead of the white set by `PrepareSet`.
        /// </summary>
        public ITooltipArea Set(EntityHandle localPlayerUnitHandle, StatData statData, ILocalizationParameterContext localizationContext) {
            PrepareSet();
            titleField.SetText(localizationRo.LocalizeSafe(statData.NameKey));
            titleField.color = statData.Color.ToUnityColor();
            descriptionField.SetText(localizationRo.LocalizeSafe(statData.DescriptionKey, localizationContext));
            LoadAddressableSprite(localPlayerUnitHandle, statData.AssetAddressIcon32);
            return this;
        }

        public ITooltipArea Set(EntityHandle localPlayerUnitHandle, VillainData villainData, ILocalizationParameterContext localizationContext) {
            PrepareSet();
            titleField.SetText(localizationRo.LocalizeSafe(villainData.NameKey));
            descriptionField.SetText(localizationRo.LocalizeSafe(villainData.DescriptionKey, localizationContext));
            LoadAddressableSprite(localPlayerUnitHandle, string.Empty);
            return this;
        }

        /// <summary>
        /// Name, description and icon all come from the mutator's nested helper data.
        /// </summary>
        public ITooltipArea Set(EntityHandle localPlayerUnitHandle, StageMutatorData stageMutatorData, ILocalizationParameterContext localizationContext) {
            PrepareSet();
            titleField.SetText(localizationRo.LocalizeSafe(stageMutatorData.HelperData.NameKey));
            descriptionField.SetText(localizationRo.LocalizeSafe(stageMutatorData.HelperData.DescriptionKey, localizationContext));
            LoadAddressableSprite(localPlayerUnitHandle, stageMutatorData.HelperData.AssetAddressIcon);
            return this;
        }

        /// <summary>
        /// Composes the description in the inherited builder, which `PrepareSet` has just cleared.
        /// The parts are the item text, one line per combined stat, and then optional notes for
        /// combat-only use, right-click details and quest reward, each preceded by a blank line.
        /// The final `Trim` removes the trailing newlines. No icon is shown.
        /// </summary>
        public ITooltipArea Set(EntityHandle localPlayerUnitHandle, EquipmentData equipmentData, IReadOnlyList<(StatData statData, int amount)> dynamicStats, bool allowRightClickHelper, bool allowQuestRewardHelper, ILocalizationParameterContext localizationContext, GamepadUIContextSystem.State.IReadonly gamepadUIContextSystemRo) {
            PrepareSet();
            titleField.SetText(localizationRo.LocalizeSafe(equipmentData.NameKey));
            titleField.color = rarityVisualData.GetColor(equipmentData.Rarity);
            titleField.font = LocalizationHelper.GetLocalizedFont(fontAssetInventoryItem);
            titleField.fontSizeMax = maxFontSizeInventoryItem;
            sb.Append(localizationRo.LocalizeSafe(equipmentData.DescriptionKey, localizationContext));
            sb.AppendLine();
            using var _ = GenericPools.GetList<(StatData statData, int amount)>(out var combinedStats);
            CombineEquipmentStats(equipmentData, dynamicStats, combinedStats);
            foreach (var (statData, amount) in combinedStats) {
                LocalizationHelper.SetStringVariable(statsLocString, "color", statData.Color.ToHtmlStringRGB());
                // The sign format shows positive amounts with a plus and negatives with a minus,
                // and gives zero a bare "0": 5 → "+5", -3 → "-3", 0 → "0".
                LocalizationHelper.SetStringVariable(statsLocString, "amountString", string.Format("{0:+0;-#;0}", amount));
                LocalizationHelper.SetStringVariable(statsLocString, "statName", localizationRo.LocalizeSafe(statData.ReplacementStringKey));
                sb.Append(statsLocString.GetLocalizedString());
            }
            if (combinedStats.Count > 0) {
                sb.AppendLine();
            }
            if (equipmentData.IsCombatOnlyConsumable) {
                sb.AppendLine();
                sb.AppendLine(combatOnlyConsumableLocString.GetLocalizedString());
            }
            if (allowRightClickHelper) {
                sb.AppendLine();
                // The blank line is added whenever the helper is allowed, but the right-click text
                // is added only when a gamepad context is present and reports no gamepad.
                if (gamepadUIContextSystemRo is { Mode: GamepadUIContextSystem.Mode.NoGamepad }) {
                    sb.AppendLine(rightClickDetailsLocString.GetLocalizedString());
                }
            }
            if (allowQuestRewardHelper) {
                sb.AppendLine();
                sb.AppendLine(questRewardLocString.GetLocalizedString());
            }
            descriptionField.SetText(sb.ToString().Trim());
            LoadAddressableSprite(localPlayerUnitHandle, string.Empty);
            return this;
        }

        /// <summary>
        /// Primary-attribute entries of the item go in first and the dynamic stats after them, so
        /// the list order follows first appearance. Non-primary attributes are left out.
        /// </summary>
        private void CombineEquipmentStats(EquipmentData equipmentData, IReadOnlyList<(StatData statData, int amount)> dynamicStats, List<(StatData statData, int amount)> result) {
            foreach (var entry in equipmentData.GetEquipmentAttributeStatEntries()) {
                if (!entry.IsPrimaryAttribute) {
                    continue;
                }
                var statData = entry.StatData;
                var statValue = entry.Value;
                CombineStats(result, statData, statValue);
            }
            foreach (var (statData, amount) in dynamicStats) {
                CombineStats(result, statData, amount);
            }
        }

        /// <summary>
        /// Merges by stat Guid. A match sums the amounts and keeps the newer `StatData` in that
        /// slot; otherwise a new entry is added at the end. For example, base Strength 5 followed
        /// by dynamic Strength 2 gives a single Strength 7 entry. Each call is a linear scan of the
        /// list.
        /// </summary>
        private static void CombineStats(List<(StatData statData, int amount)> combinedStats, StatData newStatData, int newStatValue) {
            var added = false;
            for (var i = 0; i < combinedStats.Count; i++) {
                var (combinedData, combinedAmount) = combinedStats[i];
                if (combinedData.Guid == newStatData.Guid) {
                    combinedStats[i] = (newStatData, newStatValue + combinedAmount);
                    added = true;
                    break;
                }
            }
            if (!added) {
                combinedStats.Add((newStatData, newStatValue));   
            }
        }
        
        /// <summary>
        /// Appends the left-click range hint after a blank line; `Trim` then removes any
        /// surrounding whitespace.
        /// </summary>
        public ITooltipArea Set(EntityHandle localPlayerUnitHandle, TotemData totemData, ILocalizationParameterContext localizationContext) {
            PrepareSet();
            titleField.SetText(localizationRo.LocalizeSafe(totemData.NameKey));
            sb.Append(localizationRo.LocalizeSafe(totemData.DescriptionKey, localizationContext));
            sb.AppendLine();
            sb.AppendLine();
            sb.Append(leftClickRangeLocString.GetLocalizedString());
            descriptionField.SetText(sb.ToString().Trim());
            LoadAddressableSprite(localPlayerUnitHandle, string.Empty);
            return this;
        }
        
        /// <summary>
        /// Same layout as the totem overload: the description, a blank line, then the left-click
        /// range hint.
        /// </summary>
        public ITooltipArea Set(EntityHandle localPlayerUnitHandle, PickupData pickupData, ILocalizationParameterContext localizationContext) {
            PrepareSet();
            titleField.SetText(localizationRo.LocalizeSafe(pickupData.NameKey));
            sb.Append(localizationRo.LocalizeSafe(pickupData.DescriptionKey, localizationContext));
            sb.AppendLine();
            sb.AppendLine();
            sb.Append(leftClickRangeLocString.GetLocalizedString());
            descriptionField.SetText(sb.ToString().Trim());
            LoadAddressableSprite(localPlayerUnitHandle, string.Empty);
            return this;
        }

        /// <summary>
        /// Selects the name/description pair for the currency kind and writes the amount into the
        /// name string's "amount" variable. A kind not handled by the switch leaves both strings
        /// null, which gives an empty title and description. The empty title then hides the title
        /// rect in `LoadAddressableSprite`.
        /// </summary>
        public ITooltipArea Set(EntityHandle localPlayerUnitHandle, long value, HoverItemValueType valueType, ILocalizationParameterContext localizationContext) {
            PrepareSet();
            
            UnityEngine.Localization.LocalizedString valueLocString = null; 
            UnityEngine.Localization.LocalizedString valueDescriptionLocString = null;
            switch (valueType) {
                case HoverItemValueType.XP:
                    valueLocString = xpLocString;
                    valueDescriptionLocString = xpDescriptionLocString;
                    break;
                case HoverItemValueType.Glyphs:
                    valueLocString = glyphsLocString;
                    valueDescriptionLocString = glyphsDescriptionLocString;
                    break;
                case HoverItemValueType.Kwillings:
                    valueLocString = kwillingsLocString;
                    valueDescriptionLocString = kwillingsDescriptionLocString;
                    break;
                case HoverItemValueType.TrinketCurrency:
                    valueLocString = trinketKeyLocString;
                    valueDescriptionLocString = trinketKeyDescriptionLocString;
                    break;
                case HoverItemValueType.PremiumCurrency:
                    valueLocString = vaultDustLocString;
                    valueDescriptionLocString = vaultDustDescriptionLocString;
                    break;
            }
            if (valueLocString != null) {
                LocalizationHelper.SetLongVariable(valueLocString, "amount", value);
                titleField.SetText(valueLocString.GetLocalizedString());
            } else {
                titleField.SetText(string.Empty);
            }
            // Font and size are set after `PrepareSet` and are not reset again within this call,
            // so value titles use the inventory-item look.
            titleField.font = LocalizationHelper.GetLocalizedFont(fontAssetInventoryItem);
            titleField.fontSizeMax = maxFontSizeInventoryItem;
            descriptionField.SetText(valueDescriptionLocString?.GetLocalizedString() ?? string.Empty);
            LoadAddressableSprite(localPlayerUnitHandle, string.Empty);
            return this;
        }

        /// <summary>
        /// No parameter context is passed here, unlike the other localized overloads.
        /// </summary>
        public ITooltipArea Set(EntityHandle localPlayerUnitHandle, CharacterClassData characterClassData) {
            PrepareSet();
            titleField.SetText(localizationRo.LocalizeSafe(characterClassData.NameKey));
            descriptionField.SetText(localizationRo.LocalizeSafe(characterClassData.DescriptionKey));
            LoadAddressableSprite(localPlayerUnitHandle, characterClassData.AssetAddressIcon32);
            return this;
        }

        public ITooltipArea Set(EntityHandle localPlayerUnitHandle, TrinketData trinketData, ILocalizationParameterContext localizationContext) {
            PrepareSet();
            titleField.SetText(localizationRo.LocalizeSafe(trinketData.NameKey));
            descriptionField.SetText(localizationRo.LocalizeSafe(trinketData.DescriptionKey, localizationContext));
            LoadAddressableSprite(localPlayerUnitHandle, string.Empty);
            return this;
        }
    }
}
