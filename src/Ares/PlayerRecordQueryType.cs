/*
 * Query kinds with explicit values 0–9; VariableValue is the case that uses the custom-variable
 * comparison fields of PlayerRecordQueryParams.
 */
namespace LansaLix.Ares
{
	public enum PlayerRecordQueryType
	{
		Level = 0,
		RunStarted = 1,
		RunCompleted = 2,
		MaxChallengeRatingCompleted = 3,
		HubEntered = 4,

		EnemyKilled = 5,
		PlayerKilled = 6,

		CombatStarted = 7,
		CombatCompleted = 8,
		
		VariableValue = 9,
	}
}
