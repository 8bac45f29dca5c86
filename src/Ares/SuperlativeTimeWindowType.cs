/*
 * Superlative time windows: Run 0, Battle 1, Turn 2, Action 3.
 */
namespace LansaLix.Ares
{
    public enum SuperlativeTimeWindowType
    {
        Run = 0,
        Battle,
        Turn,
        Action
    }
}
