using System;
using LansaLix.ReplaySystem;

namespace LansaLix
{
    /// <summary>
    /// Waits until a caller-supplied predicate over the shared components returns true, with an
    /// optional timeout from WaitForTimeout. The predicate runs on every update until the wait is
    /// done, including the first, so a condition that is already true finishes the wait at once. On
    /// removal the wait invokes the optional doneAndFullScreen action, whether it succeeded, timed
    /// out or was cleared.
    /// </summary>
    public class WaitForPredicate : WaitForTimeout
    {
        private string _debugDesc;
        private Predicate<LoadingWaitList.Components> _predicateFn;
        /// <summary>
        /// Runs at release time rather than with the done callback. With deferred removal, that is
        /// when ReleaseAllDone or Clear runs.
        /// </summary>
        private Action _doneAndFullScreen;

        public WaitForPredicate(string debugDesc, Predicate<LoadingWaitList.Components> predicateFn, float timeOutSecs, LoadingScreen.DisplayParams screenStyle, DoneCallback doneCallback, Action doneAndFullScreen) : base(timeOutSecs, LoadingScreen.Tags.None, screenStyle, doneCallback)
        {
            _debugDesc = debugDesc;
            _predicateFn = predicateFn;
            _doneAndFullScreen = doneAndFullScreen;
        }

        public WaitForPredicate(string debugDesc, Predicate<LoadingWaitList.Components> predicateFn, LoadingScreen.DisplayParams screenStyle, DoneCallback doneCallback, Action doneAndFullScreen)
            : this(debugDesc, predicateFn, 0f, screenStyle, doneCallback, doneAndFullScreen)
        {
        }

        public WaitForPredicate(string debugDesc, Predicate<LoadingWaitList.Components> predicateFn, LoadingWait.DoneCallback doneCallback = null, LoadingScreen.DisplayStyle screenStyle = LoadingScreen.DisplayStyle.FullScreen)
            : this(debugDesc, predicateFn, 0f, LoadingScreen.DisplayParams.CreateDefault(screenStyle), doneCallback, null)
        {
        }

        public WaitForPredicate(string debugDesc, Predicate<LoadingWaitList.Components> predicateFn, float timeOutSecs, LoadingWait.DoneCallback doneCallback = null, LoadingScreen.DisplayStyle screenStyle = LoadingScreen.DisplayStyle.FullScreen)
            : this(debugDesc, predicateFn, timeOutSecs, LoadingScreen.DisplayParams.CreateDefault(screenStyle), doneCallback, null)
        {
        }

        protected override void StartInternal(LoadingWaitList.Components comps)
        {
            // Only forwards to the base, which arms the timeout deadline.
            base.StartInternal(comps);
        }

        protected override void UpdateInternal(LoadingWaitList.Components comps)
        {
            // The predicate is checked before the base timeout, so a predicate that is true at the
            // deadline counts as success and IsTimeout stays false.
            if (_predicateFn(comps))
                SetDone();

            base.UpdateInternal(comps);
        }

        protected override void OnRemovedInternal(LoadingWaitList.Components comps)
        {
            _doneAndFullScreen?.Invoke();
        }

        public override string ToString() => base.ToString() + " [" + _debugDesc + "]";
    }
}
