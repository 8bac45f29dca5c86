/*
 * Random-selection helpers for RNG: they pick list elements by an index drawn from rng.Range(0,
 * Count), and they build fixed-point fractions and directions by dividing integer draws by
 * Fix.MaxInteger.
 */
using FixedPointy;
using System.Collections.Generic;

namespace LansaLix.Ares
{
    public static class RNGExtensions
    {
        public static bool TryGetRandomElement<T>(this IReadOnlyList<T> list, RNG rng, out T value, out int index)
        {
            bool foundValue = false;
            value = default;
            index = -1;

            // An empty list returns false without drawing from rng, and leaves index at -1 and
            // value at default.
            if (list.Count > 0)
            {
                index = rng.Range(0, list.Count);
                value = list[index];
                foundValue = true;
            }

            return foundValue;
        }

        public static T RandomElement<T>(this List<T> list, RNG rng, out int index)
        {
            // Callers must pass a non-empty list, because unlike TryGetRandomElement this method
            // has no Count check.
            index = rng.Range(0, list.Count);
            return list[index];
        }

        public static Fix NextFix(this RNG rng)
        {
            Fix value = rng.Next(0, Fix.MaxInteger);
            value /= Fix.MaxInteger;

            return value;
        }

        public static Fix NextFix(this RNG rng, Fix minValue, Fix maxValueExclusive)
        {
            Fix value = rng.Next(0, Fix.MaxInteger);
            value /= Fix.MaxInteger;
            // The fraction is mapped onto the span: min 2, max 6 and fraction 0.25 give 2 + 0.25 *
            // 4 = 3.
            value = minValue + value * (maxValueExclusive - minValue);

            return value;
        }

        // Random direction as a normalized vector
        public static FixVec2 NextFixVec2(this RNG rng)
        {
            return new FixVec2(
                rng.NextFix() - Fix.Ratio(1, 2),
                rng.NextFix() - Fix.Ratio(1, 2)
            ).Normalize();
        }
    }
}
