/*
 * Pooled event carrying the WaitForLabelDone label that has completed. Create asserts the label is
 * not None before storing it.
 */
namespace LansaLix.EcsEventSystem
{
    public sealed class EventWaitLabelDone : Event<EventWaitLabelDone>
    {
        /// <summary>
        /// Exposed through GetLabel; set only by Create.
        /// </summary>
        private WaitForLabelDone.Label _label;

        public WaitForLabelDone.Label GetLabel()
        {
            return _label;
        }

        public static EventWaitLabelDone Create(WaitForLabelDone.Label label)
        {
            Log.Assert(
                LogGroups.Gameplay,
                label != WaitForLabelDone.Label.None,
                "Expected label to be valid");

            var evt = GetFromPool<EventWaitLabelDone>();
            evt._label = label;

            return evt;
        }

        public override string ToString()
        {
            // Returns only the type name; the label is left out of the text.
            return nameof(EventWaitLabelDone);
        }
    }
}
