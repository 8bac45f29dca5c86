/*
 * Team flags in a byte; Friendly | Enemy = 3 covers both teams.
 */
using System;

namespace LansaLix.Ares
{
    [Flags]
    public enum Team : byte
    {
        None = 0,
        Friendly = 1 << 0,
        Enemy = 1 << 1
    }
}
