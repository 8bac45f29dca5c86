using System.Collections;
using UnityEngine;

namespace LansaLix
{
    /// <summary>
    /// A handle to one run of a coroutine, so it can be asked whether it still runs and be
    /// stopped.
    /// </summary>
    public class CoroutineController
    {
        private MonoBehaviour owner;
        private Coroutine coroutine;
        private bool isRunning;

        public bool IsRunning()
        {
            return isRunning;
        }

        public void StartCoroutine(MonoBehaviour monoBehaviour, IEnumerator routine)
        {
            owner = monoBehaviour;
            isRunning = true;
            coroutine = owner.StartCoroutine(Run(routine));
        }

        public void Stop()
        {
            if (isRunning && owner != null && coroutine != null)
            {
                owner.StopCoroutine(coroutine);
            }

            isRunning = false;
        }

        /// <summary>
        /// Nested routines are left to Unity, so the run ends when the routine and everything it
        /// waits on is done.
        /// </summary>
        private IEnumerator Run(IEnumerator routine)
        {
            yield return routine;
            isRunning = false;
        }
    }
}
