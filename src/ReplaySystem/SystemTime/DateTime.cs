/*
 * Replaces DateTime.Now/UtcNow and DateTimeOffset.Now/UtcNow: each reads the real clock, passes
 * the reading by ref to a replay hook that may overwrite it, and returns the result. Now and
 * UtcNow share one hook per type. The structs hold no data and only group the static properties.
 */
using System;
using System.Net.WebSockets;

namespace LansaLix.ReplaySystem.SystemTime
{
    public readonly struct DateTimeOffset
    {
        public static System.DateTimeOffset Now
        {
            get
            {
                System.DateTimeOffset now = System.DateTimeOffset.Now;
                ReplayHelper.Replay.RecPlayDateTimeOffset(ref now);
                return now;
            }
        }

        public static System.DateTimeOffset UtcNow
        {
            get
            {
                System.DateTimeOffset utcNow = System.DateTimeOffset.UtcNow;
                ReplayHelper.Replay.RecPlayDateTimeOffset(ref utcNow);
                return utcNow;
            }
        }
    }

    public readonly struct DateTime
    {
        public static System.DateTime Now
        {
            get
            {
                System.DateTime now = System.DateTime.Now;
                ReplayHelper.Replay.RecPlayDateTime(ref now);
                return now;
            }
        }

        public static System.DateTime UtcNow
        {
            get
            {
                System.DateTime utcNow = System.DateTime.UtcNow;
                ReplayHelper.Replay.RecPlayDateTime(ref utcNow);
                return utcNow;
            }
        }
    }
}
