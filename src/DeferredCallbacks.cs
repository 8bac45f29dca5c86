using System;
using System.Collections.Generic;

namespace LansaLix
{
    /// <summary>
    /// FIFO queue of one-shot callbacks. Each callback runs once with InvokeAll's argument and is
    /// then gone.
    /// </summary>
    public sealed class DeferredCallbacks<T>
    {
        private Queue<Action<T>> _callbacks = new Queue<Action<T>>();

        public void Clear()
        {
            _callbacks.Clear();
        }
        
        public void AddCallback(Action<T> callback)
        {
            // Null callbacks are dropped here, so InvokeAll never needs to check.
            if (callback != null)
            {
                _callbacks.Enqueue(callback);
            }
        }

        public void InvokeAll(T arg)
        {
            // Assume invoking a callback can register new callbacks, so it's important
            // to verify that we have callbacks right before executing
            while (_callbacks.Count > 0)
            {
                // Dequeued before invoking, so a callback that throws is not rerun, and the rest
                // stay queued.
                _callbacks.Dequeue().Invoke(arg);
            }
        }
    }
}
