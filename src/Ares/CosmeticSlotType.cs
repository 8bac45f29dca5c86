/*
 * Cosmetic slots stored in a byte and marked Serializable; each value is set explicitly, and 7 is
 * skipped, so Nameplate is 8.
 */
using System;

namespace LansaLix.Ares
{
    [Serializable]
    public enum CosmeticSlotType : byte
    {
        None = 0,
        Helmet = 1,
        Body = 2,
        Weapon = 3,
        Kwill = 4,
        BackVfx = 5,
        HeadVfx = 6,
        Nameplate = 8,
        FeetVfx = 9,
        /// <summary>
        /// Emote1 through Emote8 take the consecutive values 10 to 17.
        /// </summary>
        Emote1 = 10,
        Emote2 = 11,
        Emote3 = 12,
        Emote4 = 13,
        Emote5 = 14,
        Emote6 = 15,
        Emote7 = 16,
        Emote8 = 17,
        EmoteVictory = 18,
        EmoteDefeat = 19,
        EmoteEndTurn = 20,
        HandL = 21,
        HandR = 22,
        Attach = 23,
        TotemPrimary = 24
    }
}
