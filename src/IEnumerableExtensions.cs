/*
 * Sequence checks. ContainsAny runs IEnumerableUtility.Contains once for each value, so it can
 * scan the list once per value.
 */
using System.Collections.Generic;
using System.Linq;

namespace LansaLix
{
    public static class IEnumerableExtensions
    {
        public static bool IsNullOrEmpty<T>(this IEnumerable<T> sequence)
        {
            // A null sequence counts as empty, and Any stops at the first element.
            return sequence == null || !sequence.Any();
        }

        /// <summary>
        /// True when the sequence holds at least one of the values.
        /// </summary>
        public static bool ContainsAny<T>(this IEnumerable<T> list, IEnumerable<T> values)
        {
            // An empty values sequence returns false.
            foreach (var value in values)
            {
                if (IEnumerableUtility.Contains(list, value))
                {
                    return true;
                }
            }

            return false;
        }
    }
}
