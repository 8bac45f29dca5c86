/*
 * Wraps a list of filtered player record updates and exposes it as a read-only view.
 */
using System.Collections.Generic;
using UnityEngine;

namespace LansaLix.Ares
{
    [System.Serializable]
	public class FilteredPlayerRecordUpdateList
	{
		[SerializeField] private List<FilteredPlayerRecordUpdate> playerRecordUpdates = new List<FilteredPlayerRecordUpdate>();

		public IReadOnlyList<FilteredPlayerRecordUpdate> PlayerRecordUpdates => playerRecordUpdates;

		public FilteredPlayerRecordUpdateList() { }

		/// <summary>
		/// Keeps the caller's list itself rather than a copy, so later changes made through the
		/// caller's reference show in PlayerRecordUpdates.
		/// </summary>
		public FilteredPlayerRecordUpdateList(List<FilteredPlayerRecordUpdate> setPlayerRecordUpdates)
		{
			playerRecordUpdates = setPlayerRecordUpdates;
		}

	}
}
