/*
 * Carries a corruption value asserted to be zero or more; the -1 initializer is always overwritten
 * by the only constructor.
 */
namespace LansaLix.Ares
{
    public sealed class WorldStateChangeCorruptionUpdated : WorldStateChange
    {
        public int Corruption { get; private set; } = -1;

        public WorldStateChangeCorruptionUpdated(int newCorruption)
        {
            Log.Assert(LogGroups.Gameplay, newCorruption >= 0);

            Corruption = newCorruption;
        }
    }
}
