/*
 * Carries the connection outcome of a run together with its seed, a UTC timestamp, a level and an
 * xp value, all copied unchecked into an instance from the event pool.
 */
using System;
namespace LansaLix.EcsEventSystem
{
    public sealed class EventOnRunConnected : Event<EventOnRunConnected>
    {
        public bool IsOnConnected     { get; private set; }
        public int  RunSeed           { get; private set; }
        public DateTimeOffset TimeStampUtc { get; private set; }
        public int Level         { get; private set; }
        public int Xp            { get; private set; }

        public static EventOnRunConnected Create(bool isOnConnected, int runSeed, DateTimeOffset timeStampUtc, int level, int xp)
        {
            var evt = Event.GetFromPool<EventOnRunConnected>();
            evt.IsOnConnected     = isOnConnected;
            evt.RunSeed           = runSeed;
            evt.TimeStampUtc      = timeStampUtc;
            evt.Level         = level;
            evt.Xp            = xp;
            return evt;
        }

        /// <summary>
        /// Only IsOnConnected and RunSeed appear in the text. For example, true and 42 give
        /// "EventOnRunConnected-IsOnConnected:True-RunSeed:42"; timestamp, level and xp are left
        /// out.
        /// </summary>
        public override string ToString()
        {
            return $"{nameof(EventOnRunConnected)}-IsOnConnected:{IsOnConnected}-RunSeed:{RunSeed}";
        }
    }
}
