/*
 * Event record carrying a new life-points total, asserted to be zero or more.
 */
namespace LansaLix.Ares
{
    public sealed class WorldStateChangeLifePointsUpdated : WorldStateChange
    {
        /// <summary>
        /// -1 marks an unset value; the only constructor always overwrites it.
        /// </summary>
        public int LifePoints { get; private set; } = -1;

        public WorldStateChangeLifePointsUpdated(int newLifePoints)
        {
            Log.Assert(LogGroups.Gameplay, newLifePoints >= 0);
            LifePoints = newLifePoints;
        }
    }
}
