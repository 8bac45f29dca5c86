// Stand-in for Unity's ResourceManager (UnityEngine.ResourceManagement.*: AsyncOperationHandle,
// AsyncOperationStatus, ResourceManager, IResourceLocation): every operation is created already
// complete, so waiting on it returns at once.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace UnityEngine.ResourceManagement.AsyncOperations
{
    public enum AsyncOperationStatus
    {
        None,
        Succeeded,
        Failed,
    }

    public struct AsyncOperationHandle<TObject>
    {
        private readonly Operation m_Operation;

        internal sealed class Operation
        {
            public TObject Result;
            public AsyncOperationStatus Status;
            public Exception OperationException;
            public string DebugName;
            public bool Released;
        }

        internal AsyncOperationHandle(TObject result, AsyncOperationStatus status, Exception exception, string debugName)
        {
            m_Operation = new Operation { Result = result, Status = status, OperationException = exception, DebugName = debugName };
        }

        /// <summary>
        /// A default handle gives default here and a released one still gives its result, unlike
        /// Unity, which throws when an invalid or released handle is used; Status and
        /// OperationException below likewise never throw.
        /// </summary>
        public TObject Result { get { return m_Operation != null ? m_Operation.Result : default; } }

        public AsyncOperationStatus Status { get { return m_Operation != null ? m_Operation.Status : AsyncOperationStatus.None; } }

        public Exception OperationException { get { return m_Operation?.OperationException; } }

        public string DebugName { get { return m_Operation != null ? m_Operation.DebugName : "InvalidHandle"; } }

        public bool IsDone { get { return m_Operation != null; } }

        public Task<TObject> Task { get { return System.Threading.Tasks.Task.FromResult(Result); } }

        /// <summary>The operation is already complete: a handler added is called at once.</summary>
        public event Action<AsyncOperationHandle<TObject>> Completed
        {
            add { if (m_Operation != null) value?.Invoke(this); }
            remove { }
        }

        public bool IsValid()
        {
            return m_Operation != null && !m_Operation.Released;
        }

        public TObject WaitForCompletion()
        {
            return Result;
        }

        internal void MarkReleased()
        {
            if (m_Operation != null)
            {
                m_Operation.Released = true;
            }
        }

        public static implicit operator AsyncOperationHandle(AsyncOperationHandle<TObject> handle)
        {
            return new AsyncOperationHandle(handle.Result, handle.Status, handle.IsValid(), handle.DebugName);
        }
    }

    public struct AsyncOperationHandle
    {
        private readonly bool m_Valid;

        internal AsyncOperationHandle(object result, AsyncOperationStatus status, bool valid, string debugName)
        {
            Result = result;
            Status = status;
            m_Valid = valid;
            DebugName = debugName;
        }

        public object Result { get; }
        public AsyncOperationStatus Status { get; }
        public string DebugName { get; }
        public bool IsDone { get { return m_Valid; } }

        public bool IsValid()
        {
            return m_Valid;
        }

        public object WaitForCompletion()
        {
            return Result;
        }
    }
}

namespace UnityEngine.ResourceManagement.ResourceLocations
{
    public interface IResourceLocation
    {
        string InternalId { get; }
        string PrimaryKey { get; }
        Type ResourceType { get; }
    }
}

namespace UnityEngine.ResourceManagement
{
    using UnityEngine.ResourceManagement.AsyncOperations;

    public class ResourceManager
    {
        public AsyncOperationHandle<TObject> CreateCompletedOperation<TObject>(TObject result, string errorMsg)
        {
            bool failed = !string.IsNullOrEmpty(errorMsg);
            return new AsyncOperationHandle<TObject>(result, failed ? AsyncOperationStatus.Failed : AsyncOperationStatus.Succeeded,
                failed ? new Exception(errorMsg) : null, typeof(TObject).Name);
        }

        /// <summary>The dependency is already complete, so the callback runs at once.</summary>
        public AsyncOperationHandle<TObject> CreateChainOperation<TObject, TObjectDependency>(AsyncOperationHandle<TObjectDependency> dependentOp,
            Func<AsyncOperationHandle<TObjectDependency>, AsyncOperationHandle<TObject>> callback)
        {
            // The callback's own handle is returned as it is, rather than a new chain operation
            // wrapping it as in Unity, so releasing the returned handle releases the callback's
            // operation.
            return callback(dependentOp);
        }
    }
}
