/*
 * Marks a point on a chunk's edge where it can join another chunk, with a facing direction, a
 * group letter, and mandatory and bonusOnly flags.
 */
using System;

namespace LansaLix.Ares.SharedSOs.WorldGen
{
	[Serializable]
	public class ChunkStitch
	{
		/// <summary>
		/// Unity stores enums by their numeric value, so reordering these members changes the
		/// meaning of saved stitches.
		/// </summary>
		public enum ChunkStitchDirection
		{
			South,
			North,
			West,
			East,
		}
		
		public enum ChunkStitchGroup
		{
			None,
			A,
			B,
			C,
			D,
			E,
			F,
			G,
		}

		public FixVec2Wrapper position;
		public ChunkStitchDirection direction;
		public ChunkStitchGroup group;
		public bool mandatory;
		public bool bonusOnly;
	}
}
