/*
 * Enemy-kind flags; Everything = -1 sets all bits, so it matches any flag.
 */
using System;

namespace LansaLix.Ares
{
    [Flags]
    public enum StageMutatorEnemyScalingModelFilter
    {
        None = 0,
        GeneralEnemy = 1 << 0,
        Boss = 1 << 1,
        Support = 1 << 2,
        Everything = -1
    }
}
