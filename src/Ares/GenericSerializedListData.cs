/*
 * Serializable generic list that implements IReadOnlyList by forwarding Count, the indexer and
 * enumeration to its backing List, while Entries exposes that same list for writing.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace LansaLix.Ares
{
	[System.Serializable]
	public sealed class GenericSerializedListData<T> : IReadOnlyList<T>
	{
		[SerializeField] private List<T> entries = new List<T>();

		public List<T> Entries => entries;

		public GenericSerializedListData() { }

		/// <summary>
		/// Stores the given list by reference, not a copy.
		/// </summary>
		public GenericSerializedListData(List<T> setEntries)
		{
			entries = setEntries;
		}

		public int Count => entries.Count;
		/// <summary>
		/// An out-of-range index throws from the underlying List.
		/// </summary>
		public T this[int index] => entries[index];

		public IEnumerator<T> GetEnumerator()
		{
			return entries.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return entries.GetEnumerator();
		}
	}
}
