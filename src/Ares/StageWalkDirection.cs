/*
 * Byte walk directions: None = 0, then North to West as 1–4.
 */
namespace LansaLix.Ares
{
	public enum StageWalkDirection: byte
	{
		None = 0,
		North,
		South,
		East,
		West,
	}
}
