/*
 * Declares the bit flags that name the areas a log message can belong to, so messages can be
 * filtered by area.
 */
using System;

namespace LansaLix
{
    /// <summary>
    /// Log group ids. Flags, so a LogConfig can enable any set of groups; casting -1 (or ~0)
    /// enables every group.
    /// </summary>
    [Flags]
    public enum LogGroups
    {
        /// <summary>
        /// Each value is its own bit, so a message tagged with several groups passes the LogSystem
        /// filter when any one of them is enabled; a new group needs the next unused bit, above
        /// UIFlow's.
        /// </summary>
        Gameplay           = 1 << 0,
        Engine             = 1 << 1,
        Networking         = 1 << 2,
        ActionStack        = 1 << 3,
        GameData           = 1 << 4,
        AssetLoading       = 1 << 5,
        UI                 = 1 << 6,
        Gameflow           = 1 << 7,
        Animation          = 1 << 8,
        Party              = 1 << 9,
        Save               = 1 << 10,
        Localization       = 1 << 11,
        Prediction         = 1 << 12,
        Voting             = 1 << 13,
        Messaging          = 1 << 14,
        Replay             = 1 << 15,
        Analytics          = 1 << 16,
        EventOrchestration = 1 << 17,
        Tools              = 1 << 18,
        Audio              = 1 << 19,
        Fx                 = 1 << 20,
        Inputs             = 1 << 21,
        PlayerStatCache    = 1 << 22,
        GameBoard          = 1 << 23,
        ServerDebug        = 1 << 24,
        UIFlow             = 1 << 25,
    }
}
