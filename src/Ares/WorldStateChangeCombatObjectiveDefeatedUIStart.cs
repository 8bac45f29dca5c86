/*
 * Mirrors the objective-defeated change field for field: a player unit handle plus base and
 * boosted XP, set once here.
 */
namespace LansaLix.Ares
{
    public sealed class WorldStateChangeCombatObjectiveDefeatedUIStart : WorldStateChange
    {
        public EntityHandle PlayerUnitHandle { get; private set; } = EntityHandle.InvalidEntity;
        public int XpGained { get; private set; } 
        public int BoostedXpGained { get; private set; }
        /// <summary>
        /// Asserts a valid handle and base XP of zero or more; boosted XP is taken as given.
        /// </summary>
        public WorldStateChangeCombatObjectiveDefeatedUIStart(EntityHandle setUnitHandle, int setXp, int setBoostedXp)
        {
            Log.Assert(LogGroups.Gameplay, setUnitHandle.IsValid);
            Log.Assert(LogGroups.Gameplay, (setXp >= 0));

            PlayerUnitHandle = setUnitHandle;
            XpGained = setXp;
            BoostedXpGained = setBoostedXp;
        }
    }
}
