/*
 * Runs a coroutine as a wait and finishes when it stops. On the first update it builds the
 * coroutine from the supplied function, passing this wait and the components, and starts it
 * through a controller on the global MonoBehaviour. Each update, including that first one, checks
 * the controller and marks the wait done once the coroutine is no longer running. Removal stops
 * the coroutine if it is still going.
 */
using System.Collections;
using LansaLix.ReplaySystem;

namespace LansaLix
{
    public class WaitCoroutine : LoadingWait
    {
        public delegate IEnumerator CoroutineFn(LoadingWait wait, LoadingWaitList.Components comps);

        private CoroutineFn _coroutineFn;
        private CoroutineController _coroutineController;

        public WaitCoroutine(CoroutineFn coroutineFn, LoadingScreen.DisplayParams screenStyle, LoadingWait.DoneCallback doneCallback = null)
            : base(doneCallback, LoadingScreen.Tags.None, screenStyle)
        {
            _coroutineFn = coroutineFn;
        }

        public WaitCoroutine(CoroutineFn coroutineFn, LoadingWait.DoneCallback doneCallback = null, LoadingScreen.DisplayStyle screenStyle = LoadingScreen.DisplayStyle.FullScreen)
            : this(coroutineFn, LoadingScreen.DisplayParams.CreateDefault(screenStyle), doneCallback)
        {
        }

        protected override void StartInternal(LoadingWaitList.Components comps)
        {
            _coroutineController = GlobalMonoBehavior.Inst.StartCoroutineController(_coroutineFn(this, comps));
        }

        protected override void UpdateInternal(LoadingWaitList.Components comps)
        {
            if (!_coroutineController.IsRunning())
                SetDone();
        }

        /// <summary>
        /// Null-conditional because a wait cleared before its first update never created a
        /// controller.
        /// </summary>
        protected override void OnRemovedInternal(LoadingWaitList.Components comps) => _coroutineController?.Stop();

        public override string ToString() => $"{base.ToString()} [{_coroutineFn}]";
    }
}
