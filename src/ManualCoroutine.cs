using System.Collections;
using System.Collections.Generic;

namespace LansaLix
{
    /// <summary>
    /// A coroutine stepped by its owner's Update instead of by Unity, so it can run outside a
    /// MonoBehaviour (server, systems). A yielded IEnumerator (a nested routine or a
    /// CustomYieldInstruction) runs to its end before the outer routine goes on; anything else
    /// yielded waits one Update.
    /// </summary>
    public sealed class ManualCoroutine
    {
        private readonly Stack<IEnumerator> routines = new Stack<IEnumerator>();

        public bool IsRunning()
        {
            return routines.Count > 0;
        }

        /// <summary>
        /// Replaces whatever was running. The first step runs on the next Update.
        /// </summary>
        public void Start(IEnumerator routine)
        {
            routines.Clear();
            routines.Push(routine);
        }

        public void Stop()
        {
            routines.Clear();
        }

        public void Update()
        {
            while (routines.Count > 0)
            {
                var routine = routines.Peek();
                if (!routine.MoveNext())
                {
                    routines.Pop();
                    continue;
                }

                if (routine.Current is IEnumerator nested)
                {
                    routines.Push(nested);
                    continue;
                }

                return;
            }
        }
    }
}
