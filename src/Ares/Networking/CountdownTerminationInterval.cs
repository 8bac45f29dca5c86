/*
 * Pairs a long timestamp with an int interval as a mutable value type, with both fields public and
 * writable.
 */
namespace LansaLix.Ares.Networking
{
    public struct CountdownTerminationInterval
    {
        public long unixTimeSeconds;
        public int intervalMinutes;

        public CountdownTerminationInterval(long unixTimeSeconds, int intervalMinutes)
        {
            this.unixTimeSeconds = unixTimeSeconds;
            this.intervalMinutes = intervalMinutes;
        }

        public override string ToString()
        {
            // Leaves unixTimeSeconds out, so values that differ only in their timestamp print the
            // same text.
            return $"Interval: {this.intervalMinutes}";
        }
    }
}
