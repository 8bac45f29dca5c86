/*
 * Wraps System.Diagnostics.Stopwatch. Start, Stop, Reset and Restart go straight to the inner
 * stopwatch with nothing recorded. Each reading takes the real value and hands it by ref to a hook
 * that may overwrite it, so a returned time may differ from the inner stopwatch's own state.
 * ElapsedTotalSecondsNoRecPlay is the one reading that skips the hooks.
 */
using System;
using System.Diagnostics;
using System.Net.WebSockets;

namespace LansaLix.ReplaySystem.SystemTime
{
    public class Stopwatch
    {
        /// <summary>
        /// StartNew's object initializer replaces this field, so the instance created here is
        /// thrown away on that path.
        /// </summary>
        private System.Diagnostics.Stopwatch stopwatch = new System.Diagnostics.Stopwatch();
        private bool isRunningPrev = false;

        public static Stopwatch StartNew()
        {
            return new Stopwatch
            {
                stopwatch = System.Diagnostics.Stopwatch.StartNew(),
            };
        }

        public void Reset()
        {
            stopwatch.Reset();
        }

        public void Restart()
        {
            stopwatch.Restart();
        }

        public void Start()
        {
            stopwatch.Start();
        }

        public void Stop()
        {
            stopwatch.Stop();
        }

        public TimeSpan Elapsed
        {
            get
            {
                TimeSpan elapsedTimeSpan = stopwatch.Elapsed;
                ReplayHelper.Replay.RecPlayStopwatchTimeSpan(ref elapsedTimeSpan);
                return elapsedTimeSpan;
            }
        }
        public long ElapsedMilliseconds
        {
            get
            {
                // ElapsedMilliseconds, ElapsedTicks and GetTimestamp all use the same long hook,
                // so values in different units travel through one path.
                long elapsedMilliseconds = stopwatch.ElapsedMilliseconds;
                ReplayHelper.Replay.RecPlayStopwatchTime(ref elapsedMilliseconds);
                return elapsedMilliseconds;
            }
        }

        public long ElapsedTicks
        {
            get
            {
                long elapsedTicks = stopwatch.ElapsedTicks;
                ReplayHelper.Replay.RecPlayStopwatchTime(ref elapsedTicks);
                return elapsedTicks;
            }
        }

        public bool IsRunning
        {
            get
            {
                bool isRunning = stopwatch.IsRunning;
                // isRunningPrev is per instance, so each stopwatch keeps its own previous value
                // for the hook.
                ReplayHelper.Replay.RecPlayStopwatchIsRunning(ref isRunning, ref isRunningPrev);
                return isRunning;
            }
        }

        public static long GetTimestamp()
        {
            // Despite the variable name, this is the high-resolution tick count from
            // Stopwatch.GetTimestamp, not Unix time.
            long unixTime = System.Diagnostics.Stopwatch.GetTimestamp();
            ReplayHelper.Replay.RecPlayStopwatchTime(ref unixTime);
            return unixTime;
        }

        // only use for Time.deltaTime
        public float ElapsedTotalSecondsFloat
        {
            get
            {
                // The value becomes a float before the hook, so what the hook sees and returns has
                // only float precision.
                float elapsedTime = (float)this.stopwatch.Elapsed.TotalSeconds;
                ReplayHelper.Replay.RecPlayStopwatchTimeFloat(ref elapsedTime);
                return elapsedTime;
            }
        }

        // only use for Unity Time.realtimeSinceStartup* or Time.time* as backup to regular one for release builds
        public double ElapsedTotalSecondsNoRecPlay
        {
            get
            {
                return stopwatch.Elapsed.TotalSeconds;
            }
        }
    }
}
