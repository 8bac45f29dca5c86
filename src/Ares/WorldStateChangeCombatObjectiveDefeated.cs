/*
 * Carries a player unit handle with a base and a boosted XP amount, all assigned once in the
 * constructor and read-only after.
 */
namespace LansaLix.Ares
{
    public sealed class WorldStateChangeCombatObjectiveDefeated : WorldStateChange
    {
        public EntityHandle PlayerUnitHandle { get; private set; } = EntityHandle.InvalidEntity;
        public int XpGained { get; private set; }
        public int BoostedXpGained { get; private set; }

        public WorldStateChangeCombatObjectiveDefeated(EntityHandle setUnitHandle, int setXp, int setBoostedXp)
        {
            Log.Assert(LogGroups.Gameplay, setUnitHandle.IsValid);
            // Only the base XP is asserted non-negative; setBoostedXp is stored with no range
            // check.
            Log.Assert(LogGroups.Gameplay, (setXp >= 0));

            PlayerUnitHandle = setUnitHandle;
            XpGained = setXp;
            BoostedXpGained = setBoostedXp;
        }
    }
}
