using System;
namespace LansaLix.Ares.SharedSOs.WorldGen {
/// <summary>
/// Mirrored in LansaLix.Ares.WorldGen. Keep both member lists in the same order.
/// </summary>
public enum CombatEncounterFormationRole : Byte {
	NONE = 0,
	Vanguard,
	Front,
	Flank,
	Rear
}
}
