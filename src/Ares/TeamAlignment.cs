/*
 * Alignment flags; Friendly | Opponent combines to 3, and None is 0.
 */
using System;

namespace LansaLix.Ares
{
	[Flags]
	public enum TeamAlignment : byte
	{
		None = 0,
		Friendly = 1 << 0,
		Opponent = 1 << 1
	}
}
