/*
 * Movement lock flags in a byte; only StageChanging, bit 0, exists.
 */
using System;

namespace LansaLix.Ares
{
	[Flags]
	public enum UnitMovementLock : byte
	{
		None 		 = 0,
		StageChanging = 1 << 0
	}
}
