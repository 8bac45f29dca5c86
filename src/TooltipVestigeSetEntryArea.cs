/*
 * Shows one tier of a vestige set as its stat threshold number beside a localized description.
 * Both labels are dimmed when the tier is not achieved. The preferred height is the taller of the
 * two labels, each rounded up.
 */
using LansaLix.Ares;
using LansaLix.Ares.SharedSOs;
using System.Linq;
using TMPro;
using UnityEngine;
using ITooltipArea = LansaLix.ITooltipArea;

namespace LansaLix
{
    public sealed class TooltipVestigeSetEntryArea : BaseTooltipArea
    {
        [SerializeField] TextMeshProUGUI levelLabel;
        [SerializeField] TextMeshProUGUI descriptionLabel;
        [SerializeField, Range(0, 1)] float incompleteAlpha = .5f;
        /// <summary>
        /// E.g. label heights 24.6 and 18.2 round up to 25 and 19, so the area asks for 25.
        /// </summary>
        public override float PreferredHeight => Mathf.Max(
            Mathf.CeilToInt(descriptionLabel.preferredHeight),
            Mathf.CeilToInt(levelLabel.preferredHeight)
        );
        public override TooltipDashUI.HeaderType HeaderType => TooltipDashUI.HeaderType.None;
        public ITooltipArea Set(
            VestigeSetTier vestigeSetTier,
            bool isAchieved,
            LocalizationSystem.State.IReadonly localizationRo,
            ILocalizationParameterContext localizationContext)
        {
            levelLabel.SetText(vestigeSetTier.StatThreshold.ToString());

            descriptionLabel.SetText(LocalizationSystemHelper.LocalizeSafe(
                localizationRo,
                vestigeSetTier.HelperData.FirstOrDefault()?.DescriptionKey ?? string.Empty,
                localizationContext));

            // Achieved tiers draw fully opaque. Unachieved tiers use incompleteAlpha, 0.5 by
            // default.
            levelLabel.alpha = descriptionLabel.alpha = isAchieved ? 1 : incompleteAlpha;

            return this;
        }
    }
}
