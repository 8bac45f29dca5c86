using System;
using System.Collections;

namespace LansaLix
{
    /// <summary>
    /// Calls an action after a number of frames. Run gives the coroutine to start yourself; Start
    /// runs it on the global MonoBehaviour and returns a handle that can stop it first.
    /// </summary>
    public sealed class DelayForFrames
    {
        private CoroutineController coroutineController;

        public static IEnumerator Run(int numFrames, Action action)
        {
            for (var i = 0; i < numFrames; ++i)
            {
                yield return null;
            }

            action();
        }

        public static DelayForFrames Start(int numFrames, Action action)
        {
            var delay = new DelayForFrames();
            delay.coroutineController = GlobalMonoBehavior.Inst.StartCoroutineController(Run(numFrames, action));
            return delay;
        }

        /// <summary>
        /// The action is not called if it has not been yet.
        /// </summary>
        public void Stop()
        {
            coroutineController.Stop();
        }
    }
}
