/*
 * A serializable pair of fixed-point minimum and maximum ranges, stored as FixWrapper fields and
 * read back as Fix values. No constructor checks that the minimum is less than or equal to the
 * maximum.
 */
using FixedPointy;
using System;

namespace LansaLix.Ares
{
    [Serializable]
    public class Range : Range.IReadonly
    {
        public FixWrapper minRange = new FixWrapper(Fix.Zero);
        /// <summary>
        /// The default range is 0 to 3.
        /// </summary>
        public FixWrapper maxRange = new FixWrapper(Fix.Ratio(3, 1));

        public Range() { }

        public Range(Fix setMinRange, Fix setMaxRange)
        {
            minRange = new FixWrapper(setMinRange);
            maxRange = new FixWrapper(setMaxRange);
        }

        /// <summary>
        /// Builds new wrappers from the source's Fix values, so the copy shares no FixWrapper
        /// objects with the source.
        /// </summary>
        public Range(Range copy)
        {
            minRange = new FixWrapper(copy.GetMinRange());
            maxRange = new FixWrapper(copy.GetMaxRange());
        }

        public Fix GetMinRange()
        {
            return minRange.ToFix();
        }

        public Fix GetMaxRange()
        {
            return maxRange.ToFix();
        }

        public interface IReadonly
        {
            Fix GetMinRange();
            Fix GetMaxRange();
        }
    }
}
