/*
 * Target filters: None = 0, then Closest = 1 through MostHealth = 6.
 */
namespace LansaLix.Ares
{
	public enum TargetFilterMode
	{
		None = 0,
		Closest, Farthest, Random, NotClosest, NotFurthest, MostHealth
	}
}
