/*
 * Stat adjustment modes; Additive is 0 and so is the default.
 */
namespace LansaLix.Ares
{
    public enum StatAdjustmentMode
    {
        Additive = 0,
        Constant
    }
}
