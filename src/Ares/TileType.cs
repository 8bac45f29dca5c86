/*
 * Serializable tile kinds; NONE = 0 is distinct from Empty = 1.
 */
using System;

namespace LansaLix.Ares
{
	[Serializable]
	public enum TileType
	{
		NONE = 0,
		Empty = 1,
		Poison = 2,
		Wall = 3,
	}
}
