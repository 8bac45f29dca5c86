/*
 * Byte-sized targeting range and shape modes; most have explicit values, so reordering lines
 * doesn't change them.
 */
namespace LansaLix.Ares
{
	public enum RangeMode : byte
	{
		None = 0,
		/// <summary>
		/// Implicit values: RadialDistance = 1 and PathDistance = 2; DirectUnit is pinned to 4,
		/// which leaves 3 without a member.
		/// </summary>
		RadialDistance,
		PathDistance,
		DirectUnit = 4,
		Cone = 5,
		StraightLine = 6,
		SelfImmediate = 7,
		TeamImmediate = 8,
		SkillShot = 9,
		/// <summary>
		/// UNUSED still holds 10, so no later member takes that value.
		/// </summary>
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
		SecondaryStraightLine = 25,
		// Modes the targeting effects and the targeting system name; after the stored values.
		Radius = 26,
		AnyInSingleLane = 27,
		AnyInSingleRow = 28,
		LineSlash = 29,
		BackSlash = 30,
		Star = 31,
		XSlash = 32,
		Orthogonal = 33,
		Select_AnyXFacingUnits = 34,
		Select_AnyYFacingUnits = 35,
		Circle = 36,
		Square = 37,
		LinearLong = 38,
		SquareBackCorner = 39,
		RandomEnemy_InNextRow = 40,
		RandomEnemy_InEitherNeighboringSlot = 41,
		AllEnemy_ThisY = 42,
		AllEnemy_ThisX = 43,
		AllEnemy_NextX = 44,
		ConeVariableRange = 45,
		DenseArea = 46
	}
}
