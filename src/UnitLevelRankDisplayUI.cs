/*
 * Sets a level badge. It writes the level into a localized label variable and picks a rank sprite
 * and label colour for a difficulty tier from a visual-data table.
 */
namespace LansaLix
{
    using TMPro;
    using UnityEngine;
    using UnityEngine.Localization.Components;
    using UnityEngine.UI;

    /// <summary>
    /// Overhead display that is used to indication unit levels
    /// </summary>
    public sealed class UnitLevelRankDisplayUI : MonoBehaviour
    {
        [SerializeField]
        private DifficultyTierVisualData difficultyTierVisualData;

        [SerializeField]
        private Image levelRankImage;

        [SerializeField]
        private TextMeshProUGUI levelLabel;

        [SerializeField]
        private LocalizeStringEvent levelLabelLocEvent;

        public void Set(int level, string difficultyLevelGuid)
        {
            // The level is passed as the localized variable named "level".
            LocalizationHelper.SetIntVariable(this.levelLabelLocEvent, "level", level);

            DifficultyTierVisualEntry setEntry;

            if (this.difficultyTierVisualData.TryGetEntryForDifficultyTier(difficultyLevelGuid, out DifficultyTierVisualEntry entry))
            {
                setEntry = entry;
            }
            else
            {
                // An unknown tier GUID falls back to the table's first entry. If that is null too,
                // the image and colour keep their previous values.
                setEntry = this.difficultyTierVisualData.GetFirstOrDefault();
            }

            if (setEntry != null)
            {
                this.levelRankImage.sprite = setEntry.rankSprite;
                this.levelLabel.color = setEntry.rankLabelColor;
            }
        }
    }
}
