/*
 * Stage kinds: None = 0, Level = 1, BossLevel = 2.
 */
namespace LansaLix.Ares
{
	public enum StageType
	{
		None = 0,
		Level,
		BossLevel,
	}
}
