/*
 * Marks the enemy team's turn subphase ending for one combat zone, whose handle is asserted valid.
 */
namespace LansaLix.Ares
{
    public sealed class WorldStateChangeEnemyTeamTurnSubphaseEnd : WorldStateChange
    {
        public EntityHandle CombatZoneHandle { get; private set; } = EntityHandle.InvalidEntity;

        public WorldStateChangeEnemyTeamTurnSubphaseEnd(EntityHandle combatZoneHandle)
        {
            Log.Assert(LogGroups.Gameplay, combatZoneHandle.IsValid, "Expected combatZoneHandle to be valid");

            CombatZoneHandle = combatZoneHandle;
        }
    }
}
