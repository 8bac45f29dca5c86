/*
 * Bundles a player record variable with a reason and a set of filter parameters, all exposed
 * read-only. The parameterless constructor leaves every field at its default for Unity
 * serialization to fill. The three-argument constructor stores the given values as passed and does
 * no checking. Nothing can change the fields after construction except serialization.
 */
using UnityEngine;

namespace LansaLix.Ares
{
    [System.Serializable]
	public class FilteredPlayerRecordUpdate
	{
        [SerializeField] private PlayerRecordVariableData playerRecord;
        [SerializeField] private FilteredPlayerRecordUpdateReason reason;
        [SerializeField] private FilteredPlayerRecordUpdateFilterParameters filterParams;
        
		public PlayerRecordVariableData PlayerRecord => playerRecord;
		public FilteredPlayerRecordUpdateReason Reason => reason;
		public FilteredPlayerRecordUpdateFilterParameters FilterParams => filterParams;

		public FilteredPlayerRecordUpdate() { }

		public FilteredPlayerRecordUpdate(PlayerRecordVariableData setPlayerRecord, FilteredPlayerRecordUpdateReason setReason, FilteredPlayerRecordUpdateFilterParameters setFilterParams)
		{
			playerRecord = setPlayerRecord;
			reason = setReason;
			filterParams = setFilterParams;
		}
	}
}
