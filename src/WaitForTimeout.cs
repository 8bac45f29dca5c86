/*
 * Base for waits with an optional deadline. A positive timeout sets an absolute real-time deadline
 * on the first update. Each update before the wait is done then marks it done and timed out once
 * real time reaches that deadline. A timeout of 0 or less disables the deadline, so only the
 * subclass can end the wait. Subclasses call these base hooks after their own checks.
 */
using LansaLix.ReplaySystem;

namespace LansaLix
{
    public abstract class WaitForTimeout : LoadingWait
    {
        private float _timeOutSecs;
        private float _timeOutDoneSecs;
        private bool _isTimeout;

        public override bool IsTimeout() => _isTimeout;
        public override float GetTimeoutSecs() => _timeOutSecs;

        public WaitForTimeout(float timeoutSecs, LoadingScreen.Tags tags, LoadingScreen.DisplayParams screenStyle, LoadingWait.DoneCallback doneCallback = null)
            : base(doneCallback, tags, screenStyle)
        {
            _timeOutSecs = timeoutSecs;
        }

        public WaitForTimeout(float timeoutSecs, LoadingWait.DoneCallback doneCallback = null, LoadingScreen.DisplayStyle screenStyle = LoadingScreen.DisplayStyle.FullScreen)
            : this(timeoutSecs, LoadingScreen.Tags.None, LoadingScreen.DisplayParams.CreateDefault(screenStyle), doneCallback)
        {
        }

        protected override void StartInternal(LoadingWaitList.Components comps)
        {
            // For example, starting at 12.0s real time with a 5s timeout gives a deadline of
            // 17.0s. A non-positive timeout stores 0 and is never checked.
            _timeOutDoneSecs = _timeOutSecs > 0f ? ReplaySystem.UnityTime.Time.realtimeSinceStartup + _timeOutSecs : 0f;
        }

        protected override void UpdateInternal(LoadingWaitList.Components comps)
        {
            if (!IsDone())
            {
                // Skipped once the wait is done, so a subclass that already finished it on this
                // update keeps IsTimeout false.
                _isTimeout = _timeOutSecs > 0f && ReplaySystem.UnityTime.Time.realtimeSinceStartup >= _timeOutDoneSecs;
                if (_isTimeout)
                    SetDone();
            }
        }

        public override string ToString() => $"{base.ToString()} [{_timeOutSecs}]";
    }
}
