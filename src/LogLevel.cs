using System;

namespace LansaLix
{
    /// <summary>
    /// Ordered from most to least output: All is 0 and ErrorsOnly is 4.
    /// </summary>
    public enum LogLevel
    {
        All,
        DebugInfoWarningsAndErrors,
        InfoWarningsAndErrors,
        WarningsAndErrors,
        ErrorsOnly,
    }

    [Flags]
    public enum LogOptions : byte
    {
        None                 = 0,
        Ephemeral            = 1 << 0, // Can be lost via event sampling at scale
        Essential            = 1 << 1, // 100% of these logs will be sent, NOT sampled
        Summary              = 1 << 2, // This is a summary of a potentially high frequency event
        DontCollectWarning   = 1 << 3, // Notice people of inefficiency by using high frequency Log
        ReduceDuplicates     = 1 << 4, // Early out on duplicate messages with this option
        BlockMainThread      = 1 << 5, // That hiccup you're seeing is due to logging this high frequency
    }
}
