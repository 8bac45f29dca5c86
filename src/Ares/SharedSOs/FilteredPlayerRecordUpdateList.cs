/*
 * Serializable container of player record updates, exposed as a read-only view of the stored list.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;


namespace LansaLix.Ares.SharedSOs{
	[Serializable]
	public class FilteredPlayerRecordUpdateList{
		
		public System.Collections.Generic.IReadOnlyList<FilteredPlayerRecordUpdate> PlayerRecordUpdates => playerRecordUpdates;
        
		[SerializeField]
		private List<FilteredPlayerRecordUpdate> playerRecordUpdates = new List<FilteredPlayerRecordUpdate>();
        
		public FilteredPlayerRecordUpdateList() { }
        
		public FilteredPlayerRecordUpdateList(List<FilteredPlayerRecordUpdate> setPlayerRecordUpdates) {
			// The given list is kept by reference, not copied, so later changes the caller makes
			// to it appear here as well.
			playerRecordUpdates = setPlayerRecordUpdates;
		}
	}
}
