/*
 * Waits for a Task to complete, with an optional timeout from WaitForTimeout. Completion counts
 * whether the task ran to the end, faulted or was cancelled. Each update reads IsCompleted and
 * passes it, with a remembered previous value, by reference through the replay helper, which can
 * change both. The wait finishes once the resulting value is true.
 */
using System.Threading.Tasks;
using LansaLix.ReplaySystem;

namespace LansaLix
{
    public class WaitForTaskDone : WaitForTimeout
    {
        private Task _task;
        /// <summary>
        /// Kept across updates only for the replay helper; starts false.
        /// </summary>
        private bool _isCompletedReplayPrev;

        public WaitForTaskDone(Task task, float timeOutSecs, LoadingScreen.DisplayParams screenStyle, LoadingWait.DoneCallback doneCallback = null)
            : base(timeOutSecs, LoadingScreen.Tags.None, screenStyle, doneCallback)
        {
            _task = task;
        }
        
        public WaitForTaskDone(Task task, float timeOutSecs, LoadingWait.DoneCallback doneCallback = null, LoadingScreen.DisplayStyle screenStyle = LoadingScreen.DisplayStyle.FullScreen)
            : this(task, timeOutSecs, LoadingScreen.DisplayParams.CreateDefault(screenStyle), doneCallback)
        {
        }
        
        public WaitForTaskDone(Task task, LoadingWait.DoneCallback doneCallback = null, LoadingScreen.DisplayStyle screenStyle = LoadingScreen.DisplayStyle.FullScreen)
            : this(task, 0f, doneCallback, screenStyle)
        {
        }

        protected override void StartInternal(LoadingWaitList.Components comps)
        {
            base.StartInternal(comps);
        }

        protected override void UpdateInternal(LoadingWaitList.Components comps)
        {
            // IsCompleted is also true for faulted and cancelled tasks, so errors end the wait
            // like success.
            var isCompleted = _task.IsCompleted;
            ReplayHelper.Replay.RecPlayWaitForTaskDoneIsCompleted(ref isCompleted, ref _isCompletedReplayPrev);
            if (isCompleted)
            {
                SetDone();
            }
            base.UpdateInternal(comps);
        }

        /// <summary>
        /// Adds nothing to the base text, so log lines show no task detail.
        /// </summary>
        public override string ToString() => base.ToString() ?? "";
    }
}
