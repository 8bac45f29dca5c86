/*
 * Window modes: windowed, borderless or exclusive; Windowed is zero.
 */
namespace LansaLix
{
    public enum FullscreenOptions
    {
        Windowed,
        Borderless,
        Exclusive,
    }
}
