/*
 * Byte run outcomes; the default 0 means the status is unset.
 */
namespace LansaLix.Ares
{
	public enum RunEndType: byte
	{
		UnsetRunStatus = 0,
		Victory,
		Defeat
	}
}
