/*
 * timeHorizon takes the constants below: -1 for lifetime, 0 for the current run and 1 for the
 * current and previous run, so 0 is a meaningful value, not an unset one.
 */
namespace LansaLix.Ares.SharedSOs {
public struct PlayerRecordQueryParams {
	// Should match PlayerRecordSpecialCustomTimeHorizon values.
	public const int TIME_HORIZON_LIFETIME = -1;
	public const int TIME_HORIZON_CURRENT_RUN = 0;
	public const int TIME_HORIZON_CURRENT_AND_PREV_RUN = 1;

	public PlayerRecordQueryType queryType;
	public PlayerRecordQueryScope scope;
	public int timeHorizon; // This can be 0
	public string details;
	public PlayerRecordVariableData customVariable;
	public PlayerRecordQueryComparisonMethod comparisonMethod;
	public PlayerRecordFlexVariable value;
}
}
