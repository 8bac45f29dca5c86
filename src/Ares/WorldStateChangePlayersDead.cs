/*
 * Announces that the players in one combat zone are dead, keyed by the zone's entity handle rather
 * than by any unit.
 */
namespace LansaLix.Ares
{
    public sealed class WorldStateChangePlayersDead : WorldStateChange
    {
        public EntityHandle CombatZoneEntityHandle { get; private set; } = EntityHandle.InvalidEntity;
        
        public WorldStateChangePlayersDead(EntityHandle combatZoneEntityHandle)
        {
            Log.Assert(LogGroups.Gameplay, combatZoneEntityHandle.IsValid, "Expected combatZoneEntityHandle to be valid!");
            
            CombatZoneEntityHandle = combatZoneEntityHandle;
        }

        /// <summary>
        /// Prints the type name and the zone handle, joined by dashes, for debug logs.
        /// </summary>
        public override string ToString()
        {
            return $"{nameof(WorldStateChangePlayersDead)}-CombatZoneEntityHandle:{CombatZoneEntityHandle}";
        }
    }
}
