/*
 * Fixes the simulation at 20 updates per second, a 1/20-second step.
 */
using FixedPointy;

namespace LansaLix.Ares
{
	public static class SimUpdateRate
	{
		public const int UpdatesPerSecond = 20;

		public const float UpdateRate = 0.05f;
		public static readonly Fix UpdateRateFixed = Fix.Ratio(1, UpdatesPerSecond);
	}
}
