namespace LansaLix.Ares
{
	/// <summary>
	/// Stored as a byte. Value 3 is unassigned and value 10 is reserved as UNUSED, so do not reuse
	/// either for a new mode.
	/// </summary>
	public enum RangeMode : byte
	{
		None = 0,
		RadialDistance,
		PathDistance,
		DirectUnit = 4,
		Cone = 5,
		StraightLine = 6,
		SelfImmediate = 7,
		TeamImmediate = 8,
		SkillShot = 9,
		UNUSED = 10,
		DirectUnitIgnoreRange = 11,
		EnemyRadialDistance = 12,
		TotemRadialDistance = 13,
		SelectUnit = 14,
		StraightLineVariableRange = 15,
		DynamicTorus = 16,
		DynamicStraightLine = 17,
		DynamicCone = 18,
		DynamicEnemyRadialDistance = 19,
		RuhnstoneStraightLineTargetLimit = 20,
		ScaledRadialDistance = 21,
		Bounce_PlayerOnly = 22,
		Spread_PlayerOnly = 23,
		SecondarySkillshot = 24,
		SecondaryStraightLine = 25
	}
}
