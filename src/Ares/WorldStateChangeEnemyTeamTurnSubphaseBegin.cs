/*
 * Marks the enemy team's turn subphase beginning for one combat zone, whose handle is asserted
 * valid.
 */
namespace LansaLix.Ares
{
    public sealed class WorldStateChangeEnemyTeamTurnSubphaseBegin : WorldStateChange
    {
        public EntityHandle CombatZoneHandle { get; private set; } = EntityHandle.InvalidEntity;

        public WorldStateChangeEnemyTeamTurnSubphaseBegin(EntityHandle combatZoneHandle)
        {
            Log.Assert(LogGroups.Gameplay, combatZoneHandle.IsValid, "Expected combatZoneHandle to be valid");

            CombatZoneHandle = combatZoneHandle;
        }
    }
}
