/*
 * Wraps either a plain Task with a fallback result, or a Task<T>, behind one interface. HasRet
 * tells the two cases apart. The status properties all forward to whichever task is held. Result
 * waits on the plain task and then returns the fallback value. TaskRet asserts HasRet and, for a
 * plain task, returns an already-completed task holding the fallback instead of one that waits.
 */
using System;
using System.Threading.Tasks;

namespace LansaLix {
    ///////////////////////////////////////////////////
    public sealed class TaskOrTaskRet<T> {
        public TaskOrTaskRet(Task task, T dummyResult) {
            this.task = task;
            this.dummyResult = dummyResult;
            taskRet = null;
        }

        public TaskOrTaskRet(Task<T> taskRet) {
            task = null;
            dummyResult = default;
            this.taskRet = taskRet;
        }

        public bool HasRet { get { return taskRet != null; } }
        /// <summary>
        /// Task&lt;T&gt; derives from Task, so both cases can be returned as a Task.
        /// </summary>
        public Task Task { get { return HasRet ? taskRet : task; } }
        public Task<T> TaskRet {
            get {
                Log.Assert(LogGroups.Engine, HasRet);
                // The completed task returned here does not wait for the plain task.
                return HasRet ? taskRet : Task.FromResult(dummyResult);
            }
        }

        public TaskCreationOptions CreationOptions { get { return Task.CreationOptions; } }
        public AggregateException Exception { get { return Task.Exception; } }
        public bool IsCompleted { get { return Task.IsCompleted; } }
        public bool IsCanceled { get { return Task.IsCanceled; } }
        public object AsyncState { get { return Task.AsyncState; } }
        public bool IsCompletedSuccessfully { get { return Task.IsCompletedSuccessfully; } }

        public int Id { get { return Task.Id; } }
        public bool IsFaulted { get { return Task.IsFaulted; } }
        public TaskStatus Status { get { return Task.Status; } }

        public T Result {
            get {
                if (!HasRet) {
                    // Blocks until the plain task finishes; a fault surfaces as AggregateException
                    // before the fallback value is returned.
                    task.Wait();
                    return dummyResult;
                }

                return taskRet.Result;
            }
        }

        public bool Wait(int millisecondsTimeout) {
            return Task.Wait(millisecondsTimeout);
        }

        private readonly Task task;
        private readonly T dummyResult;
        private readonly Task<T> taskRet;
    }
}
