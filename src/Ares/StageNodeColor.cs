/*
 * Byte node colors: None = 0, then Red, Blue and Green as 1–3.
 */
namespace LansaLix.Ares
{
	public enum StageNodeColor : byte
	{
		None = 0,
		Red,
		Blue,
		Green
	}
}
