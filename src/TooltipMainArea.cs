/*
 * Fills a single-text tooltip section with either free text, a localized description or a
 * space-separated list of action tag names, and reports the header type for that content. Each
 * setter writes the text field directly. The description and tag setters build their text in the
 * inherited builder and clear it afterwards.
 */
using System.Collections.Generic;
using LansaLix.Ares.SharedSOs;
using TMPro;
using UnityEngine;

namespace LansaLix {
    public sealed class TooltipMainArea : BaseTooltipArea {
        [SerializeField] private TextMeshProUGUI textField;
        [SerializeField, Range(0f, 100f)] private float heightOffset = 4f;

        private LocalizationSystem.State.IReadonly localizationRo;
        public override bool IsEmpty => string.IsNullOrWhiteSpace(textField.text);
        /// <summary>
        /// Rounded up to a whole pixel: a text preferredHeight of 37.2 plus the default offset of 4
        /// gives 42.
        /// </summary>
        public override float PreferredHeight => Mathf.CeilToInt(textField.preferredHeight + heightOffset);
        
        private TooltipDashUI.HeaderType headerType;
        public override TooltipDashUI.HeaderType HeaderType => headerType;

        /// <summary>
        /// Must be called before `SetDescription` or `SetActionTags`, which use `localizationRo`.
        /// </summary>
        public void Initialize(LocalizationSystem.State.IReadonly setLocalizationRo) {
            localizationRo = setLocalizationRo;
        }

        public ITooltipArea SetDescriptionExplicit(string description) {
            headerType = TooltipDashUI.HeaderType.None;
            textField.SetText(description.Trim());
            return this;
        }
        
        public ITooltipArea SetDescription<T>(T data, bool isInCombat, ILocalizationParameterContext localizationContext = null) where T : IDescribeable {
            headerType = TooltipDashUI.HeaderType.None;
            // A null or empty result leaves the field empty, so `IsEmpty` then reports true.
            var description = localizationRo.ReplaceNoDraftForKey(data.DescriptionKey, true, isInCombat, localizationContext);
            if (!string.IsNullOrEmpty(description)) {
                sb.Append(description);
                textField.SetText(sb.ToString().Trim());
                sb.Clear();
            } else {
                textField.SetText(string.Empty);
            }
            return this;
        }

        /// <summary>
        /// Names that localize to empty are skipped. For example, tags "Melee" and "Fire" give
        /// "Melee Fire", where the trailing space is removed by `Trim`. The header becomes `Type`
        /// once any name is appended.
        /// </summary>
        public ITooltipArea SetActionTags(IReadOnlyList<ActionTagData> actionTags) {
            if (actionTags.Count <= 0) {
                headerType = TooltipDashUI.HeaderType.None;
                textField.SetText(string.Empty);
                return this;
            }
            foreach (var actionTag in actionTags) {
                var actionTagName = localizationRo.LocalizeSafe(actionTag.NameKey);
                if (!string.IsNullOrEmpty(actionTagName)) {
                    headerType = TooltipDashUI.HeaderType.Type;
                    sb.Append(actionTagName);
                    sb.Append(" ");
                }
            }
            textField.SetText(sb.ToString().Trim());
            sb.Clear();
            return this;
        }
    }
}
