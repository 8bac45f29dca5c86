using System;
using System.Collections.Generic;

namespace LansaLix
{
    /// <summary>
    /// Searches over any sequence without LINQ allocations on lists.
    /// </summary>
    public static class IEnumerableUtility
    {
        /// <summary>
        /// Index of the first element equal to value, or -1.
        /// </summary>
        public static int IndexOf<T>(IEnumerable<T> list, T value)
        {
            var comparer = EqualityComparer<T>.Default;
            return IndexOf(list, elem => comparer.Equals(elem, value));
        }

        /// <summary>
        /// Index of the first element that matches, or -1.
        /// </summary>
        public static int IndexOf<T>(IEnumerable<T> list, Func<T, bool> match)
        {
            var index = 0;
            foreach (var elem in list)
            {
                if (match(elem))
                {
                    return index;
                }

                ++index;
            }

            return -1;
        }

        public static bool Contains<T>(IEnumerable<T> list, T value)
        {
            return IndexOf(list, value) >= 0;
        }

        public static bool Contains<T>(IEnumerable<T> list, Func<T, bool> match)
        {
            return IndexOf(list, match) >= 0;
        }

        public static bool HasIndex<T>(IReadOnlyCollection<T> collection, int index)
        {
            return index >= 0 && index < collection.Count;
        }
    }
}
