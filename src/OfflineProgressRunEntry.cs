/*
 * Immutable pair of a run seed and its duration in seconds, produced by CreateRunEntries.
 */
namespace LansaLix
{
    public sealed class OfflineProgressRunEntry
    {
        public int RunSeed { get; }
        public long RunDurationSecs { get; }

        public OfflineProgressRunEntry(int runSeed, long runDurationSecs)
        {
            RunSeed = runSeed;
            RunDurationSecs = runDurationSecs;
        }
    }
}
