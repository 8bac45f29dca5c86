using System.Collections.Generic;
using System.Linq;

namespace LansaLix
{
	/// <summary>
	/// Helpers that the client calls on plain sequences; lists and arrays take the ICollection
	/// forms in ListExtensions.
	/// </summary>
	public static class EnumerableExtensions
	{
		public static bool IsNullOrEmpty<T>(this IEnumerable<T> sequence)
		{
			return sequence == null || !sequence.Any();
		}
	}
}
