/*
 * Tracks the main thread and the Unity synchronization context, and manages temporary context
 * swaps. Context installs a context in its constructor and restores the previous one on Dispose,
 * so it is meant for use blocks. The CallExternalLib helpers run a callback under
 * OutsideReplayContext, log and swallow exceptions, and skip the call entirely during full replay
 * playback. SetMainThread and SetUnityContext must run first, on the thread concerned. Until then
 * MainThreadId is -1, which matches no thread, and UnityContext is null.
 */
using System;
using System.Threading;
using LansaLix.ReplaySystem;

namespace LansaLix {
    ///////////////////////////////////////////////////
    public static class ThreadUtil {
        public static int MainThreadId { get; private set; } = -1; 
        public static void SetMainThread() {
            MainThreadId = Thread.CurrentThread.ManagedThreadId;
        }

        public static bool IsCurrentlyInMainThread() {
            return MainThreadId == Thread.CurrentThread.ManagedThreadId;
        }

        public static ArtemisSynchronizationContext ArtemisContext { get; } = new ArtemisSynchronizationContext();

        public struct Context : IDisposable {
            public Context(SynchronizationContext setContextNew) {
                contextOld = SynchronizationContext.Current;
                contextNew = setContextNew;
                SynchronizationContext.SetSynchronizationContext(contextNew);
            }

            public void Dispose() {
                // The assert fires if a nested Context was not disposed first; the previous
                // context is restored anyway.
                Log.Assert(LogGroups.Engine, SynchronizationContext.Current == contextNew, GetCurrentSynchronizationContextName());
                SynchronizationContext.SetSynchronizationContext(contextOld);
            }

            private SynchronizationContext contextOld;
            private SynchronizationContext contextNew;
        }

        public static T CallExternalLibFunc<T>(Func<T> apiFn, T emptyResult) {
            // During full playback the callback is skipped and emptyResult is returned, so
            // external calls are not repeated.
            if (ReplayHelper.Replay.IsPlayingFull()) {
                return emptyResult;
            }

            // While the callback runs, its awaits capture OutsideReplayContext. If SetUnityContext
            // was never called, that context is null.
            using (new Context(OutsideReplayContext)) {
                try {
                    return apiFn();
                }
                catch (Exception exception) {
                    Log.Error(LogGroups.Engine, $"{exception}");
                    return emptyResult;
                }
            }
        }

        public static void CallExternalLib(Action apiFn) {
            if (ReplayHelper.Replay.IsPlayingFull()) {
                return;
            }

            using (new Context(OutsideReplayContext)) {
                try {
                    apiFn();
                }
                catch (Exception exception) {
                    Log.Error(LogGroups.Engine, $"{exception}");
                }
            }
        }

        public static SynchronizationContext UnityContext { get; private set; }
        /// <summary>
        /// Same object as UnityContext; it is null until SetUnityContext runs.
        /// </summary>
        public static SynchronizationContext OutsideReplayContext { get { return UnityContext; } }

        public static void SetUnityContext() {
            UnityContext = SynchronizationContext.Current;
        }

        public static string GetCurrentSynchronizationContextName() {
            return SynchronizationContext.Current?.GetType().FullName ?? "Null";
        }

        public static void InvokeContinuationActions() {
            ArtemisContext.InvokeContinuationActions();
        }
    }
}
