/*
 * Byte turn phases from INITIAL = 0 to FINAL = 8, with enemy phases numbered before player phases.
 */
namespace LansaLix.Ares
{
	public enum TurnPhase : byte
	{
		INITIAL = 0,
		StartEnemyTurn = 1,
		EnemyTurn = 2,
		EndEnemyTurn = 3,
		StartPlayerTurn = 4,
		PlayerTurn = 5,
		EndPlayerTurn = 6,
		BoardEffects = 7,
		FINAL = 8,
	}
}
