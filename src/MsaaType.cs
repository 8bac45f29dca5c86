/*
 * Multisample anti-aliasing settings whose values equal the sample count; None is 1, a single
 * sample, so 0 matches no entry.
 */
namespace LansaLix
{
    public enum MsaaType
    {
        None = 1,
        X2 = 2,
        X4 = 4,
        X8 = 8
    }
}
