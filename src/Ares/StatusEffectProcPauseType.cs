/*
 * Proc pause kinds; None = 0 is the default value.
 */
namespace LansaLix.Ares
{
    public enum StatusEffectProcPauseType
    {
        None = 0,
        EnemyEndTurn
    }
}
