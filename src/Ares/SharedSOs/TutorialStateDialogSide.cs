/*
 * Dialog side choices; Automatic is first and so is the default, 0.
 */
namespace LansaLix.Ares.SharedSOs {
public enum TutorialStateDialogSide {
	Automatic,
	Left,
	Right,
	OppositeOrbPosition
}
}
