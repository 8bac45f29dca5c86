/*
 * Holds a fixed point 2D vector as two raw int fields that serialize as plain integers, rebuilds
 * Fix and FixVec2 values from them on demand, and does addition and subtraction by converting both
 * operands to FixVec2 and storing the raw results back.
 */
using System;
using FixedPointy;
using UnityEngine;

namespace LansaLix.Ares
{
    // Serializable wrapper that stores a fixed point vector as raw integer components.
    [Serializable]
    public struct FixVec2Wrapper
    {                   
        /// <summary>
        /// Each read builds a fresh Fix from the raw field, so the property always matches what is
        /// stored.
        /// </summary>
        public Fix fixedX  { get { return new Fix(fixedXRaw); }}
        public Fix fixedY  { get { return new Fix(fixedYRaw); }}
            
        public int fixedXRaw;
        public int fixedYRaw;
            
        /// <summary>
        /// Floats pass through FloatToFix once, so values are rounded to fixed point precision at
        /// construction.
        /// </summary>
        public FixVec2Wrapper(float setX, float setY)
        {
            fixedXRaw = FixedPointyExtensions.FloatToFix(setX).Raw;
            fixedYRaw = FixedPointyExtensions.FloatToFix(setY).Raw;
        }

        public FixVec2Wrapper(FixVec2 fixVec)
        {
            fixedXRaw = fixVec.X.Raw;
            fixedYRaw = fixVec.Y.Raw;
        }

        public FixVec2 ToFixVec2()
        {
            return new FixVec2(new Fix(fixedXRaw), new Fix(fixedYRaw));
        }

        public static FixVec2Wrapper operator +(FixVec2Wrapper left, FixVec2Wrapper right)
        {
            var leftFixVec = left.ToFixVec2();
            var rightFixVec = right.ToFixVec2();
            var resultFixVec = leftFixVec + rightFixVec;
            // The struct is filled field by field without a constructor, which C# accepts once
            // every field is assigned.
            FixVec2Wrapper resultWrapper;
            resultWrapper.fixedXRaw = resultFixVec.X.Raw;
            resultWrapper.fixedYRaw = resultFixVec.Y.Raw;
            return resultWrapper;
        }

        public static FixVec2Wrapper operator -(FixVec2Wrapper left, FixVec2Wrapper right)
        {
            var leftFixVec = left.ToFixVec2();
            var rightFixVec = right.ToFixVec2();
            var resultFixVec = leftFixVec - rightFixVec;
            FixVec2Wrapper resultWrapper;
            resultWrapper.fixedXRaw = resultFixVec.X.Raw;
            resultWrapper.fixedYRaw = resultFixVec.Y.Raw;
            return resultWrapper;
        }
    }
}
