/*
 * Comparison operators for AI action conditions, stored in a byte, with None as the zero default.
 */
namespace LansaLix.Ares
{
    public enum AIActionConditionOperatorType : byte
    {
        None = 0,
        Equal,
        NotEqual,
        LessThan,
        GreaterThan,
        LessThanOrEqual,
        GreaterThanOrEqual,
    }
}
