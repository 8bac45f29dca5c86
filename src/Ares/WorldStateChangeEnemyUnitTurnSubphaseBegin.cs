/*
 * Names the enemy unit and combat zone for one unit's turn subphase beginning, plus a flag for
 * skipping the pause.
 */
namespace LansaLix.Ares
{
    public sealed class WorldStateChangeEnemyUnitTurnSubphaseBegin : WorldStateChange
    {
        public EntityHandle UnitHandle { get; private set; } = EntityHandle.InvalidEntity;
        public EntityHandle CombatZoneHandle { get; private set; } = EntityHandle.InvalidEntity;
        public bool SkipsPause { get; private set; } = false;

        public WorldStateChangeEnemyUnitTurnSubphaseBegin(EntityHandle unitHandle, EntityHandle combatZoneHandle, bool skipsPause)
        {
            // Both handles must be valid; skipsPause is a plain flag with no check and defaults to
            // false only before assignment.
            Log.Assert(LogGroups.Gameplay, unitHandle.IsValid, "Expected unitHandle to be valid");
            Log.Assert(LogGroups.Gameplay, combatZoneHandle.IsValid, "Expected combatZoneHandle to be valid");

            UnitHandle = unitHandle;
            CombatZoneHandle = combatZoneHandle;
            SkipsPause = skipsPause;
        }
    }
}
