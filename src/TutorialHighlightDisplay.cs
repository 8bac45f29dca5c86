namespace LansaLix
{
    using UnityEngine;

    /// <summary>
    /// Graphic that is added to the overhead to highlight the object
    /// </summary>
    public sealed class TutorialHighlightDisplay : OverheadComponent
    {
        public override float ComponentHeight => this.rt.rect.height;

        [SerializeField]
        private RectTransform rt;

        /// <summary>
        /// Nothing to reset, because the highlight carries no per-target state.
        /// </summary>
        public override void Clear()
        {
        }
    }
}
