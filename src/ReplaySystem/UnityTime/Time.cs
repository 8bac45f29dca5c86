/*
 * Mirrors UnityEngine.Time so that time readings used by game logic go through replay hooks. Most
 * time getters read Unity's value and pass it by ref to their own hook, often with a private
 * static Prev field that persists across calls. Settable values such as timeScale, fixedDeltaTime
 * and the capture and maximum settings, and the frame counters, go straight to Unity without a
 * hook. The yield instructions at the end measure their waits with these wrapped clocks, and
 * WaitForTaskDone turns an awaited task into a coroutine wait.
 */
using System.Threading.Tasks;
using UnityEngine;

namespace LansaLix.ReplaySystem.UnityTime
{
    public static class Time
    {
        public static float deltaTime
        {
            get
            {
                // deltaTimePrev is passed along with the reading and stays 0 until the hook
                // changes it.
                float dt = UnityEngine.Time.deltaTime;
                ReplayHelper.Replay.RecPlayUnityDeltaTime(ref dt, ref deltaTimePrev);
                return dt;
            }
        }
        private static float deltaTimePrev = 0;

        // needed only for failsafe where we can use Unity Time based calc if SystemTime was stepped due to user's computer clock adjustment - non-perfect precision but better for matching up server and client overall logic
        public static double realtimeSinceStartupAsDouble
        {
            get
            {
                // The double and float realtime readings use separate hooks and keep no previous
                // value, unlike the frame-time getters.
                double time = UnityEngine.Time.realtimeSinceStartupAsDouble;
                ReplayHelper.Replay.RecPlayUnityRealtimeSinceStartupAsDouble(ref time);
                return time;
            }
        }

        // needed only for failsafe where we can use Unity Time based calc if SystemTime was stepped due to user's computer clock adjustment - non-perfect precision but better for matching up netcode timeouts
        public static float realtimeSinceStartup
        {
            get
            {
                float time = UnityEngine.Time.realtimeSinceStartup;
                ReplayHelper.Replay.RecPlayUnityRealtimeSinceStartup(ref time);
                return time;
            }
        }

        /// <summary>
        /// The getter and setter reach Unity directly, so capture settings are never recorded.
        /// </summary>
        public static float captureDeltaTime
        {
            get
            {
                return UnityEngine.Time.captureDeltaTime;
            }

            set
            {
                UnityEngine.Time.captureDeltaTime = value;
            }
        }
        /// <summary>
        /// Frame counters are returned unrecorded, so they always report the running session's own
        /// counts.
        /// </summary>
        public static int renderedFrameCount
        {
            get
            {
                return UnityEngine.Time.renderedFrameCount;
            }
        }
        public static int frameCount
        {
            get
            {
                return UnityEngine.Time.frameCount;
            }
        }

        /// <summary>
        /// Writes take effect in Unity right away; scaled readings such as time and deltaTime still
        /// pass through their hooks, which may replace them.
        /// </summary>
        public static float timeScale
        {
            get
            {
                return UnityEngine.Time.timeScale;
            }

            set
            {
                UnityEngine.Time.timeScale = value;
            }
        }
        public static float maximumParticleDeltaTime
        {
            get
            {
                return UnityEngine.Time.maximumParticleDeltaTime;
            }
            set
            {
                UnityEngine.Time.maximumParticleDeltaTime = value;
            }
        }
        public static float maximumDeltaTime
        {
            get
            {
                return UnityEngine.Time.maximumDeltaTime;
            }

            set
            {
                UnityEngine.Time.maximumDeltaTime = value;
            }
        }
        public static float fixedDeltaTime
        {
            get
            {
                return UnityEngine.Time.fixedDeltaTime;
            }

            set
            {
                UnityEngine.Time.fixedDeltaTime = value;
            }
        }
        /// <summary>
        /// This getter has its own smoothDeltaTimePrev, separate from deltaTimePrev.
        /// </summary>
        public static float smoothDeltaTime
        {
            get
            {
                float dt = UnityEngine.Time.smoothDeltaTime;
                ReplayHelper.Replay.RecPlayUnitySmoothDeltaTime(ref dt, ref smoothDeltaTimePrev);
                return dt;
            }
        }
        private static float smoothDeltaTimePrev = 0;

        public static int captureFramerate
        {
            get
            {
                return UnityEngine.Time.captureFramerate;
            }

            set
            {
                UnityEngine.Time.captureFramerate = value;
            }
        }

        public static float fixedUnscaledDeltaTime
        {
            get
            {
                float time = UnityEngine.Time.fixedUnscaledDeltaTime;
                ReplayHelper.Replay.RecPlayUnityFixedUnscaledDeltaTime(ref time, ref fixedUnscaledDeltaTimePrev);
                return time;
            }
        }
        private static float fixedUnscaledDeltaTimePrev = 0;

        /// <summary>
        /// This getter has its own hook and unscaledDeltaTimePrev, so it is tracked apart from
        /// deltaTime.
        /// </summary>
        public static float unscaledDeltaTime
        {
            get
            {
                float dt = UnityEngine.Time.unscaledDeltaTime;
                ReplayHelper.Replay.RecPlayUnityUnscaledDeltaTime(ref dt, ref unscaledDeltaTimePrev);
                return dt;
            }
        }
        private static float unscaledDeltaTimePrev = 0;

        /// <summary>
        /// This is not recorded; it reports Unity's live state.
        /// </summary>
        public static bool inFixedTimeStep
        {
            get
            {
                return UnityEngine.Time.inFixedTimeStep;
            }
        }

        /// <summary>
        /// Double and float versions of the same clock have separate hooks and private Prev fields,
        /// so reading one never touches the other's Prev value.
        /// </summary>
        public static double fixedUnscaledTimeAsDouble
        {
            get
            {
                double time = UnityEngine.Time.fixedUnscaledTimeAsDouble;
                ReplayHelper.Replay.RecPlayUnityFixedUnscaledTimeAsDouble(ref time, ref fixedUnscaledTimeAsDoublePrev);
                return time;
            }
        }
        private static double fixedUnscaledTimeAsDoublePrev = 0;

        public static float fixedUnscaledTime
        {
            get
            {
                float time = UnityEngine.Time.fixedUnscaledTime;
                ReplayHelper.Replay.RecPlayUnityFixedUnscaledTime(ref time, ref fixedUnscaledTimePrev);
                return time;
            }
        }
        private static float fixedUnscaledTimePrev = 0;

        public static double unscaledTimeAsDouble
        {
            get
            {
                double time = UnityEngine.Time.unscaledTimeAsDouble;
                ReplayHelper.Replay.RecPlayUnityUnscaledTimeAsDouble(ref time, ref unscaledTimeAsDoublePrev);
                return time;
            }
        }
        private static double unscaledTimeAsDoublePrev = 0;

        public static float unscaledTime
        {
            get
            {
                float time = UnityEngine.Time.unscaledTime;
                ReplayHelper.Replay.RecPlayUnityUnscaledTime(ref time, ref unscaledTimePrev);
                return time;
            }
        }
        private static float unscaledTimePrev = 0;

        public static double fixedTimeAsDouble
        {
            get
            {
                double time = UnityEngine.Time.fixedTimeAsDouble;
                ReplayHelper.Replay.RecPlayUnityFixedTimeAsDouble(ref time, ref fixedTimeAsDoublePrev);
                return time;
            }
        }
        private static double fixedTimeAsDoublePrev = 0;

        public static float fixedTime
        {
            get
            {
                float time = UnityEngine.Time.fixedTime;
                ReplayHelper.Replay.RecPlayUnityFixedTime(ref time, ref fixedTimePrev);
                return time;
            }
        }
        private static float fixedTimePrev = 0;

        public static double timeSinceLevelLoadAsDouble
        {
            get
            {
                double timeSinceLevelLoad = UnityEngine.Time.timeSinceLevelLoadAsDouble;
                ReplayHelper.Replay.RecPlayUnityTimeSinceLevelLoadAsDouble(ref timeSinceLevelLoad, ref timeSinceLevelLoadAsDoublePrev);
                return timeSinceLevelLoad;
            }
        }
        private static double timeSinceLevelLoadAsDoublePrev = 0;

        public static float timeSinceLevelLoad
        {
            get
            {
                float timeSinceLevelLoad = UnityEngine.Time.timeSinceLevelLoad;
                ReplayHelper.Replay.RecPlayUnityTimeSinceLevelLoad(ref timeSinceLevelLoad, ref timeSinceLevelLoadPrev);
                return timeSinceLevelLoad;
            }
        }
        private static float timeSinceLevelLoadPrev = 0;

        public static double timeAsDouble
        {
            get
            {
                double time = UnityEngine.Time.timeAsDouble;
                ReplayHelper.Replay.RecPlayUnityTimeAsDouble(ref time, ref timeAsDoublePrev);
                return time;
            }
        }
        private static double timeAsDoublePrev = 0;

        public static float time
        {
            get
            {
                float time = UnityEngine.Time.time;
                ReplayHelper.Replay.RecPlayUnityTime(ref time, ref timePrev);
                return time;
            }
        }
        private static float timePrev = 0;
    }

    public sealed class WaitForSeconds : CustomYieldInstruction
    {
        private float timeDone;

        public WaitForSeconds(float durationSecs)
        {
            // Inside this namespace, Time resolves to the wrapped class above, not
            // UnityEngine.Time, so the deadline uses the hooked scaled clock; e.g. a 2-second wait
            // started at time 10 ends on the first check where time reaches 12.
            this.timeDone = Time.time + durationSecs;
        }

        public override bool keepWaiting
        {
            get
            {
                // Each check reads Time.time, so each check calls its replay hook once.
                return Time.time < timeDone;
            }
        }
    }

    public sealed class WaitForSecondsRealtime : CustomYieldInstruction
    {
        private float timeDone;

        public WaitForSecondsRealtime(float durationSecs)
        {
            // This uses the same deadline scheme on the unscaled realtime clock. The deadline is a
            // float, so precision drops with uptime: between about 65536 and 131072 seconds,
            // values step by about 0.008 seconds.
            this.timeDone = Time.realtimeSinceStartup + durationSecs;
        }

        public override bool keepWaiting
        {
            get
            {
                return Time.realtimeSinceStartup < timeDone;
            }
        }
    }

    public sealed class WaitForTaskDone : CustomYieldInstruction
    {
        private Task task;
        /// <summary>
        /// AwaitTask sets this when the await ends, and keepWaiting reads it; nothing resets it, so
        /// each instance waits only once.
        /// </summary>
        private bool isDone;

        public WaitForTaskDone(Task setTask)
        {
            this.task = setTask;
            this.isDone = false;
            // The returned Task is not awaited, so the wait begins during construction and
            // keepWaiting turns false once AwaitTask finishes.
            AwaitTask();
        }

        private async Task AwaitTask()
        {
            try
            {
                await task.RecPlayAwait(5000);
            }
            catch (System.Exception e)
            {
                Log.Error(LogGroups.Replay, $"Awaited task failed: {e}");
            }
            // If the await throws, the exception is logged and the coroutine still stops waiting.
            this.isDone = true;
        }

        public override bool keepWaiting
        {
            get
            {
                return !isDone;
            }
        }
    }
}
