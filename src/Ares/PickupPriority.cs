/*
 * Byte pickup priorities where High is 0, so a lower value means a higher priority.
 */
namespace LansaLix.Ares
{
	public enum PickupPriority: byte
	{
		High = 0,
		Medium,
		Low
	}
}
