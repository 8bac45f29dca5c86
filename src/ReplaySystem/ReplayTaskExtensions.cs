using System.Threading.Tasks;
using UnityEngine.ResourceManagement.AsyncOperations;

namespace LansaLix.ReplaySystem
{
    public static class ReplayTaskExtensions
    {
        // AsyncOperationHandle<T>.AwaitTask() is a thin wrapper over an a Task that is obtained by calling AsyncOperationHandle<T>.Task.
        // Use this version of AwaitTask() instead (the Task<T> version) so that the additional async data can be recorded.
        public static Task RecPlayAwait<T>(this AsyncOperationHandle<T> asyncOp)
        {
            if (ReplayHelper.Replay.IsPlayingFull())
            {
                // Make caller wait until downloading is done.
                asyncOp.WaitForCompletion();
            }
            // Uses a fixed 5000 ms playback timeout. Going through the Task<T> overload records
            // the typed result as well.
            return asyncOp.Task.RecPlayAwait(5000);
        }

        public static Task RecPlayAwait(this Task actualTask, int playbackTimeoutMs = 5000)
        {
            // A plain Task is wrapped as TaskOrTaskRet<bool> with a placeholder true, so both
            // overloads share one path.
            return RecPlayAwaitInternal<bool>(new TaskOrTaskRet<bool>(actualTask, true), playbackTimeoutMs).Task;
        }

        public static Task<T> RecPlayAwait<T>(this Task<T> actualTask, int playbackTimeoutMs = 5000)
        {
            return RecPlayAwaitInternal<T>(new TaskOrTaskRet<T>(actualTask), playbackTimeoutMs).TaskRet;
        }

        private static TaskOrTaskRet<T> RecPlayAwaitInternal<T>(TaskOrTaskRet<T> actualTask, int playbackTimeoutMs = 5000)
        {
            // Recording and playback expect the main thread. Off it, with replay on, the assert
            // fires and the task passes through unrecorded.
            ReplayHelper.Replay.ReplayAssert(ReplayHelper.Replay.IsOff() || ThreadUtil.IsCurrentlyInMainThread());

            // If not in main thread, we cannot safely record/playback, so just return.
            if (!ThreadUtil.IsCurrentlyInMainThread())
            {
                return actualTask;
            }

            ReplayAsyncMethodId replayAwaitId = ReplayHelper.Replay.GetNewAwaitId();
            if (!ReplayHelper.Replay.IsPlayingFull())
            {
                if (actualTask.IsCompleted)
                {
                    // NO REPLAY: this task is already complete, don't need to record it since we can handle that during playback.
                    replayAwaitId = ReplayAsyncMethodId.Invalid;
                    // Invalid is still registered, so playback reads Invalid here and takes the
                    // quick-check branch below.
                    ReplayHelper.Replay.RecPlayRegisterAwait(ref replayAwaitId);

                    ReplayHelper.Replay.RecordException(actualTask);
                    return actualTask;
                }

                ReplayHelper.Replay.RecPlayRegisterAwait(ref replayAwaitId);
                // A pending task joins the context's await list under its new id.
                return ThreadUtil.ArtemisContext.AwaitTasks.Add(actualTask, replayAwaitId, playbackTimeoutMs);
            }
            else
            {
                ReplayHelper.Replay.RecPlayRegisterAwait(ref replayAwaitId);
                if (replayAwaitId == ReplayAsyncMethodId.Invalid)
                {
                    // NO REPLAY: this task is already complete, so it was not recorded as an Await, so just do a quick check for completion.
                    if (!actualTask.IsCompleted)
                    {
                        // Waits at most playbackTimeoutMs. A faulted or cancelled task also trips
                        // the assert, because IsCompletedSuccessfully is false for it.
                        actualTask.Wait(playbackTimeoutMs);
                        if (!actualTask.IsCompletedSuccessfully)
                        {
                            ReplayHelper.Replay.ReplayAssert(false, $"RecPlayAwait: Took longer than {playbackTimeoutMs} for await {replayAwaitId} to complete.  There may be a replay error.");
                        }
                    }
                    // Mirrors the RecordException call made for already-completed tasks while
                    // recording.
                    ReplayHelper.Replay.PlayException(ref actualTask);
                    return actualTask;
                }

                // REPLAY: this method is registered as an await playback
                return ThreadUtil.ArtemisContext.AwaitTasks.Add(actualTask, replayAwaitId, playbackTimeoutMs);
            }
        }
    }
}
