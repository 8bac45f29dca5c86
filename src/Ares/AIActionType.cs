/*
 * Kinds of AI action, ability or movement, stored in a byte with None as zero.
 */
namespace LansaLix.Ares
{
    public enum AIActionType : byte
    {
        None = 0,
        Ability,
        Movement,
    }
}
