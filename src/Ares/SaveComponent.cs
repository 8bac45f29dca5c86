/*
 * Flag bits for save sections, combinable in a short: Inventory | Class is 1 + 512 = 513. Bits
 * 0–12 are used, and bit 15 would make the value negative.
 */
using System;

namespace LansaLix.Ares
{
    [Flags]
    public enum SaveComponent : short
    {
        Inventory = 1 << 0,
        Stats_Character = 1 << 1,
        Stats_Player = 1 << 2,
        FirstTimeLoot = 1 << 3,
        PlayerRecord_Character = 1 << 4,
        PlayerRecord_Player = 1 << 5,
        Quests_Character = 1 << 6,
        BoostedXp_Player = 1 << 7,
        CosmeticVault_Player = 1 << 8,
        Class = 1 << 9,
        Season = 1 << 10,
        Friendship = 1 << 11,
        PlayerReset = 1 << 12
    }
}
