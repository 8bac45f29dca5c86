/*
 * Grammatical genders, with None as the zero default.
 */
namespace LansaLix
{
    public enum GrammaticalGender
    {
        None,
        Neuter,
        Masculine,
        Feminine,
    }
}
