/*
 * Shows a unit's name with a level-rank badge placed to the left of the name. IsSet is derived
 * from whether the label has text.
 */
namespace LansaLix
{
    using TMPro;
    using UnityEngine;

    /// <summary>
    /// Overhead display for unit name, followers will also include their level
    /// </summary>
    public sealed class UnitIdentificationDisplay : OverheadComponent
    {
        /// <summary>
        /// Returns false after Clear and after Set with a null or empty name.
        /// </summary>
        public bool IsSet => !string.IsNullOrEmpty(this.label.text);

        public override float ComponentHeight => this.rt.rect.height;

        [SerializeField]
        [Range(0, 100)]
        private float padding = 12;

        [SerializeField]
        private RectTransform rt;

        [SerializeField]
        private TextMeshProUGUI label;

        [SerializeField]
        private RectTransform labelRt;

        [SerializeField]
        private UnitLevelRankDisplayUI unitLevelRankDisplayUI;

        [SerializeField]
        private RectTransform unitLevelRankDisplayRt;

        public override void Clear()
        {
            this.label.SetText(string.Empty);
            this.unitLevelRankDisplayUI.gameObject.SetActive(false);
        }

        public void Set(string name, int level, string difficultyLevelGuid, bool isInHub)
        {
            this.label.SetText(name);
            this.unitLevelRankDisplayUI.Set(level, difficultyLevelGuid);

            // Badge centre is minus half the visible label width (preferred width capped at the
            // rect width), minus padding, minus half the badge width. For example, preferred 150,
            // rect 120, padding 12 and badge 30 give -60-12-15 = -87, rounded to a whole number.
            float startingPos = -Mathf.Min(this.label.preferredWidth, this.labelRt.sizeDelta.x) / 2f - this.padding - this.unitLevelRankDisplayRt.sizeDelta.x / 2f;
            this.unitLevelRankDisplayRt.anchoredPosition = new Vector2(
                Mathf.RoundToInt(startingPos),
                0);

            // The badge is filled on every call but shown only when isInHub is true.
            this.unitLevelRankDisplayUI.gameObject.SetActive(isInHub);
        }
    }
}
