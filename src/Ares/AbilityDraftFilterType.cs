/*
 * Filters for ability drafts: all abilities, only class abilities, or non-class ones; AllAbilities
 * is the zero default.
 */
namespace LansaLix.Ares
{
    public enum AbilityDraftFilterType
    {
        AllAbilities,
        OnlyClassAbilities,
        NonClassAbilities,
    }
}
