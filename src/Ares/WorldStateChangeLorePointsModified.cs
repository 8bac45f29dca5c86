/*
 * Event record of a player's lore point change, holding the current total and the delta, both
 * stored as given with no checks; unlike its neighbours, the class is not sealed.
 */
namespace LansaLix.Ares
{
    public class WorldStateChangeLorePointsModified : WorldStateChange
    {
        public EntityHandle PlayerHandle { get; private set; }
        public int CurrentAmount { get; private set; }
        public int Delta { get; private set; }

        public WorldStateChangeLorePointsModified(EntityHandle playerHandle, int currentAmount, int delta)
        {
            PlayerHandle = playerHandle;
            CurrentAmount = currentAmount;
            Delta = delta;
        }
    }
}
