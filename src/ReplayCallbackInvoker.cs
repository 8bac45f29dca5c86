/*
 * Routes queued callbacks through the replay system so they run on the main thread in a recorded
 * order. While recording or running live, Add queues each callback with its id, and Invoke drains
 * the queue, passing every id to the replay before running its action. During full playback the
 * queue stays empty. Invoke instead reads ids from the replay until Invalid, looks each one up
 * among callbacks registered by InstId and calls InvokeFromPlayback. Registration and lookup share
 * one lock.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace LansaLix
{

    public sealed class ReplayCallbackInvoker
    {
        public sealed class PendingCallback {
            public readonly ReplaySystem.ReplayAsyncMethodId asyncMethodId;
            /// <summary>
            /// Invoke runs this only after the id has been passed to the replay.
            /// </summary>
            public readonly Action recordParamsAndInvoke;

            public PendingCallback(ReplaySystem.ReplayAsyncMethodId asyncMethodId, Action recordParamsAndInvoke) {
                this.asyncMethodId = asyncMethodId;
                this.recordParamsAndInvoke = recordParamsAndInvoke;
            }
        }

        /// <summary>
        /// Keyed by CallbackId.InstId, so two callbacks with the same InstId cannot both be
        /// registered.
        /// </summary>
        private Dictionary<int, ReplaySystem.IReplayCallback> _registeredCallbacks = new Dictionary<int, ReplaySystem.IReplayCallback>();
        private readonly object _threadLock = new object();

        /// <summary>
        /// Enqueue and TryDequeue on this list give first-in, first-out order, so callbacks run in
        /// the order Add received them.
        /// </summary>
        private SyncContextList<PendingCallback> _pendingCallbacks = new SyncContextList<PendingCallback>();

        public void Register(ReplaySystem.IReplayCallback callback) {
            // Need to keep a lock on this class for external input sources like Input System which invokes callbacks on a
            // separate thread.
            lock (_threadLock) {
                LogThreadSafe.Assert(LogGroups.Engine, ThreadUtil.IsCurrentlyInMainThread());

                LogThreadSafe.Assert(LogGroups.Engine, callback.IsValid());
                LogThreadSafe.Assert(LogGroups.Engine, callback.CallbackId.Type == ReplaySystem.ReplayAsyncMethodType.Callback);
                LogThreadSafe.Assert(LogGroups.Engine, !_registeredCallbacks.ContainsKey(callback.CallbackId.InstId));

                // Indexer assignment means a duplicate that slips past the assert overwrites the
                // earlier entry instead of throwing.
                _registeredCallbacks[callback.CallbackId.InstId] = callback;
            }
        }

        public void Unregister(ReplaySystem.IReplayCallback callback) {
            // Need to keep a lock on this class for external input sources like Input System which invokes callbacks on a
            // separate thread.
            lock (_threadLock) {
                LogThreadSafe.Assert(LogGroups.Engine, ThreadUtil.IsCurrentlyInMainThread());

                LogThreadSafe.Assert(LogGroups.Engine, callback.IsValid());
                LogThreadSafe.Assert(LogGroups.Engine, _registeredCallbacks.ContainsKey(callback.CallbackId.InstId));

                // Removing a missing key returns false without throwing, so only the assert
                // reports an unknown callback.
                _registeredCallbacks.Remove(callback.CallbackId.InstId);
            }
        }

        public void Add(ReplaySystem.ReplayAsyncMethodId asyncMethodId, Action callback) {
            // Only valid outside full playback, because playback takes callbacks from the replay
            // instead of this queue.
            LogThreadSafe.Assert(LogGroups.Replay, !ReplaySystem.ReplayHelper.Replay.IsPlayingFull());
            _pendingCallbacks.Enqueue(new PendingCallback(asyncMethodId, callback));
        }

        public void Invoke() {
            LogThreadSafe.Assert(LogGroups.Engine, ThreadUtil.IsCurrentlyInMainThread());

            if (!ReplaySystem.ReplayHelper.Replay.IsPlayingFull()) {
                while (_pendingCallbacks.TryDequeue(out PendingCallback callback)) {
                    ReplaySystem.ReplayAsyncMethodId asyncMethodId = callback.asyncMethodId;
                    // The id is recorded before the callback runs, matching the read-then-invoke
                    // order of the playback branch.
                    ReplaySystem.ReplayHelper.Replay.RecPlayReplayCallbackToInvoke(ref asyncMethodId);
                    callback.recordParamsAndInvoke();
                }
            } else {
                LogThreadSafe.Assert(LogGroups.Replay, _pendingCallbacks.Count == 0);

                while (true) {
                    ReplaySystem.ReplayAsyncMethodId asyncMethodId = ReplaySystem.ReplayAsyncMethodId.Invalid;
                    ReplaySystem.ReplayHelper.Replay.RecPlayReplayCallbackToInvoke(ref asyncMethodId);
                    // Invalid marks the end of this invoker's ids for the call; any other id names
                    // a registered callback.
                    if (asyncMethodId == ReplaySystem.ReplayAsyncMethodId.Invalid) {
                        break;
                    }

                    ReplaySystem.IReplayCallback callback = FindCallback(asyncMethodId);
                    if (callback == null) {
                        // A missing callback is reported and skipped, and reading continues with
                        // the next replayed id.
                        ReplaySystem.ReplayHelper.Replay.ReplayAssert(false, $"ReplayCallbackInvoker.TryDequeueNextAwaitTaskToInvoke: RunningAwaitTask wasn't found with id {asyncMethodId}");
                        continue;
                    }

                    callback.InvokeFromPlayback();
                }
            }
        }

        private ReplaySystem.IReplayCallback FindCallback(ReplaySystem.ReplayAsyncMethodId asyncMethodId) {
            LogThreadSafe.Assert(LogGroups.Engine, ThreadUtil.IsCurrentlyInMainThread());
            // Only Callback-type ids are looked up, since Register accepts no other type.
            LogThreadSafe.Assert(LogGroups.Engine, asyncMethodId.Type == ReplaySystem.ReplayAsyncMethodType.Callback);
            lock (_threadLock) {
                if (_registeredCallbacks.TryGetValue(asyncMethodId.InstId, out ReplaySystem.IReplayCallback callback)) {
                    return callback;
                }
            }
            return null;
        }

        public string Dump() {
            var sb = new StringBuilder();

            sb.AppendLine("Dump ReplayCallbackInvoker:");
            foreach(ReplaySystem.IReplayCallback callback in _registeredCallbacks.Values) {
                sb.AppendLine($"  {callback.Name}");
            }

            return sb.ToString();
        }
    }
}
