/*
 * Base class for one condition that the loading flow waits on, driven once per update by
 * LoadingWaitList. The first Update records the start time and runs StartInternal, then
 * UpdateInternal runs each update until a subclass calls SetDone. The list then calls OnDone once
 * to fire the done callback, and OnRemoved lets subclasses release what they set up. Timeout
 * subclasses override IsTimeout and GetTimeoutSecs so the callback learns why the wait ended.
 */
namespace LansaLix
{
    public abstract class LoadingWait : LoadingWait.IReadonly
    {
        public interface IReadonly
        {
            LoadingScreen.DisplayStyle GetScreenStyle();
            LoadingScreen.DisplayParams GetScreenDisplayParams();
            bool IsFullScreen();
            LoadingScreen.Tags GetTags();
            bool IsDone();
        }

        /// <summary>
        /// Receives the shared components, whether the wait ended by timeout, and the configured
        /// timeout in seconds (0 for waits without one).
        /// </summary>
        public delegate void DoneCallback(LoadingWaitList.Components comps, bool isTimeout, float timeOutSecs);

        protected DoneCallback _doneCallback;
        private bool _hasCalledDoneCallback;
        private LoadingScreen.DisplayParams _screenStyle;
        private LoadingScreen.Tags _tags;
        private bool _done;
        private float _timeStarted;
        /// <summary>
        /// Stays zero until UpdateInternal has run once; Update uses zero to decide when to call
        /// Start.
        /// </summary>
        protected int _numUpdates = 0;

        public LoadingWait(DoneCallback doneCallback, LoadingScreen.Tags tags, LoadingScreen.DisplayParams screenStyle)
        {
            _doneCallback = doneCallback;
            _screenStyle = screenStyle;
            _tags = tags;
        }

        public LoadingScreen.DisplayStyle GetScreenStyle() => _screenStyle.style;
        public LoadingScreen.DisplayParams GetScreenDisplayParams() => _screenStyle;
        public bool IsFullScreen() => _screenStyle.style == LoadingScreen.DisplayStyle.FullScreen;
        public LoadingScreen.Tags GetTags() => _tags;
        public bool IsDone() => _done;
        public virtual bool IsTimeout() => false;
        public virtual float GetTimeoutSecs() => 0f;
        public bool HasCalledDoneCallback() => _hasCalledDoneCallback;

        public void SetDone()
        {
            // The guard makes repeat calls change nothing and log nothing. Elapsed time is
            // measured from Start, so a wait finished before its first update logs the time since
            // startup.
            if (!_done)
            {
                var secs = ReplaySystem.UnityTime.Time.realtimeSinceStartup - _timeStarted;
                Log.Info(LogGroups.Engine, $"LoadingWait done: {this} {secs.ToString("f1")}s");
                _done = true;
            }
        }

        private void Start(LoadingWaitList.Components comps)
        {
            _timeStarted = ReplaySystem.UnityTime.Time.realtimeSinceStartup;
            StartInternal(comps);
        }

        public void Update(LoadingWaitList.Components comps)
        {
            // Start runs lazily on the first update rather than at construction, so timers begin
            // when the list first processes the wait.
            if (_numUpdates == 0)
            {
                Start(comps);
            }

            if (!IsDone())
            {
                UpdateInternal(comps);
                ++_numUpdates;
            }
        }

        public void OnDone(LoadingWaitList.Components comps, bool isTimeout, float timeOutSecs)
        {
            // The callback is dropped after one call, and the flag tells LoadingWaitList that the
            // wait may now be released.
            _doneCallback?.Invoke(comps, isTimeout, timeOutSecs);
            _doneCallback = null;
            _hasCalledDoneCallback = true;
        }

        public void OnRemoved(LoadingWaitList.Components comps) => OnRemovedInternal(comps);

        protected virtual void StartInternal(LoadingWaitList.Components comps) { }
        protected virtual void UpdateInternal(LoadingWaitList.Components comps) { }
        protected virtual void OnRemovedInternal(LoadingWaitList.Components comps) { }

        public override string ToString() => $"{GetType().Name} [{_screenStyle}]{(IsDone() ? " [done]" : "")}";
    }
}
