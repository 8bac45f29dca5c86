using System;
using System.Collections.Concurrent;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Text;
using System.Threading;
using LansaLix.ReplaySystem;

namespace LansaLix
{
    // If you're wondering why we're implementing this and not using Unity's MonoBehaviours.Scheduler or
    // similar stuff, here is the context of a bug that was fixed.
    //
    // Changes were made to how continuation actions are enqueued in custom
    // mono-behaviour based schedulers. Specifically, the goal was
    // to get the readerThreadScheduler to enqueue said actions
    // on the main (ui) thread when they needed to be continued in
    // the main thread. It was seeming like Unity had a problem with tasks
    // that are finished before awaiting them, which were expected to finish
    // immediately but apparently still get enqueued on their context. Code was
    // written to check for if the task had already completed, and run it inline
    // if it had.
    // The reason for the hang was that replays seemed to always break
    // on the same network packet (hang occured on continuation for the 10th packet
    // as recorded). Looking at the flow through code, and tasks and instructions,
    // it turned out we weren't actually using the coroutine backed
    // wait tasks for RequestQueue (and used reader scheduler continutation enqueuing).
    // Rather, we were using the RequestManager, specifically enqueing
    // a Unity scheduler in the middle of that async function so that the return task
    // we returned was one that completed immediately.
    // This was "fixed" by changing it to a custom continuation
    // enqueuing function, which can use the main thread context to schedule
    // both which puts it in a coroutine wait and enqueues it as an owning
    // task with the main thread tick. But because it is an owning task
    // with the readerThread, it still doesn't continue until its enqueued
    // in the readerThread.

    // Resolution comment: This transfers on a per frame basis and we wait for all packets
    // that are queued so this is fine.

    public sealed class ArtemisSynchronizationContext: SynchronizationContext
    {
        /// <summary>
        /// Runs continuations on the main thread in a fixed order: replay callbacks, then awaited
        /// tasks, then posted actions.
        /// </summary>
        public ReplayCallbackInvoker ReplayCallbacks { get; } = new();
        public AwaitTaskInvoker AwaitTasks { get; } = new();
        SyncContextList<ActionInContext> _actions = new();

        public bool IsCurrent() => Current == this;

        /// <summary>
        /// Posts are expected to carry only ExceptionDispatchInfo state; anything else is logged
        /// but still queued, so it still runs.
        /// </summary>
        public override void Post(SendOrPostCallback callback, object state) {
            if (!IsPostOkay(state))
                LogError(nameof(Post), state);
            _actions.Enqueue(new ActionInContext(callback, state, null));
        }

        public override void Send(SendOrPostCallback callback, object state)
        {
            LogError(nameof(Send), state);

            // Sending from the main thread runs the callback inline, because waiting on the queue
            // here would deadlock; the main thread is the one that drains it.
            if (ThreadUtil.IsCurrentlyInMainThread())
            {
                callback(state);
                return;
            }

            using var waitHandle = new ManualResetEvent(false);
            _actions.Enqueue(new ActionInContext(callback, state, waitHandle));
            // Blocks the calling thread until the main thread runs the callback during
            // InvokeContinuationActions.
            waitHandle.WaitOne();
        }

        public override SynchronizationContext CreateCopy() => new ArtemisSynchronizationContextCopy(this);

        public void InvokeContinuationActions(){
            // Must run on the main thread, because Send callers are blocked waiting on this drain.
            Log.Assert(LogGroups.Engine, ThreadUtil.IsCurrentlyInMainThread());
            ReplayCallbacks.Invoke();
            AwaitTasks.Invoke();
            // Actions queued while the loop runs are also run in this same call.
            while(_actions.TryDequeue(out var context)){
                try {
                    context.callback(context.state);
                } finally {
                    // Releases a blocked Send caller; Post actions carry no signal.
                    context.doneSignal?.Set();
                }
            }

        }

        public sealed class ActionInContext{
            public readonly SendOrPostCallback callback;
            public readonly object state;
            public readonly ManualResetEvent doneSignal;
            public ActionInContext(SendOrPostCallback callback, object state, ManualResetEvent doneSignal)
            {
                this.callback = callback;
                this.state = state;
                this.doneSignal = doneSignal;
            }
        }

        readonly Type exceptionDispatchType = typeof(ExceptionDispatchInfo);

        bool IsPostOkay(object state) => state?.GetType() == exceptionDispatchType;

        void LogError(string msg, object state)
        {
            Log.Error(LogGroups.Replay, $"{nameof(ArtemisSynchronizationContext)}: {msg} was called, but it shouldn't have been.  Probably we need to put .RecPlayAwait() on an await task.  Here's a description of the continutation to help figure out which await it is: {GetStateDesc(state)}.  This has to do with the replay system, so Sam can help with this.");
        }

        static string GetStateDesc(object state)
        {
            // These lines maybe need to be updated whenever the async method generation
            // changes (a change in C# version could cause this to break retrieving the state machine field).
            // This is used to create useful logging strings for these unexpected calls to Send and Post.
            var stateMachine = CoreUtilShared.GetClosureValue<object>(state as Action, "m_stateMachine");
            var csb = new StringBuilder();
            if (stateMachine == null) csb.Append("Closure object not found");
            else{
                csb.Append("Closure variables: ");
                var closureFields = stateMachine.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                if (closureFields != null){
                    foreach (var f in closureFields)
                    {
                        csb.Append(f.Name);
                        csb.Append(", ");
                    }
                }
            }
            return csb.ToString();
        }

    }

    /// <summary>
    /// Copies forward every call to the original context, so continuations captured through a copy
    /// still land on the same queue.
    /// </summary>
    public sealed class ArtemisSynchronizationContextCopy: SynchronizationContext
    {
            ArtemisSynchronizationContext _context;

            public ArtemisSynchronizationContextCopy(ArtemisSynchronizationContext context){
                _context = context;
            }

            public override SynchronizationContext CreateCopy() => _context.CreateCopy();

            public override void OperationCompleted() => _context.OperationCompleted();

            public override void OperationStarted() => _context.OperationStarted();

            public override void Post(SendOrPostCallback d, object state) => _context.Post(d, state);

            public override void Send(SendOrPostCallback d, object state) => _context.Send(d, state);
    }
}
