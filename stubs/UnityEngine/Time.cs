// Stand-in for Unity's UnityEngine.Time (the engine can't be had here): the frame loop (EngineLoop) advances it
// once a frame.
using System.Diagnostics;

namespace UnityEngine
{
    public class Time
    {
        private static readonly Stopwatch s_Clock = Stopwatch.StartNew();
        private static double s_LastFrameRealtime = -1;
        private static float s_TimeScale = 1f;
        private static float s_FrameDeltaTime;
        private static float s_FrameTime;
        private static bool s_InFixedStep;
        private static float s_SceneLoadTime;

        public static int frameCount { get; private set; }
        public static int renderedFrameCount => frameCount;
        public static float time => s_InFixedStep ? fixedTime : s_FrameTime;
        /// <summary>
        /// timeAsDouble, unscaledTimeAsDouble, fixedTimeAsDouble, fixedUnscaledTimeAsDouble and
        /// timeSinceLevelLoadAsDouble are widened from the float values here. In Unity they carry
        /// more precision than their float versions.
        /// </summary>
        public static double timeAsDouble => time;
        public static float deltaTime => s_InFixedStep ? fixedDeltaTime : s_FrameDeltaTime;
        public static float unscaledTime { get; private set; }
        public static double unscaledTimeAsDouble => unscaledTime;
        public static float unscaledDeltaTime { get; private set; }
        public static float smoothDeltaTime { get; private set; }
        public static float fixedTime { get; private set; }
        public static double fixedTimeAsDouble => fixedTime;
        public static float fixedUnscaledTime { get; private set; }
        public static double fixedUnscaledTimeAsDouble => fixedUnscaledTime;
        public static float fixedUnscaledDeltaTime => fixedDeltaTime;
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float maximumDeltaTime { get; set; } = 0.3333333f;
        public static float maximumParticleDeltaTime { get; set; } = 0.03f;
        /// <summary>
        /// captureFramerate and captureDeltaTime are independent here, and BeginFrame gives
        /// captureDeltaTime priority. In Unity, setting captureFramerate also sets captureDeltaTime
        /// to 1 / captureFramerate.
        /// </summary>
        public static int captureFramerate { get; set; }
        public static float captureDeltaTime { get; set; }
        public static bool inFixedTimeStep => s_InFixedStep;
        public static float realtimeSinceStartup => (float)s_Clock.Elapsed.TotalSeconds;
        public static double realtimeSinceStartupAsDouble => s_Clock.Elapsed.TotalSeconds;
        public static float timeSinceLevelLoad => s_FrameTime - s_SceneLoadTime;
        public static double timeSinceLevelLoadAsDouble => timeSinceLevelLoad;

        public static float timeScale
        {
            get => s_TimeScale;
            set => s_TimeScale = value < 0f ? 0f : value;
        }

        internal static void BeginFrame(float unscaledDelta)
        {
            double now = s_Clock.Elapsed.TotalSeconds;
            if (unscaledDelta < 0f)
            {
                if (captureDeltaTime > 0f) unscaledDelta = captureDeltaTime;
                else if (captureFramerate > 0) unscaledDelta = 1f / captureFramerate;
                else unscaledDelta = s_LastFrameRealtime < 0 ? fixedDeltaTime : (float)(now - s_LastFrameRealtime);
            }
            s_LastFrameRealtime = now;
            frameCount++;
            unscaledDeltaTime = unscaledDelta;
            unscaledTime += unscaledDelta;
            s_FrameDeltaTime = Mathf.Min(unscaledDelta, maximumDeltaTime) * s_TimeScale;
            s_FrameTime += s_FrameDeltaTime;
            smoothDeltaTime = smoothDeltaTime == 0f ? s_FrameDeltaTime : Mathf.Lerp(smoothDeltaTime, s_FrameDeltaTime, 0.2f);
        }

        internal static void BeginFixedStep()
        {
            s_InFixedStep = true;
            fixedTime += fixedDeltaTime;
            fixedUnscaledTime += fixedDeltaTime;
        }

        internal static void EndFixedSteps() => s_InFixedStep = false;

        internal static void OnSceneLoaded() => s_SceneLoadTime = s_FrameTime;

        internal static void Reset()
        {
            frameCount = 0;
            s_FrameTime = 0f;
            s_FrameDeltaTime = 0f;
            unscaledTime = 0f;
            unscaledDeltaTime = 0f;
            smoothDeltaTime = 0f;
            fixedTime = 0f;
            fixedUnscaledTime = 0f;
            s_TimeScale = 1f;
            s_LastFrameRealtime = -1;
            s_InFixedStep = false;
            s_SceneLoadTime = 0f;
        }
    }
}
