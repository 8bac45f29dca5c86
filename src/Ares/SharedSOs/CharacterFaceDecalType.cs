/*
 * Face decal kinds None, Standard and Eyes; None is 0.
 */
namespace LansaLix.Ares.SharedSOs {
public enum CharacterFaceDecalType {
	None,
	Standard,
	Eyes
}
}
