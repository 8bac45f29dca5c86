using System;
using System.Collections.Generic;

namespace LansaLix
{
	/// <summary>
	/// Small helpers that the simulation and client call on lists, arrays and sequences.
	/// </summary>
	public static class ListExtensions
	{
		public static void ForEach<T>(this IEnumerable<T> sequence, Action<T> action)
		{
			foreach (var elem in sequence)
			{
				action(elem);
			}
		}

		/// <summary>
		/// The element at index, or default when the index is outside the list.
		/// </summary>
		public static T GetValueOrDefault<T>(this IReadOnlyList<T> list, int index)
		{
			return index >= 0 && index < list.Count ? list[index] : default;
		}
	}
}
