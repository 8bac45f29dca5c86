/*
 * Bridges tasks awaited by game code to main-thread completion, so the order in which they resume
 * can be recorded and replayed. Add wraps each actual task in a RunningAwaitTask and returns a
 * TaskOrTaskRet built on that entry's TaskCompletionSource, so awaiters resume only when the
 * wrapper is completed. Invoke, run on the main thread, repeatedly picks one entry, removes it
 * from the shared list and completes its wrapper. Outside full playback the pick is any completed
 * task and its id is recorded. During full playback the id comes from the replay and decides which
 * entry completes next.
 */
using System;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using UnityEngine;

namespace LansaLix {

public sealed class AwaitTaskInvoker
{
    /// <summary>
    /// Guarded by its own lock so Add can insert while the main thread scans it; entries leave only
    /// through the two dequeue paths below.
    /// </summary>
    private SyncContextList<IRunningAwaitTask> _runningAwaitTasks = new SyncContextList<IRunningAwaitTask>();

    /// <summary>
    /// Non-generic view of RunningAwaitTask&lt;T&gt;, so entries with different result types can
    /// share one list.
    /// </summary>
    private interface IRunningAwaitTask {
        ReplaySystem.ReplayAsyncMethodId AsyncMethodId { get; }
        bool IsCompleted();
        void Invoke();
        Task ActualTask { get; }
        Task WrapperTaskSimple { get; }
        string StackTrace { get; }
    }

    private sealed class RunningAwaitTask<T> : IRunningAwaitTask {
        private readonly TaskOrTaskRet<T> _actualTask;
        private readonly TaskCompletionSource<T> _wrapperTask;
        private readonly ReplaySystem.ReplayAsyncMethodId _asyncMethodId;
        /// <summary>
        /// Upper bound in milliseconds for blocking on the actual task during full playback; Invoke
        /// passes it to Wait.
        /// </summary>
        private readonly int _playbackTimeoutMs;

        public ReplaySystem.ReplayAsyncMethodId AsyncMethodId {
            get { return _asyncMethodId; }
        }

        public Task<T> WrapperTask {
            get { return _wrapperTask.Task; }
        }

        public Task WrapperTaskSimple {
            get { return _wrapperTask.Task; }
        }

        public Task ActualTask {
            get { return _actualTask.Task; }
        }

        public RunningAwaitTask(TaskOrTaskRet<T> actualTask, ReplaySystem.ReplayAsyncMethodId asyncMethodId, int playbackTimeoutMs) {
            _actualTask = actualTask;
            // This wrapper is what awaiters see; it completes only in InvokeResult or
            // InvokeException, never directly from the actual task.
            _wrapperTask = new TaskCompletionSource<T>();
            _asyncMethodId = asyncMethodId;
            _playbackTimeoutMs = playbackTimeoutMs;
            InitDebugFields();
        }

        public bool IsCompleted() {
            return _actualTask.IsCompleted;
        }

        public bool WasExceptionThrown() {
            return GetExceptiionThrown() != null;
        }

        /// <summary>
        /// Returns the innermost exception, so a task faulted with an AggregateException yields the
        /// exception actually thrown; returns null when the task has none.
        /// </summary>
        private Exception GetExceptiionThrown() {
            if (_actualTask.Exception == null) {
                return null;
            }

            return _actualTask.Exception.GetBaseException();
        }

        public void Invoke() {
            Log.Assert(LogGroups.Engine, ThreadUtil.IsCurrentlyInMainThread());
            // Outside full playback the actual task's own outcome is used, and a fault goes
            // through RecPlayException before it is set on the wrapper.
            if (!ReplaySystem.ReplayHelper.Replay.IsPlayingFull()) {
                if (WasExceptionThrown()) {
                    Exception exception = GetExceptiionThrown();
                    ReplaySystem.ReplayHelper.Replay.RecPlayException(ref exception);
                    InvokeException(exception);
                    return;
                }
                InvokeResult();
            } else {
                // During full playback the replay may pick a task that is still running; block for
                // at most the timeout, then continue with the replayed outcome either way.
                if (!_actualTask.IsCompleted) {
                    _actualTask.Wait(_playbackTimeoutMs);
                    if (!_actualTask.IsCompletedSuccessfully && !_actualTask.IsCanceled) {
                        Log.Warning(LogGroups.Replay, $"Await task {_asyncMethodId} didn't complete successfully.  It probably timed out after {_playbackTimeoutMs}ms.  There's probably a replay error.");
                    }
                }

                // Starts null so the replay alone decides whether this await ends in an exception;
                // the task's real fault is not consulted on this path.
                Exception exception = null;
                ReplaySystem.ReplayHelper.Replay.RecPlayException(ref exception);
                if (exception != null) {
                    InvokeException(exception);
                } else {
                    InvokeResult();
                }
            }
        }

        private void InvokeResult() {
            using (var sample = new ProfilingUtils.Sample("InvokeResult")) {
                TraceInvokeResult();

                // A task that is still running, or faulted with no replayed exception, leaves the
                // wrapper uncompleted, so its awaiter does not resume.
                if (!_actualTask.IsCompletedSuccessfully && !_actualTask.IsCanceled) {
                    Log.Error(LogGroups.Replay, "Await task didn't complete successfully. [DDI] " + GetDebugDesc());
                    return;
                }

                bool isCancelled = _actualTask.IsCanceled;
                // The recorded value, not the live status, decides between SetCanceled and
                // SetResult during playback.
                ReplaySystem.ReplayHelper.Replay.RecPlayTaskCancelled(ref isCancelled);
                if (isCancelled) {
                    _wrapperTask.SetCanceled();
                    return;
                }

                _wrapperTask.SetResult(_actualTask.Result);
            }
        }

        private void InvokeException(Exception exception) {
            TraceInvokeException(exception);

            // RecPlayException can replace the exception by reference; if it comes back null, the
            // wrapper is left uncompleted.
            Log.Assert(LogGroups.Replay, exception != null);
            if (exception == null) {
                return;
            }

            _wrapperTask.SetException(exception);
        }

        public string StackTrace {
            get { return "???"; }
        }

        #region Debug Logging

        private void InitDebugFields() {
        }

        private long GetTimeAliveMs() {
            return -1;
        }

        private void TraceInvokeResult() {
        }

        private void TraceInvokeException(Exception exception) {
        }

        private string GetDebugDesc() {
            return $"{AsyncMethodId}, {ActualTask.Status}";
        }

        #endregion
    }

    /// <summary>
    /// Registers the actual task and returns a task that completes only when a later main-thread
    /// Invoke picks this entry; asyncMethodId is the key matched against the replay during full
    /// playback.
    /// </summary>
    public TaskOrTaskRet<T> Add<T>(TaskOrTaskRet<T> actualTask, ReplaySystem.ReplayAsyncMethodId asyncMethodId, int playbackTimeoutMs) {
        var runningTask = new RunningAwaitTask<T>(actualTask, asyncMethodId, playbackTimeoutMs);
        _runningAwaitTasks.Add(runningTask);
        TraceAddTask(runningTask);
        return new TaskOrTaskRet<T>(runningTask.WrapperTask);
    }

    public void Invoke() {
        Log.Assert(LogGroups.Engine, ThreadUtil.IsCurrentlyInMainThread());

        TraceUpdate();

        // Loops until the picker reports nothing, so several entries can complete in one call.
        while (TryDequeueNextAwaitTaskToInvoke(out IRunningAwaitTask task)) {
            task.Invoke();
        }
    }

    private bool TryDequeueNextAwaitTaskToInvoke(out IRunningAwaitTask awaitTaskDequeued) {
        Log.Assert(LogGroups.Engine, ThreadUtil.IsCurrentlyInMainThread());
        if (!ReplaySystem.ReplayHelper.Replay.IsPlayingFull()) {
            bool isTaskDequeued = TryDequeueCompletedAwaitTask(out awaitTaskDequeued);
            // Invalid is recorded when no task is ready, and that recorded Invalid is what ends
            // the playback loop at the same point.
            ReplaySystem.ReplayAsyncMethodId asyncMethodId = isTaskDequeued ? awaitTaskDequeued.AsyncMethodId : ReplaySystem.ReplayAsyncMethodId.Invalid;
            ReplaySystem.ReplayHelper.Replay.RecPlaySyncContextActionToInvoke(ref asyncMethodId);
            return isTaskDequeued;
        } else {
            IRunningAwaitTask task;
            ReplaySystem.ReplayAsyncMethodId asyncMethodId = ReplaySystem.ReplayAsyncMethodId.Invalid;
            ReplaySystem.ReplayHelper.Replay.RecPlaySyncContextActionToInvoke(ref asyncMethodId);
            if (asyncMethodId == ReplaySystem.ReplayAsyncMethodId.Invalid) {
                awaitTaskDequeued = null;
                return false;
            }

            task = FindRunningAwaitTask(asyncMethodId);

            if (task != null) {
                _runningAwaitTasks.Remove(task);
                awaitTaskDequeued = task;
                return true;
            }
            // A replayed id with no matching entry is reported and ends this Invoke call; the id
            // has already been consumed from the replay.
            ReplaySystem.ReplayHelper.Replay.ReplayAssert(false, $"AwaitTaskInvoker.TryDequeueNextAwaitTaskToInvoke: RunningAwaitTask wasn't found with id {asyncMethodId}");
        }

        awaitTaskDequeued = null;
        return false;
    }

    private IRunningAwaitTask FindRunningAwaitTask(ReplaySystem.ReplayAsyncMethodId asyncMethodId) {
        // The lock is held for the whole iteration because the list's enumerator is locked only
        // while it is created.
        lock (_runningAwaitTasks.SyncRoot) {
            foreach (IRunningAwaitTask task in _runningAwaitTasks) {
                if (task.AsyncMethodId == asyncMethodId) {
                    return task;
                }
            }
        }
        return null;
    }

    private bool TryDequeueCompletedAwaitTask(out IRunningAwaitTask awaitTaskDequeued) {
        Log.Assert(LogGroups.Engine, ThreadUtil.IsCurrentlyInMainThread());
        lock (_runningAwaitTasks.SyncRoot) {
            // Scans from the end, so the most recently added completed entry is taken first.
            // Example: with [A, B] both done, B is removed now and A on the next call.
            for (int i = _runningAwaitTasks.Count - 1; i >= 0; --i) {
                IRunningAwaitTask awaitTask = _runningAwaitTasks[i];
                if (awaitTask.IsCompleted()) {
                    _runningAwaitTasks.RemoveAt(i);
                    TraceDequeueTask(awaitTask);
                    awaitTaskDequeued = awaitTask;
                    return true;
                }
            }
        }

        awaitTaskDequeued = null;
        return false;
    }

    #region Debug Logging

    public static void SetTaskToWatch(Task taskToWatch) {
    }

    public static void ClearTaskToWatch() {
    }

    private void TraceUpdate() {
    }

    private void TraceAddTask(IRunningAwaitTask awaitTask) {
    }

    private void TraceDequeueTask(IRunningAwaitTask awaitTask) {
    }

    #endregion
}

}
