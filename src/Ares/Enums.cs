/*
 * Defines two enums: vestige modification kinds stored in a byte, and int-backed UI placement
 * options where None is -1 and the values 1 to 3 have no member.
 */
namespace LansaLix.Ares {
public enum VestigeModificationType : byte {
	NONE = 0,
	DuplicateVestige = 1,
	DuplicateVestige3X = 2,
	DestroyVestigeGainKwillingsByRarity = 3,
	DestroyVestigeGainStatsPermanently = 4,
	DestroyVestigeGainSetsPermanently = 5,
	SelectVestigeGainSetsPermanently = 6,
	DestroyVestigeGainDoubleSetsPermanently = 7
}

public enum VisualizeInUILocation : int {
	None = -1,
	Default = 0,
	VisibleForSourcePlayerOnly = 4,
	ClassPassiveHudIcon = 5,
	EnemyChallengeBuff = 6,
	CombinerKeys = 7
}
}
