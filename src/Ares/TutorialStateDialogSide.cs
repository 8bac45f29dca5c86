/*
 * Dialog side choices; Automatic = 0 is the default.
 */
namespace LansaLix.Ares
{
	public enum TutorialStateDialogSide
	{
		Automatic = 0,
		Left,
		Right,
		OppositeOrbPosition
	}
}
