/*
 * Shows the title and description for a run start, picking localized strings from a visual-data
 * table keyed by run type and by whether it is a challenge run. Set always clears first, so a
 * failed lookup leaves both labels empty and IsSet false.
 */
namespace LansaLix
{
    using Ares;
    using EcsEventSystem;
    using UI;
    using UnityEngine;
    using UnityEngine.Localization.Components;

    /// <summary>
    /// Overhead display for normal run and challenge run start
    /// </summary>
    public sealed class OverheadRunStartDisplay : OverheadComponent
    {
        public bool IsSet
        {
            get;
            private set;
        }

        public override float ComponentHeight => this.rt.rect.height;

        [SerializeField]
        private RectTransform rt;

        [SerializeField]
        private LocalizeStringEvent titleLabelLocEvent;

        [SerializeField]
        private LocalizeStringEvent descriptionLabelLocEvent;

        [SerializeField]
        private RunTypeVisualData runTypeVisualData;

        public override void Clear()
        {
            this.titleLabelLocEvent.SetEmptyTextOverride(true);
            this.descriptionLabelLocEvent.SetEmptyTextOverride(true);
            this.IsSet = false;
        }

        public void Set(RunType runType, bool isChallengeRun)
        {
            // Clearing first means an unmatched run type blanks the labels instead of leaving the
            // previous run's text on screen.
            this.Clear();

            if (this.runTypeVisualData.TryGetEntryForRunType(runType, isChallengeRun, out RunTypeVisualEntry runTypeVisualEntry))
            {
                this.titleLabelLocEvent.StringReference = runTypeVisualEntry.TitleLocString;
                this.descriptionLabelLocEvent.StringReference = runTypeVisualEntry.DescriptionLocString;
                // Becomes true only when the table has an entry for this run type and challenge
                // flag.
                this.IsSet = true;
            }
        }
    }
}
