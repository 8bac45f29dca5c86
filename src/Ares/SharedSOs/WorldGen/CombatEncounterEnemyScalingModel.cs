namespace LansaLix.Ares.SharedSOs.WorldGen {
/// <summary>
/// Mirrored in LansaLix.Ares.WorldGen. Keep both member lists in the same order.
/// </summary>
public enum CombatEncounterEnemyScalingModel : byte {
	GeneralEnemy,
	Boss,
	Support
}
}
