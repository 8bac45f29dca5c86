/*
 * Struct that pairs a position with a rotation. Its copy constructor copies both fields.
 */
using System;

namespace LansaLix.Ares.SharedSOs.WorldGen
{
	[Serializable]
	public struct SpawnPoint
	{
		public FixVec2Wrapper position;
		public FixWrapper rotation;

		public SpawnPoint(SpawnPoint toCopy)
		{
			position = toCopy.position;
			rotation = toCopy.rotation;
		}
	}
}
