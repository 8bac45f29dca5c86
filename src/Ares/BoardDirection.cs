/*
 * The four board directions, numbered 1 to 4, so the zero default matches no named direction.
 */
namespace LansaLix.Ares
{
    public enum BoardDirection
    {
        North   = 1,
        South   = 2,
        West    = 3,
        East    = 4
    }
}
