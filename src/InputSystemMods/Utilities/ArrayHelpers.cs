#nullable enable

namespace LansaLix.InputSystemMods.Utilities
{
    /// <summary>
    /// Extension helpers for arrays that may be null; a null array behaves as empty rather than
    /// throwing.
    /// </summary>
    internal static class ArrayHelpers
    {
        /// <summary>
        /// Prevents executing <see cref="System.Array.Length"/> if the array is <c>null</c>.
        /// </summary>
        /// <typeparam name="TValue"></typeparam>
        /// <param name="array"></param>
        /// <returns>Array length, or 0 if null.</returns>
        public static int LengthSafe<TValue>(this TValue[]? array) => array?.Length ?? 0;
    }
}
