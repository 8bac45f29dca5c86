/*
 * Null checks for Mouse and Keyboard, callable as extension methods even on a null reference.
 */
using UnityEngine.InputSystem;

namespace LansaLix
{
	public static class InputSystemExtensions
	{
		public static bool IsValid(this Mouse mouse)
		{
			return mouse != null;
		}

		public static bool IsValid(this Keyboard keyboard)
		{
			return keyboard != null;
		}
	}
}
