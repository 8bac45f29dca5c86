/*
 * Placement anchor holding a position, a rotation and a world transform.
 */
namespace LansaLix.Ares.SharedSOs.WorldGen
{
	[System.Serializable]
	public class Plug
	{
		public FixVec2Wrapper position;
		public FixWrapper rotation;
		public FixedPointy.FixTrans2 worldTransform;
	}
}
