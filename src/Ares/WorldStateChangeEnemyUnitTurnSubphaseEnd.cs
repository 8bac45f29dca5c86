/*
 * Names the enemy unit and combat zone whose turn subphase ended, matching the begin change
 * without its pause flag.
 */
namespace LansaLix.Ares
{
    public sealed class WorldStateChangeEnemyUnitTurnSubphaseEnd : WorldStateChange
    {
        public EntityHandle UnitHandle { get; private set; } = EntityHandle.InvalidEntity;
        public EntityHandle CombatZoneHandle { get; private set; } = EntityHandle.InvalidEntity;

        public WorldStateChangeEnemyUnitTurnSubphaseEnd(EntityHandle unitHandle, EntityHandle combatZoneHandle)
        {
            // Both handles are asserted valid, so InvalidEntity defaults are never meant to
            // remain.
            Log.Assert(LogGroups.Gameplay, unitHandle.IsValid, "Expected unitHandle to be valid");
            Log.Assert(LogGroups.Gameplay, combatZoneHandle.IsValid, "Expected combatZoneHandle to be valid");

            UnitHandle = unitHandle;
            CombatZoneHandle = combatZoneHandle;
        }
    }
}
