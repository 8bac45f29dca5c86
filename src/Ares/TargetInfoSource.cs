/*
 * Target info sources: None = 0, Main = 1, MutationUpgrade = 2.
 */
namespace LansaLix.Ares
{
	public enum TargetInfoSource
	{
		None = 0,
		Main,
		MutationUpgrade
	}
}
