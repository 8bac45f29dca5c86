/*
 * Converts between Unity's float vectors and the fixed-point Fix and FixVec types. The 2D forms
 * treat the fixed-point X/Y as the horizontal x/z plane: FixVec2ToVector3 puts Y into z with
 * height 0, and ToFixVec2(Vector3) drops y. GetFloatToDisplay finds a short decimal for a Fix
 * value that still converts back to that same Fix.
 */
using System.Runtime.CompilerServices;
using FixedPointy;
using UnityEngine;

namespace LansaLix
{
    public static class FixedPointyUnityExtensions
    {
        public static readonly Vector3 OffscreenVector = new Vector3(-12345, 12345);
        /// <summary>
        /// Filled on the first read of OffscreenPosition and reused afterwards; it is the
        /// fixed-point form of OffscreenVector, whose z is 0.
        /// </summary>
        private static FixVec3? _offscreenPosition;

        public static FixVec3 OffscreenPosition
        {
            get
            {
                if (!_offscreenPosition.HasValue)
                {
                    _offscreenPosition = OffscreenVector.ToFixVec3();
                }
                return _offscreenPosition.Value;
            }
        }


        public static Vector3 FixVec2ToVector3(this FixVec2 vec2)
        {
            return new Vector3((float)vec2.X, 0, (float)vec2.Y);
        }

        public static FixVec2 Vector2ToFixVec2(Vector2 fromVec2)
        {
            return new FixVec2(FixedPointy.FixedPointyExtensions.FloatToFix(fromVec2.x), FixedPointy.FixedPointyExtensions.FloatToFix(fromVec2.y));
        }

        public static FixVec3 Vector3ToFixVec3(Vector3 fromVec3)
        {
            return new FixVec3(FixedPointy.FixedPointyExtensions.FloatToFix(fromVec3.x), FixedPointy.FixedPointyExtensions.FloatToFix(fromVec3.y), FixedPointy.FixedPointyExtensions.FloatToFix(fromVec3.z));
        }
    
        public static FixVec2 ToFixVec2(this Vector2 input)
        {
            return Vector2ToFixVec2(input);
        }

        public static FixVec2 ToFixVec2(this Vector3 input)
        {
            return new FixVec2(input.x.ToFix(), input.z.ToFix());
        }

        public static FixVec3 ToFixVec3(this Vector3 input)
        {
            return new FixVec3(input.x.ToFix(), input.y.ToFix(), input.z.ToFix());
        }

        public static Vector2 ToVector2(this FixVec2 input)
        {
            return new Vector2((float)input.X, (float)input.Y);
        }

        public static Vector3 ToVector3(this FixVec3 input)
        {
            return new Vector3((float)input.X, (float)input.Y, (float)input.Z);
        }
        

        public static float GetFloatToDisplay(this Fix valueOriginalFix)
        {
            float valueOriginalFloat = valueOriginalFix.ToFloat();
            float valuePreciseFloat = valueOriginalFloat;
            for (float multiplier = 10f; multiplier <= 100000000f; multiplier *= 10)
            {
                // Tries 1 to 8 decimal places in turn and keeps the first rounding that converts
                // back to exactly the original Fix. If a Fix read back as 0.0999985, multiplier 10
                // gives Round(0.999985)/10 = 0.1, and 0.1 is returned when 0.1.ToFix() equals the
                // original; if no multiplier up to 1e8 matches, the raw float is kept.
                float potential = Mathf.Round(valueOriginalFloat * multiplier) / multiplier;
                if (potential.ToFix() == valueOriginalFix)
                {
                    valuePreciseFloat = potential;
                    break;
                }
            }

            return valuePreciseFloat;
        }
    }
}
