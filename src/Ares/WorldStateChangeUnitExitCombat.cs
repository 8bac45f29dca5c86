/*
 * Records a unit leaving a combat zone. It carries only the unit and combat-zone handles, both
 * asserted valid. Unlike the enter-combat change, it keeps no team or turn phase.
 */
namespace LansaLix.Ares
{
    public sealed class WorldStateChangeUnitExitCombat : WorldStateChange
    {
        public EntityHandle UnitEntityHandle { get; private set; } = EntityHandle.InvalidEntity;
        public EntityHandle CombatZoneEntityHandle { get; private set; } = EntityHandle.InvalidEntity;

        public WorldStateChangeUnitExitCombat(EntityHandle unitEntityHandle, EntityHandle combatZoneEntityHandle)
        {
            Log.Assert(LogGroups.Gameplay, unitEntityHandle.IsValid, "Expected unitEntityHandle to be valid");
            Log.Assert(LogGroups.Gameplay, combatZoneEntityHandle.IsValid, "Expected combatZoneEntityHandle to be valid!");

            UnitEntityHandle = unitEntityHandle;
            CombatZoneEntityHandle = combatZoneEntityHandle;
        }

        public override string ToString()
        {
            // Prints both handles so the unit and zone can be matched in logs.
            return $"{nameof(WorldStateChangeUnitExitCombat)}-{nameof(UnitEntityHandle)}:{UnitEntityHandle}-{nameof(CombatZoneEntityHandle)}:{CombatZoneEntityHandle}";
        }
    }
}
