/*
 * Runs an async function as a loading task. StartTask runs the base start, then launches the
 * function with this task as its argument. The task is marked done once the returned Task
 * finishes, whether the function completes or throws.
 */
using System;
using System.Threading.Tasks;
using LansaLix.ReplaySystem;

namespace LansaLix
{
    public class AsyncTask : LoadingTask
    {
        private Func<LoadingTask, Task> _asyncFn;

        public AsyncTask(Func<LoadingTask, Task> coroutineFn, LoadingScreen.DisplayParams screenStyle, Action doneCallback)
            : base(screenStyle, LoadingScreen.Tags.None, doneCallback)
        {
            _asyncFn = coroutineFn;
        }

        public AsyncTask(Func<LoadingTask, Task> coroutineFn, LoadingScreen.DisplayStyle screenStyle, Action doneCallback)
            : this(coroutineFn, LoadingScreen.DisplayParams.CreateDefault(screenStyle), doneCallback)
        {
        }

        public override void StartTask()
        {
            base.StartTask();
            RunCoroutine();
        }

        private async void RunCoroutine()
        {
            try
            {
                await _asyncFn.Invoke(this).RecPlayAwait(5000);
            }
            finally
            {
                // SetDone sits in finally so a throwing function cannot leave the loading task
                // stuck undone.
                SetDone();
            }
        }

        public override string ToString() => $"{base.ToString()} [{_asyncFn}]";
    }
}
