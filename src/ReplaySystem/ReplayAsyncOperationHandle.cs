/*
 * Wraps an Addressables AsyncOperationHandle<T> in a struct that passes through its result,
 * status, name and validity. Waiting on it goes through the replay path via the Task extension
 * RecPlayAwait, and it is freed through Addressables.Release.
 */
using System.Threading.Tasks;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;

namespace LansaLix.ReplaySystem
{
    /// <summary>
    /// An Addressables operation whose completion is recorded and played back like any other
    /// await (see ReplayTaskExtensions.RecPlayAwait).
    /// </summary>
    public struct ReplayAsyncOperationHandle<T>
    {
        private AsyncOperationHandle<T> handle;

        public ReplayAsyncOperationHandle(AsyncOperationHandle<T> setHandle)
        {
            handle = setHandle;
        }

        public T Result => handle.Result;
        public bool IsDone => handle.IsDone;
        public AsyncOperationStatus Status => handle.Status;
        public string DebugName => handle.DebugName;

        public bool IsValid()
        {
            return handle.IsValid();
        }

        public Task RecPlayAwait()
        {
            // Awaits the handle's Task through RecPlayAwait instead of awaiting the handle
            // directly, so this completion takes the same path as other awaits.
            return handle.Task.RecPlayAwait();
        }

        public T WaitForCompletion()
        {
            return handle.WaitForCompletion();
        }

        public void AddressablesRelease()
        {
            Addressables.Release(handle);
        }
    }
}
