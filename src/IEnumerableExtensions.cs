using System.Collections.Generic;

namespace LansaLix
{
    public static class IEnumerableExtensions
    {
        /// <summary>
        /// True when the sequence holds at least one of the values.
        /// </summary>
        public static bool ContainsAny<T>(this IEnumerable<T> list, IEnumerable<T> values)
        {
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
