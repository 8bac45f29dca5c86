/*
 * Lets a callback be recorded and replayed. While recording, Invoke passes a closure to
 * ReplayCallbackInvoker.Add, and that closure records the parameters before it calls the record
 * delegate. During playback, InvokeFromPlayback reads the recorded parameters back and calls the
 * play delegate. The generic ReplayCallbackFunc with a result and four parameters holds all the
 * logic. Every other class wraps one instance of it, fills unused type slots with UnusedParam and
 * passes null for them. Register must come before Invoke and takes a new callback id from the
 * replay system, while Unregister clears the delegates so that IsValid turns false.
 */
using System;
using System.Threading;
using LansaLix.Logging;

namespace LansaLix.ReplaySystem
{
    /// <summary>
    /// Provides support for a callback function that can be recorded for replay.
    /// </summary>
    public sealed class ReplayCallbackFunc<TResult, TParam1, TParam2, TParam3, TParam4> : IReplayCallback
    {
        //
        // Properties
        //

        public ReplayAsyncMethodId CallbackId { get; private set; }

        /// <summary>
        /// Starts as an empty string so Name is not null before Register sets it.
        /// </summary>
        public string Name { get; private set; } = "";

        /// <summary>
        /// Set by Register and not cleared by Unregister; validity is tracked through the two
        /// delegates instead.
        /// </summary>
        private ReplayCallbackInvoker callbackInvoker;
        private CallbackDelegate callbackRec;
        /// <summary>
        /// Filled with callbackRec when no separate play delegate is given, so it is not null while
        /// the callback is registered.
        /// </summary>
        private CallbackDelegate callbackPlay;
        /// <summary>
        /// Decides whether Invoke creates a wait handle and blocks for the result; every void
        /// wrapper passes false.
        /// </summary>
        private bool hasResult;

        //
        // Public Methods
        //

        public bool IsValid()
        {
            // All three references must be set. Unregister nulls only the two delegates, which is
            // enough to make this false afterwards.
            return callbackInvoker != null && callbackRec != null && callbackPlay != null;
        }

        /// <summary>
        /// The one delegate shape the wrappers adapt to: their narrower delegates become lambdas
        /// that ignore the UnusedParam slots.
        /// </summary>
        public delegate TResult CallbackDelegate(TParam1 param1, TParam2 param2, TParam3 param3, TParam4 param4);

        public void Register(ReplayCallbackInvoker setCallbackInvoker, CallbackDelegate setCallbackRec, CallbackDelegate setCallbackPlay = null, bool setHasResult = true, string setName = "")
        {
            // A second Register trips the assert and is then skipped by the guard below, so the
            // first id, name and delegates are kept.
            Log.Assert(LogGroups.Replay, !IsValid(), "Double registering callback.");

            if (!IsValid())
            {
                // Each successful registration draws a new id, so registering again after
                // Unregister gives a different CallbackId.
                CallbackId = ReplayHelper.Replay.GetNewCallbackId();
                Name = setName;
                callbackInvoker = setCallbackInvoker;
                callbackRec = setCallbackRec;
                callbackPlay = setCallbackPlay != null ? setCallbackPlay : setCallbackRec;
                hasResult = setHasResult;

                // Register callback with invoker so that Invoke() calls can be delivered
                //
                callbackInvoker.Register(this);
            }
        }

        public void Unregister()
        {
            // Unregistering a callback that is not registered trips the assert and then does
            // nothing.
            Log.Assert(LogGroups.Replay, IsValid(), "Trying to unregister callback that was never registered.");

            if (IsValid())
            {
                // The callback is removed from the invoker before its delegates are cleared, which
                // is what makes IsValid false.
                callbackInvoker.Unregister(this);
                callbackRec = null;
                callbackPlay = null;
            }
        }

        public TResult Invoke(TParam1 param1, TParam2 param2, TParam3 param3, TParam4 param4)
        {
            // An unregistered callback is accepted during full playback, because Invoke does
            // nothing in that mode.
            LogThreadSafe.Assert(LogGroups.Replay, IsValid() || ReplayHelper.Replay.IsPlayingFull(), "Trying to invoke callback that was never registered.");
            // Off the main thread a result-returning call waits for the closure. On the main
            // thread no wait handle is made, so Invoke may return before result is set.
            LogThreadSafe.Assert(LogGroups.Replay, !hasResult || !ThreadUtil.IsCurrentlyInMainThread(), "Invoke should not be on the main thread.");

            // The default is what callers get when the callback is invalid, when full playback is
            // running, or when the closure has not run before the return.
            TResult result = default(TResult);
            // During full playback, live invocations are dropped, and callbacks are driven only
            // through InvokeFromPlayback.
            if (IsValid() && !ReplayHelper.Replay.IsPlayingFull())
            {
                // When a result is needed, block until the function has run on the main thread and then return the result.
                //
                ManualResetEvent doneSignal = hasResult && !ThreadUtil.IsCurrentlyInMainThread() ? new ManualResetEvent(false) : null;

                // The local copy means a closure still waiting in the invoker calls the delegate
                // captured here, even if Unregister later nulls callbackRec.
                CallbackDelegate callbackForClosure = callbackRec;
                // The closure captures result and writes it when it runs, and the id ties the
                // closure to this callback.
                callbackInvoker.Add(CallbackId, () =>
                {
                    // The parameters are recorded before the try block, so they are written even
                    // when the callback then throws.
                    ReplayHelper.Replay.RecordCallbackParams<TParam1, TParam2, TParam3, TParam4>(param1, param2, param3, param4);

                    try
                    {
                        result = callbackForClosure(param1, param2, param3, param4);
                    }
                    finally
                    {
                        // Set runs whether the callback returns or throws, so the waiting thread
                        // is always released.
                        doneSignal?.Set();
                    }
                });

                if (doneSignal != null)
                {
                    // Blocks with no timeout until the Set in the closure's finally block releases
                    // it.
                    doneSignal.WaitOne();
                }

                // Disposed only after the wait has finished, so the closure's Set call has already
                // happened.
                doneSignal?.Dispose();
            }

            // With ReplayCallbackFunc<int> whose delegate returns 5, a call off the main thread
            // gets 5 once the closure has run; during full playback it gets 0.
            return result;
        }

        public void InvokeFromPlayback()
        {
            Log.Assert(LogGroups.Replay, IsValid(), "Trying to invoke callback that was never registered.");
            // If the callback was unregistered, the recorded call is skipped without reading any
            // parameters.
            if (IsValid())
            {
                TParam1 param1;
                TParam2 param2;
                TParam3 param3;
                TParam4 param4;
                // The play delegate runs only when PlayCallbackParams reports success and fills
                // all four out parameters.
                if (ReplayHelper.Replay.PlayCallbackParams<TParam1, TParam2, TParam3, TParam4>(out param1, out param2, out param3, out param4))
                {
                    // Any return value from playback is discarded.
                    callbackPlay(param1, param2, param3, param4);
                }
            }
        }
    }

    /// <summary>
    /// Wraps a callback with no parameters and no result: every type slot is UnusedParam, and every
    /// call passes nulls.
    /// </summary>
    public sealed class ReplayCallback : IReplayCallback
    {
        //
        // Delegate Definitions
        //

        public sealed class UnusedParam { } // for setting generic params to a value that will never be used
        public delegate void CallbackDelegate();

        //
        // Private Data
        //

        private ReplayCallbackFunc<UnusedParam, UnusedParam, UnusedParam, UnusedParam, UnusedParam> replayCallback = new ReplayCallbackFunc<UnusedParam, UnusedParam, UnusedParam, UnusedParam, UnusedParam>();

        //
        // Properties
        //

        public ReplayAsyncMethodId CallbackId => replayCallback.CallbackId;

        public string Name => replayCallback.Name;

        //
        // Public Methods
        //

        public bool IsValid()
        {
            return replayCallback.IsValid();
        }

        public void Register(ReplayCallbackInvoker setCallbackInvoker, CallbackDelegate setCallbackRec, string setName = "")
        {
            // The public overload has no play delegate, so playback reuses the record delegate.
            Register(setCallbackInvoker, setCallbackRec, null, setName);
        }

        /// <summary>
        /// Adapts a parameterless delegate to the four-parameter shape and returns null as the
        /// unused result. The cast on null gives the conditional expression a type, which a lambda
        /// paired with null would lack.
        /// </summary>
        private void Register(ReplayCallbackInvoker setCallbackInvoker, CallbackDelegate setCallbackRec, CallbackDelegate setCallbackPlay = null, string setName = "")
        {
            replayCallback.Register(setCallbackInvoker,
                (UnusedParam param1, UnusedParam param2, UnusedParam param3, UnusedParam param4) =>
                {
                    setCallbackRec();
                    return null;
                },
                setCallbackPlay != null ? (UnusedParam param1, UnusedParam param2, UnusedParam param3, UnusedParam param4) =>
                {
                    setCallbackPlay();
                    return null;
                } : (ReplayCallbackFunc<UnusedParam, UnusedParam, UnusedParam, UnusedParam, UnusedParam>.CallbackDelegate)null,
                false, // should not be used since this is both playback and record
                setName);
        }

        public void Unregister()
        {
            replayCallback.Unregister();
        }

        public void Invoke()
        {
            // UnusedParam is a reference type, so null fills each of the four slots.
            replayCallback.Invoke(null, null, null, null);
        }

        public void InvokeFromPlayback()
        {
            replayCallback.InvokeFromPlayback();
        }
    }

    /// <summary>
    /// Wraps a callback that takes no parameters and returns TResult. It is the only wrapper here
    /// that registers with hasResult true, so an Invoke off the main thread blocks until the value
    /// is ready.
    /// </summary>
    public sealed class ReplayCallbackFunc<TResult> : IReplayCallback
    {
        //
        // Delegate Definitions
        //

        public delegate TResult CallbackDelegate();

        //
        // Private Data
        //

        private ReplayCallbackFunc<TResult, ReplayCallback.UnusedParam, ReplayCallback.UnusedParam, ReplayCallback.UnusedParam, ReplayCallback.UnusedParam> replayCallback = new ReplayCallbackFunc<TResult, ReplayCallback.UnusedParam, ReplayCallback.UnusedParam, ReplayCallback.UnusedParam, ReplayCallback.UnusedParam>();

        //
        // Properties
        //

        public ReplayAsyncMethodId CallbackId => replayCallback.CallbackId;

        public string Name => replayCallback.Name;

        //
        // Public Methods
        //

        public bool IsValid()
        {
            return replayCallback.IsValid();
        }

        public void Register(ReplayCallbackInvoker setCallbackInvoker, CallbackDelegate setCallbackRec, string setName = "")
        {
            Register(setCallbackInvoker, setCallbackRec, null, setName);
        }

        private void Register(ReplayCallbackInvoker setCallbackInvoker, CallbackDelegate setCallbackRec, CallbackDelegate setCallbackPlay = null, string setName = "")
        {
            // Unlike the void wrappers, it passes the delegate's return value through, so Invoke
            // can hand it back to the caller.
            replayCallback.Register(setCallbackInvoker,
                (ReplayCallback.UnusedParam param1, ReplayCallback.UnusedParam param2, ReplayCallback.UnusedParam param3, ReplayCallback.UnusedParam param4) =>
                {
                    return setCallbackRec();
                },
                setCallbackPlay != null ? (ReplayCallback.UnusedParam param1, ReplayCallback.UnusedParam param2, ReplayCallback.UnusedParam param3, ReplayCallback.UnusedParam param4) =>
                {
                    return setCallbackPlay();
                } : (ReplayCallbackFunc<TResult, ReplayCallback.UnusedParam, ReplayCallback.UnusedParam, ReplayCallback.UnusedParam, ReplayCallback.UnusedParam>.CallbackDelegate)null,
                true,
                setName);
        }

        public void Unregister()
        {
            replayCallback.Unregister();
        }

        public TResult Invoke()
        {
            // Returns default(TResult) during full playback or when the callback is not
            // registered.
            return replayCallback.Invoke(null, null, null, null);
        }

        public void InvokeFromPlayback()
        {
            replayCallback.InvokeFromPlayback();
        }
    }

    /// <summary>
    /// Wraps a void callback with one parameter, which uses the first generic slot; the result slot
    /// and the other slots are UnusedParam.
    /// </summary>
    public sealed class ReplayCallback<TParam1> : IReplayCallback
    {
        //
        // Delegate Definitions
        //

        public delegate void CallbackDelegate(TParam1 param1);

        //
        // Private Data
        //

        private ReplayCallbackFunc<ReplayCallback.UnusedParam, TParam1, ReplayCallback.UnusedParam, ReplayCallback.UnusedParam, ReplayCallback.UnusedParam> replayCallback = new ReplayCallbackFunc<ReplayCallback.UnusedParam, TParam1, ReplayCallback.UnusedParam, ReplayCallback.UnusedParam, ReplayCallback.UnusedParam>();

        //
        // Properties
        //

        public ReplayAsyncMethodId CallbackId => replayCallback.CallbackId;

        public string Name => replayCallback.Name;

        //
        // Public Methods
        //

        public bool IsValid()
        {
            return replayCallback.IsValid();
        }

        public void Register(ReplayCallbackInvoker setCallbackInvoker, CallbackDelegate setCallbackRec, string setName = "")
        {
            Register(setCallbackInvoker, setCallbackRec, null, setName);
        }

        /// <summary>
        /// Same adaptation as the parameterless wrapper, except that param1 is passed through to
        /// the narrow delegate.
        /// </summary>
        private void Register(ReplayCallbackInvoker setCallbackInvoker, CallbackDelegate setCallbackRec, CallbackDelegate setCallbackPlay = null, string setName = "")
        {
            replayCallback.Register(setCallbackInvoker,
                (TParam1 param1, ReplayCallback.UnusedParam param2, ReplayCallback.UnusedParam param3, ReplayCallback.UnusedParam param4) =>
                {
                    setCallbackRec(param1);
                    return null;
                },
                setCallbackPlay != null ? (TParam1 param1, ReplayCallback.UnusedParam param2, ReplayCallback.UnusedParam param3, ReplayCallback.UnusedParam param4) =>
                {
                    setCallbackPlay(param1);
                    return null;
                } : (ReplayCallbackFunc<ReplayCallback.UnusedParam, TParam1, ReplayCallback.UnusedParam, ReplayCallback.UnusedParam, ReplayCallback.UnusedParam>.CallbackDelegate)null,
                false, // should not be used since this is both playback and record
                setName);
        }

        public void Unregister()
        {
            replayCallback.Unregister();
        }

        public void Invoke(TParam1 param1)
        {
            // Only the first slot carries data; the three unused slots get null.
            replayCallback.Invoke(param1, null, null, null);
        }

        public void InvokeFromPlayback()
        {
            replayCallback.InvokeFromPlayback();
        }
    }

    /// <summary>
    /// Wraps a void callback with two parameters, placed in the first two slots of the underlying
    /// callback.
    /// </summary>
    public sealed class ReplayCallback<TParam1, TParam2> : IReplayCallback
    {
        //
        // Delegate Definitions
        //

        public delegate void CallbackDelegate(TParam1 param1, TParam2 param2);

        //
        // Private Data
        //

        private ReplayCallbackFunc<ReplayCallback.UnusedParam, TParam1, TParam2, ReplayCallback.UnusedParam, ReplayCallback.UnusedParam> replayCallback = new ReplayCallbackFunc<ReplayCallback.UnusedParam, TParam1, TParam2, ReplayCallback.UnusedParam, ReplayCallback.UnusedParam>();

        //
        // Properties
        //

        public ReplayAsyncMethodId CallbackId => replayCallback.CallbackId;

        public string Name => replayCallback.Name;

        //
        // Public Methods
        //

        public bool IsValid()
        {
            return replayCallback.IsValid();
        }

        public void Register(ReplayCallbackInvoker setCallbackInvoker, CallbackDelegate setCallbackRec, string setName = "")
        {
            Register(setCallbackInvoker, setCallbackRec, null, setName);
        }

        private void Register(ReplayCallbackInvoker setCallbackInvoker, CallbackDelegate setCallbackRec, CallbackDelegate setCallbackPlay = null, string setName = "")
        {
            replayCallback.Register(setCallbackInvoker,
                (TParam1 param1, TParam2 param2, ReplayCallback.UnusedParam param3, ReplayCallback.UnusedParam param4) =>
                {
                    setCallbackRec(param1, param2);
                    return null;
                },
                setCallbackPlay != null ? (TParam1 param1, TParam2 param2, ReplayCallback.UnusedParam param3, ReplayCallback.UnusedParam param4) =>
                {
                    setCallbackPlay(param1, param2);
                    return null;
                } : (ReplayCallbackFunc<ReplayCallback.UnusedParam, TParam1, TParam2, ReplayCallback.UnusedParam, ReplayCallback.UnusedParam>.CallbackDelegate)null,
                false, // should not be used since this is both playback and record
                setName);
        }

        public void Unregister()
        {
            replayCallback.Unregister();
        }

        public void Invoke(TParam1 param1, TParam2 param2)
        {
            // The last two slots are unused and get null.
            replayCallback.Invoke(param1, param2, null, null);
        }

        public void InvokeFromPlayback()
        {
            replayCallback.InvokeFromPlayback();
        }
    }

    /// <summary>
    /// Wraps a void callback with three parameters; only the fourth slot is UnusedParam.
    /// </summary>
    public sealed class ReplayCallback<TParam1, TParam2, TParam3> : IReplayCallback
    {
        //
        // Delegate Definitions
        //

        public delegate void CallbackDelegate(TParam1 param1, TParam2 param2, TParam3 param3);

        //
        // Private Data
        //

        private ReplayCallbackFunc<ReplayCallback.UnusedParam, TParam1, TParam2, TParam3, ReplayCallback.UnusedParam> replayCallback = new ReplayCallbackFunc<ReplayCallback.UnusedParam, TParam1, TParam2, TParam3, ReplayCallback.UnusedParam>();

        //
        // Properties
        //

        public ReplayAsyncMethodId CallbackId => replayCallback.CallbackId;

        public string Name => replayCallback.Name;

        //
        // Public Methods
        //

        public bool IsValid()
        {
            return replayCallback.IsValid();
        }

        public void Register(ReplayCallbackInvoker setCallbackInvoker, CallbackDelegate setCallbackRec, string setName = "")
        {
            Register(setCallbackInvoker, setCallbackRec, null, setName);
        }

        private void Register(ReplayCallbackInvoker setCallbackInvoker, CallbackDelegate setCallbackRec, CallbackDelegate setCallbackPlay = null, string setName = "")
        {
            replayCallback.Register(setCallbackInvoker,
                (TParam1 param1, TParam2 param2, TParam3 param3, ReplayCallback.UnusedParam param4) =>
                {
                    setCallbackRec(param1, param2, param3);
                    return null;
                },
                setCallbackPlay != null ? (TParam1 param1, TParam2 param2, TParam3 param3, ReplayCallback.UnusedParam param4) =>
                {
                    setCallbackPlay(param1, param2, param3);
                    return null;
                } : (ReplayCallbackFunc<ReplayCallback.UnusedParam, TParam1, TParam2, TParam3, ReplayCallback.UnusedParam>.CallbackDelegate)null,
                false, // should not be used since this is both playback and record
                setName);
        }

        public void Unregister()
        {
            replayCallback.Unregister();
        }

        public void Invoke(TParam1 param1, TParam2 param2, TParam3 param3)
        {
            // Only the fourth slot is unused and gets null.
            replayCallback.Invoke(param1, param2, param3, null);
        }

        public void InvokeFromPlayback()
        {
            replayCallback.InvokeFromPlayback();
        }
    }

    /// <summary>
    /// Wraps a void callback that uses all four parameter slots; only the result type is
    /// UnusedParam.
    /// </summary>
    public sealed class ReplayCallback<TParam1, TParam2, TParam3, TParam4> : IReplayCallback
    {
        //
        // Delegate Definitions
        //

        public delegate void CallbackDelegate(TParam1 param1, TParam2 param2, TParam3 param3, TParam4 param4);

        //
        // Private Data
        //

        private ReplayCallbackFunc<ReplayCallback.UnusedParam, TParam1, TParam2, TParam3, TParam4> replayCallback = new ReplayCallbackFunc<ReplayCallback.UnusedParam, TParam1, TParam2, TParam3, TParam4>();

        //
        // Properties
        //

        public ReplayAsyncMethodId CallbackId => replayCallback.CallbackId;

        public string Name => replayCallback.Name;

        //
        // Public Methods
        //

        public bool IsValid()
        {
            return replayCallback.IsValid();
        }

        public void Register(ReplayCallbackInvoker setCallbackInvoker, CallbackDelegate setCallbackRec, string setName = "")
        {
            Register(setCallbackInvoker, setCallbackRec, null, setName);
        }

        /// <summary>
        /// All four parameters pass straight through, and the null return stands in for the unused
        /// UnusedParam result.
        /// </summary>
        private void Register(ReplayCallbackInvoker setCallbackInvoker, CallbackDelegate setCallbackRec, CallbackDelegate setCallbackPlay = null, string setName = "")
        {
            replayCallback.Register(setCallbackInvoker,
                (TParam1 param1, TParam2 param2, TParam3 param3, TParam4 param4) =>
                {
                    setCallbackRec(param1, param2, param3, param4);
                    return null;
                },
                setCallbackPlay != null ? (TParam1 param1, TParam2 param2, TParam3 param3, TParam4 param4) =>
                {
                    setCallbackPlay(param1, param2, param3, param4);
                    return null;
                } : (ReplayCallbackFunc<ReplayCallback.UnusedParam, TParam1, TParam2, TParam3, TParam4>.CallbackDelegate)null,
                false, // should not be used since this is both playback and record
                setName);
        }

        public void Unregister()
        {
            replayCallback.Unregister();
        }

        public void Invoke(TParam1 param1, TParam2 param2, TParam3 param3, TParam4 param4)
        {
            // Every slot carries a real argument, and because hasResult is false the call does not
            // wait for the callback to run.
            replayCallback.Invoke(param1, param2, param3, param4);
        }

        public void InvokeFromPlayback()
        {
            replayCallback.InvokeFromPlayback();
        }
    }
}
