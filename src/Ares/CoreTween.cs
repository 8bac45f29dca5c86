/*
 * Holds a duration-based tween timer and a library of easing curves that turn linear progress into
 * eased progress. The Update overloads advance the elapsed time, turn it into a progress fraction
 * t clamped to [0,1], and pass it to the matching static Interpolate overload. Interpolate runs t
 * through an EasingFunc or a normalised AnimationCurve and blends start toward end. This works for
 * floats, Unity vectors and FixedPointy Fix types. The only state is elapsed time against
 * duration, so a Reset or the constructor must come before a run of Update calls, and IsCompleted
 * and the percent getters read the same pair.
 */
using System.Runtime.CompilerServices;
using FixedPointy;
using UnityEngine;

namespace LansaLix.Ares {
    /// <summary>
    /// Mutable struct: calling Update or Reset on a copy, such as one returned from a property,
    /// advances only that copy, so keep it in a field or local and update it in place.
    /// </summary>
    public struct CoreTween {
        // ReSharper disable once InconsistentNaming
        public const float HALF_PI = (float)System.Math.PI * 0.5f;

        /// <summary>
        /// Grows only through Update and returns to zero in the constructor and Reset; it may
        /// exceed mDurationSec, and a negative delta lowers it.
        /// </summary>
        public float mElapsedSec;
        /// <summary>
        /// Kept at least 0.001 when set by the constructor or Reset, so the elapsed/duration
        /// divisions stay finite.
        /// </summary>
        public float mDurationSec;

        /// <summary>
        /// Maps progress t in [0,1] to eased progress; curves here give 0 at t=0 and 1 at t=1, but
        /// Back, Elastic and Bounce can leave [0,1] in between.
        /// </summary>
        public delegate float EasingFunc(float normalizedTimeSec);

        public CoreTween(float durationSec) {
            mElapsedSec = 0.0f;
            // For example, CoreTween(0) gets a 0.001 s duration, so the first Update with a delta
            // of 0.001 s or more completes it.
            mDurationSec = Mathf.Max(durationSec, 0.001f);
        }
        
        public static float Interpolate(EasingFunc easingFunc, float start, float end, float t) {
            // The eased value is not clamped, so overshooting curves go past start or end; e.g.
            // start 10, end 20, t 0.5 with QuadraticEaseIn gives 10 + 10 * 0.25 = 12.5.
            return start + (end - start) * easingFunc(t);
        }

        public static Vector2 Interpolate(EasingFunc easingFunc, Vector2 start, Vector2 end, float t) {
            // The vector overloads ease each component on its own with the same t, so every axis
            // follows the same curve shape.
            return new Vector2(Interpolate(easingFunc, start.x, end.x, t), Interpolate(easingFunc, start.y, end.y, t));
        }

        public static Vector3 Interpolate(EasingFunc easingFunc, Vector3 start, Vector3 end, float t) {
            return new Vector3(Interpolate(easingFunc, start.x, end.x, t), Interpolate(easingFunc, start.y, end.y, t), Interpolate(easingFunc, start.z, end.z, t));
        }

        public static Fix Interpolate(EasingFunc easingFunc, Fix start, Fix end, float t) {
            // Only the eased float is converted to Fix, and the blend itself is then done in fixed
            // point.
            return start + ((end - start) * easingFunc(t).ToFix());
        }

        public static FixVec2 Interpolate(EasingFunc easingFunc, FixVec2 start, FixVec2 end, float t) {
            return new FixVec2(Interpolate(easingFunc, start.X, end.X, t), Interpolate(easingFunc, start.Y, end.Y, t));
        }

        public static FixVec3 Interpolate(EasingFunc easingFunc, FixVec3 start, FixVec3 end, float t) {
            return new FixVec3(Interpolate(easingFunc, start.X, end.X, t), Interpolate(easingFunc, start.Y, end.Y, t), Interpolate(easingFunc, start.Z, end.Z, t));
        }

        public static float Interpolate(AnimationCurve curve, float start, float end, float t) {
            // The first key must be near (0,0) and the last near (1,1) under Mathf.Approximately;
            // a rejected curve logs and returns 0.0f, not start.
            if (!IsAnimationCurveNormalised(curve)) {
                Log.Error(LogGroups.Engine, "[CoreTween] Curve is not normalised. Curve must start at (0,0) and end at (1,1)");
                return 0.0f;
            }
            return start + (end - start) * curve.Evaluate(t);
        }
        
        public void Reset(float durationSec) {
            mElapsedSec = 0.0f;
            mDurationSec = Mathf.Max(durationSec, 0.001f);
        }

        public bool IsCompleted() {
            return mElapsedSec >= mDurationSec;
        }

        public float GetPercentCompleted() {
            return Mathf.Clamp(mElapsedSec / mDurationSec, 0.0f, 1.0f);
        }

        public float GetPercentRemaining() {
            return 1.0f - Mathf.Clamp(mElapsedSec / mDurationSec, 0.0f, 1.0f);
        }

        /// <summary>
        /// Each Update overload adds the delta, clamps t and blends; e.g. duration 0.5, elapsed
        /// 0.25 gives t 0.5. Once complete, every call keeps returning the t=1 value.
        /// </summary>
        public float Update(EasingFunc easingFunc, float start, float end, float deltaTimeSec) {
            mElapsedSec += deltaTimeSec;
            float t = Mathf.Clamp(mElapsedSec / mDurationSec, 0.0f, 1.0f);
            return Interpolate(easingFunc, start, end, t);
        }
        
        public Vector2 Update(EasingFunc easingFunc, Vector2 start, Vector2 end, float deltaTimeSec) {
            mElapsedSec += deltaTimeSec;
            float t = Mathf.Clamp(mElapsedSec / mDurationSec, 0.0f, 1.0f);
            return Interpolate(easingFunc, start, end, t);
        }

        public Vector3 Update(EasingFunc easingFunc, Vector3 start, Vector3 end, float deltaTimeSec) {
            mElapsedSec += deltaTimeSec;
            float t = Mathf.Clamp(mElapsedSec / mDurationSec, 0.0f, 1.0f);
            return Interpolate(easingFunc, start, end, t);
        }
        
        public Fix Update(EasingFunc easingFunc, Fix start, Fix end, float deltaTimeSec) {
            mElapsedSec += deltaTimeSec;
            float t = Mathf.Clamp(mElapsedSec / mDurationSec, 0.0f, 1.0f);
            return Interpolate(easingFunc, start, end, t);
        }

        public FixVec2 Update(EasingFunc easingFunc, FixVec2 start, FixVec2 end, float deltaTimeSec) {
            mElapsedSec += deltaTimeSec;
            float t = Mathf.Clamp(mElapsedSec / mDurationSec, 0.0f, 1.0f);
            return Interpolate(easingFunc, start, end, t);
        }

        public FixVec3 Update(EasingFunc easingFunc, FixVec3 start, FixVec3 end, float deltaTimeSec) {
            mElapsedSec += deltaTimeSec;
            float t = Mathf.Clamp(mElapsedSec / mDurationSec, 0.0f, 1.0f);
            return Interpolate(easingFunc, start, end, t);
        }

        /// <summary>
        /// Elapsed time still advances when the curve is rejected, and the error is logged again on
        /// every call.
        /// </summary>
        public float Update(AnimationCurve curve, float start, float end, float deltaTimeSec) {
            mElapsedSec += deltaTimeSec;
            float t = Mathf.Clamp(mElapsedSec / mDurationSec, 0.0f, 1.0f);
            return Interpolate(curve, start, end, t);
        }

        public static float Linear(float t) {
            return t;
        }

        public static float QuadraticEaseIn(float t) {
            return t * t;
        }

        public static float QuadraticEaseOut(float t) {
            // Expanded form of 1 - (1 - t)^2.
            return -(t * (t - 2.0f));
        }
        
        public static float QuadraticEaseInOut(float t) {
            // Both halves give 0.5 at t=0.5: 2 * 0.25 = 0.5 and -0.5 + 2 - 1 = 0.5, so the curve
            // is continuous.
            if (t < 0.5) return 2.0f * t * t;
            return (-2.0f * t * t) + (4.0f * t) - 1.0f;
        }
        
        public static float QuadraticEaseOutBack(float t) {
            // The Back variants subtract a sine bump that makes the value overshoot before
            // settling.
            float f = 1.0f - t;
            return 1.0f - ((f * f) - f * Mathf.Sin(f * Mathf.PI));
        }
        
        public static float CubicEaseIn(float t) {
            return t * t * t;
        }
        
        public static float CubicEaseOut(float t) {
            float f = t - 1.0f;
            return f * f * f + 1.0f;
        }
        
        public static float CubicEaseInOut(float t) {
            if (t < 0.5) return 4.0f * t * t * t;
            float f = (2 * t) - 2.0f;
            return 0.5f * f * f * f + 1.0f;
        }
        
        public static float CubicEaseInBack(float t) {
            // Dips below zero mid-way: t=0.5 gives 0.125 - 0.5 * sin(π/2) = -0.375.
            return (t * t * t) - t * Mathf.Sin(t * Mathf.PI);
        }

        public static float CubicEaseOutBack(float t) {
            float f = 1.0f - t;
            return 1.0f - ((f * f * f) - f * Mathf.Sin(f * Mathf.PI));
        }
        
        public static float CubicEaseInOutBack(float t) {
            if (t < 0.5f) {
                float f = 2.0f * t;
                return 0.5f * ((f * f * f) - f * Mathf.Sin(f * Mathf.PI));
            }
            else {
                // f runs from 1 down to 0 over the second half, mirroring the first-half formula
                // about (0.5, 0.5).
                float f = 1.0f - (2.0f * t - 1.0f);
                return 0.5f * (1.0f - ((f * f * f) - f * Mathf.Sin(f * Mathf.PI))) + 0.5f;
            }
        }
        
        public static float QuarticEaseIn(float t) {
            return t * t * t * t;
        }
        
        public static float QuarticEaseOut(float t) {
            float f = (t - 1.0f);
            // f^3 * (1 - t) equals -(t - 1)^4, so this is 1 - (1 - t)^4.
            return f * f * f * (1.0f - t) + 1.0f;
        }
        
        public static float QuarticEaseInOut(float t) {
            if (t < 0.5f) return 8.0f * t * t * t * t;
            float f = (t - 1.0f);
            return -8.0f * f * f * f * f + 1.0f;
        }

        public static float QuinticEaseIn(float t) {
            return t * t * t * t * t;
        }
        
        public static float QuinticEaseOut(float t) {
            float f = (t - 1.0f);
            return f * f * f * f * f + 1.0f;
        }

        public static float QuinticEaseInOut(float t) {
            if (t < 0.5) return 16.0f * t * t * t * t * t;
            float f = (2.0f * t) - 2.0f;
            return 0.5f * f * f * f * f * f + 1.0f;
        }

        public static float SineEaseIn(float t) {
            // At t=0 this is sin(-π/2) + 1 = 0, and at t=1 it is sin(0) + 1 = 1.
            return Mathf.Sin((t - 1.0f) * HALF_PI) + 1.0f;
        }
        
        public static float SineEaseOut(float t) {
            return Mathf.Sin(t * HALF_PI);
        }
        
        public static float SineEaseInOut(float t) {
            return 0.5f * (1.0f - Mathf.Cos(t * Mathf.PI));
        }
        
        public static float CircularEaseIn(float t) {
            // For |t| > 1 the square root's argument is negative and the result is NaN; Update's
            // clamp keeps t in range.
            return 1.0f - Mathf.Sqrt(1.0f - (t * t));
        }
        
        public static float CircularEaseOut(float t) {
            return Mathf.Sqrt((2.0f - t) * t);
        }
        
        public static float CircularEaseInOut(float t) {
            if (t < 0.5) return 0.5f * (1.0f - Mathf.Sqrt(1.0f - 4.0f * (t * t)));
            return 0.5f * (Mathf.Sqrt(-((2.0f * t) - 3.0f) * ((2.0f * t) - 1.0f)) + 1.0f);
        }
        
        public static float ExponentialEaseIn(float t) {
            // Without the special case, t=0 would give 2^-10 ≈ 0.000977 instead of exactly 0.
            return (t == 0.0f) ? t : Mathf.Pow(2.0f, 10.0f * (t - 1.0f));
        }
        
        public static float ExponentialEaseOut(float t) {
            // Without the special case, t=1 would give 1 - 2^-10 ≈ 0.999 instead of exactly 1.
            return (t == 1.0f) ? t : 1.0f - Mathf.Pow(2.0f, -10.0f * t);
        }
        
        public static float ExponentialEaseInOut(float t) {
            if (t == 0.0f || t == 1.0f) return t;
            if (t < 0.5f) return 0.5f * Mathf.Pow(2.0f, (20.0f * t) - 10.0f);
            return -0.5f * Mathf.Pow(2.0f, (-20.0f * t) + 10.0f) + 1.0f;
        }
        
        public static float ElasticEaseIn(float t) {
            // Decaying oscillation: at t=1, sin(6.5π) = 1 and the power is 1, giving 1; earlier
            // values swing negative.
            return Mathf.Sin(13.0f * HALF_PI * t) * Mathf.Pow(2.0f, 10.0f * (t - 1.0f));
        }
        
        public static float ElasticEaseOut(float t) {
            return Mathf.Sin(-13.0f * HALF_PI * (t + 1.0f)) * Mathf.Pow(2.0f, -10.0f * t) + 1.0f;
        }

        public static float ElasticEaseInOut(float t) {
            if (t < 0.5f) {
                return 0.5f * Mathf.Sin(13.0f * HALF_PI * (2.0f * t)) * Mathf.Pow(2.0f, 10.0f * ((2.0f * t) - 1.0f));
            }
            else {
                return 0.5f * (Mathf.Sin(-13.0f * HALF_PI * ((2.0f * t - 1.0f) + 1.0f)) * Mathf.Pow(2.0f, -10.0f * (2.0f * t - 1.0f)) + 2.0f);
            }
        }

        public static float BounceEaseIn(float t) {
            // Reverses BounceEaseOut in time and value, so bounces happen at the start.
            return 1.0f - BounceEaseOut(1.0f - t);
        }
        
        public static float BounceEaseOut(float t) {
            // Four parabolic arcs; each touches 1 at a boundary, e.g. t=4/11 gives 121 * (16/121)
            // / 16 = 1, and the last arc at t=1 gives 10.8 - 20.52 + 10.72 = 1.
            if (t < 4.0f / 11.0f) {
                return (121.0f * t * t) / 16.0f;
            }
            else if (t < 8.0f / 11.0f) {
                return (363.0f / 40.0f * t * t) - (99.0f / 10.0f * t) + 17.0f / 5.0f;
            }
            else if (t < 9.0f / 10.0f) {
                return (4356.0f / 361.0f * t * t) - (35442.0f / 1805.0f * t) + 16061.0f / 1805.0f;
            }
            else {
                return (54.0f / 5.0f * t * t) - (513.0f / 25.0f * t) + 268.0f / 25.0f;
            }
        }
        
        public static float BounceEaseInOut(float t) {
            // Each half replays a full bounce curve on doubled t, scaled to half height.
            if (t < 0.5f) return 0.5f * BounceEaseIn(t * 2.0f);
            return 0.5f * BounceEaseOut(t * 2.0f - 1.0f) + 0.5f;
        }

        public static float ParabolicHeight(float maxHeight, float t) {
            // Arc that is 0 at t=0 and t=1 and peaks at maxHeight when t=0.5 (-h + 2h = h).
            return -4.0f * maxHeight * t * t + (4.0f * maxHeight * t);
        }

        private static bool IsAnimationCurveNormalised(AnimationCurve curve) {
            // Reads only the first and last keys; keys in between may go anywhere.
            if (!Mathf.Approximately(curve[0].time, 0.0f)) return false;
            if (!Mathf.Approximately(curve[0].value, 0.0f)) return false;
            if (!Mathf.Approximately(curve[curve.length-1].time, 1.0f)) return false;
            return Mathf.Approximately(curve[curve.length-1].value, 1.0f);
        }

    }
}
