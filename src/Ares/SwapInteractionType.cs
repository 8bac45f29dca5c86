/*
 * Swap interaction kinds, numbered implicitly from Default = 0 to 3.
 */
using System;

namespace LansaLix.Ares
{
	public enum SwapInteractionType
	{
		Default = 0,
		SwappingOther,
		ActivelySwapping,
		Action
	}
}
