/*
 * Three target info sources; None is 0, the default.
 */
namespace LansaLix.Ares.SharedSOs {
public enum TargetInfoSource {
	None = 0,
	Main,
	MutationUpgrade
}
}
