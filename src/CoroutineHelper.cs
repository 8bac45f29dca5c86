/*
 * Coroutine helpers that wait for a duration, a condition or a number of frames. Per call, a flag
 * chooses between the replay system's time sources and Unity's own.
 */
using System;
using System.Collections;
using LansaLix.ReplaySystem;
using UnityEngine;

namespace LansaLix
{
    public static class CoroutineHelper 
    {
        /// <summary>
        /// Stops at whichever comes first: the predicate returning true, which is checked before
        /// each frame's yield, or accumulated frame time reaching time. A predicate that is already
        /// true ends it without yielding. A time of zero or less ends it at once without calling
        /// the predicate. Example: time 0.05 with 0.02 s frames gives t = 0.02, 0.04, 0.06, which
        /// is three frames.
        /// </summary>
        public static IEnumerator WaitForSecondsOrCondition(float time, Func<bool> predicate, bool recordInReplay = true)
        {
            if (time > 0.0f)
            {
                float t = 0f;
                while (t < time)
                {
                    if (predicate())
                    {
                        break;
                    }
                    yield return null;

                    var deltaTime = recordInReplay ? ReplaySystem.UnityTime.Time.deltaTime : UnityEngine.Time.deltaTime;
                    t += deltaTime;
                }
            }
        }

        public static IEnumerator WaitForSeconds(float time, bool recordInReplay = true)
        {
            // guard against 0 sec wait
            if (time > 0.0f)
            {
                // use replay object if in replay and recording settings
                if (recordInReplay)
                {
                    yield return new ReplaySystem.UnityTime.WaitForSeconds(time);
                }
                else
                {
                    yield return new UnityEngine.WaitForSeconds(time);
                }
            }
        }

        /// <summary>
        /// There is no guard on time here. action receives 0 twice (once before the loop, once on
        /// the first pass) and 1 at the end. With time 1 and 0.25 s frames, it receives 0, 0, 0.25,
        /// 0.5, 0.75, 1. With time zero or less, it receives 0 and then 1 without any yield.
        /// </summary>
        public static IEnumerator WaitForSeconds(float time, Action<float> action , bool recordInReplay = true)
        {
            action?.Invoke(0);
            float t = 0;
            while (t < time)
            {
                action?.Invoke(Mathf.Clamp01(t / time));
                yield return null;
                var deltaTime = recordInReplay ? ReplaySystem.UnityTime.Time.deltaTime : UnityEngine.Time.deltaTime;
                t += deltaTime;
            }
            action?.Invoke(1);
        }

        public static IEnumerator WaitForSecondsRealtime(float time, bool recordInReplay = true)
        {
            // guard against 0 sec wait
            if (time > 0.0f)
            {
                if (recordInReplay)
                {
                    yield return new ReplaySystem.UnityTime.WaitForSecondsRealtime(time);
                }
                else
                {
                    yield return new UnityEngine.WaitForSecondsRealtime(time);
                }
            }
        }

        public static IEnumerator WaitUntil(Func<bool> predicate)
        {
            // Checking first avoids yielding a WaitUntil when the condition already holds.
            if (!predicate())
            {
                yield return new WaitUntil(predicate);
            }
        }

        /// <summary>
        /// Yields exactly numFrames times; zero or a negative count yields nothing.
        /// </summary>
        public static IEnumerator WaitNumFrames(int numFrames)
        {
            while (numFrames > 0)
            {
                yield return null;
                numFrames--;
            }
        }
    }
}
