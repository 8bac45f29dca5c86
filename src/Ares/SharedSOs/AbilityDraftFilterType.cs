/*
 * Three draft filters: all abilities, class-only abilities, or non-class abilities.
 */
namespace LansaLix.Ares.SharedSOs {
public enum AbilityDraftFilterType {
	AllAbilities,
	OnlyClassAbilities,
	NonClassAbilities
}
}
