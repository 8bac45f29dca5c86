/*
 * Waits a fixed duration from its first update. The end time is set when the list first updates
 * the wait, and each update compares the game clock's time against it.
 */
using LansaLix.ReplaySystem;

namespace LansaLix
{
    public class WaitSecs : LoadingWait
    {
        private float _duration;
        private float _timeDone;
        
        public WaitSecs(float duration, LoadingScreen.DisplayParams screenStyle, LoadingWait.DoneCallback doneCallback = null)
            : base(doneCallback, LoadingScreen.Tags.None, screenStyle)
        {
            _duration = duration;
        }
        
        public WaitSecs(float duration, LoadingWait.DoneCallback doneCallback = null, LoadingScreen.DisplayStyle screenStyle = LoadingScreen.DisplayStyle.FullScreen)
            : this(duration, LoadingScreen.DisplayParams.CreateDefault(screenStyle), doneCallback)
        {
        }

        protected override void StartInternal(LoadingWaitList.Components comps)
        {
            // Uses time rather than realtimeSinceStartup, unlike WaitForTimeout. For example, a
            // start at 3.0s with a duration of 2 ends at 5.0s. A duration of 0 or less finishes on
            // the first update.
            _timeDone = ReplaySystem.UnityTime.Time.time + _duration;
        }
        
        protected override void UpdateInternal(LoadingWaitList.Components comps)
        {
            if (ReplaySystem.UnityTime.Time.time >= _timeDone)
            {
                SetDone();
            }
        }

        public override string ToString() => $"{base.ToString()} [{_duration}]";
    }
}
