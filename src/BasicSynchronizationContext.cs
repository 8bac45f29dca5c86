using System;
using System.Collections.Concurrent;
using System.Threading;

namespace LansaLix
{
    // Custom SynchronizationContext that supports Send and Post.
    public sealed class BasicSynchronizationContext : SynchronizationContext
    {
        // Little class used to hold details about a custom SynchronizationContext.Send or SynchronizationContext.Post to invoke.
        public sealed class ActionInContext {
            public readonly SendOrPostCallback callback;
            public readonly object state;
            public readonly ManualResetEvent doneSignal;

            public ActionInContext(SendOrPostCallback callback, object state, ManualResetEvent doneSignal) {
                this.callback = callback;
                this.state = state;
                this.doneSignal = doneSignal;
            }
        }

        private ConcurrentQueue<ActionInContext> _actions = new ConcurrentQueue<ActionInContext>();

        // Post callback onto queue so it can be invoked later.
        public override void Post(SendOrPostCallback callback, object state) {
            _actions.Enqueue(new ActionInContext(callback, state, null));
        }

        // Send callback and wait for it to be invoked.
        public override void Send(SendOrPostCallback callback, object state) {
            // On the main thread the callback runs inline, because waiting for a signal that only
            // this same thread would set would never return.
            if (ThreadUtil.IsCurrentlyInMainThread()) {
                callback(state);
                return;
            }

            using (var doneSignal = new ManualResetEvent(initialState: false)) {
                _actions.Enqueue(new ActionInContext(callback, state, doneSignal));
                // Blocks the caller until the main thread runs the callback and sets the signal.
                // The event is disposed only after that wait.
                doneSignal.WaitOne();
            }
        }

        public override SynchronizationContext CreateCopy() {
            throw new NotSupportedException();
        }

        // Dispatch all queued callbacks.
        public void InvokeContinuationActions() {
            Log.Assert(LogGroups.Engine, ThreadUtil.IsCurrentlyInMainThread());

            // Callbacks posted while draining are picked up by this same loop, so a callback that
            // keeps posting keeps the loop running.
            while (_actions.TryDequeue(out ActionInContext action)) {
                if (action != null) {
                    try {
                        action.callback(action.state);
                    } finally {
                        // Only Send items carry a signal; Post items pass null.
                        action.doneSignal?.Set();
                    }
                }
            }
        }
    }
}
