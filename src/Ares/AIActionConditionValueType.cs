/*
 * Whether a condition value is read as a percent or an absolute amount; None is zero.
 */
namespace LansaLix.Ares
{
    public enum AIActionConditionValueType : byte
    {
        None = 0,
        Percent,
        Absolute,
    }
}
