/*
 * Serializable description of one player record update: the record variable to change, a reason
 * for the change, and the filter parameters that decide when it applies. Its fields are set only
 * by construction or serialization.
 */
using System;
using UnityEngine;
using UnityEngine.Serialization;

namespace LansaLix.Ares.SharedSOs{
	[Serializable]
	public class FilteredPlayerRecordUpdate {
		[SerializeField]
		private PlayerRecordVariableData playerRecord;
		[SerializeField]
		private FilteredPlayerRecordUpdateReason reason;
		[SerializeField]
		private FilteredPlayerRecordUpdateFilterParameters filterParams;
		
		public PlayerRecordVariableData PlayerRecord => playerRecord;
		public FilteredPlayerRecordUpdateReason Reason => reason;
		public FilteredPlayerRecordUpdateFilterParameters FilterParams => filterParams;

		/// <summary>
		/// Leaves all three fields at their defaults so the serializer can fill them.
		/// </summary>
		public FilteredPlayerRecordUpdate() { }
        
		public FilteredPlayerRecordUpdate(PlayerRecordVariableData setPlayerRecord, 
			FilteredPlayerRecordUpdateReason setReason, 
			FilteredPlayerRecordUpdateFilterParameters setFilterParams) {
			playerRecord = setPlayerRecord;
			reason       = setReason;
			filterParams = setFilterParams;
		}
	}
}
