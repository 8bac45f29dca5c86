/*
 * Comparison operators numbered implicitly, from EqualTo = 0 to GreaterThanEqualTo = 5.
 */
namespace LansaLix.Ares
{
    public enum PlayerRecordQueryComparisonMethod
    {
        EqualTo = 0,
        LessThan,
        GreaterThan,
        NotEqualTo,
        LessThanEqualTo,
        GreaterThanEqualTo
    }
}
