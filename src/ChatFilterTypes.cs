/*
 * Two sets of chat filter flags, community and system. Every value is a power of two, so flags
 * combine with bitwise OR and are tested with bitwise AND.
 */
using System;

namespace LansaLix
{
    [Flags]
    public enum ChatCommunityFilterType
    {
        Local = 1,
        Party = 2,
    }

    [Flags]
    public enum ChatSystemFilterType
    {
        AlwaysOn = 1,
        Pings = 2,
        CombatSelf = 4,
        CombatParty = 8,
        CombatEnemy = 16,
        DraftPicks = 32,
        StatusSelf = 64,
        StatusParty = 128,
        StatusEnemy = 256,
        NpcChat = 512,
        DraftUpgrades = 512,
    }
}
