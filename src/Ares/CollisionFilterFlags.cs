using System;

namespace LansaLix.Ares
{
    [Flags]
    public enum CollisionFilterFlags
    {
        None = 0,
        Player = 1 << 0,

        // Collision that should only get processed while the player is in combat
        InCombat = 1 << 1,

        Disabled = 1 << 2,
    }
}
