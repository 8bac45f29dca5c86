/*
 * Records that an AI unit was aggroed into a combat zone by pairing the unit's handle with the
 * zone's handle. Both handles are asserted valid, so neither may stay at the invalid default it
 * starts with.
 */
namespace LansaLix.Ares {
    using static LansaLix.LogGroups;
    
    public sealed class WorldStateChangeAiAggro : WorldStateChange {
        public EntityHandle UnitHandle { get; private set; } = EntityHandle.InvalidEntity;
        public EntityHandle CombatZoneHandle { get; private set; } = EntityHandle.InvalidEntity;
        
        public WorldStateChangeAiAggro( EntityHandle unitHandle, EntityHandle combatZoneHandle ) {
            Log.Assert( Gameplay, unitHandle.IsValid, "Expected unitHandle to be valid" );
            Log.Assert( Gameplay, combatZoneHandle.IsValid, "Expected combatZoneHandle to be valid" );
            UnitHandle = unitHandle;
            CombatZoneHandle = combatZoneHandle;
        }

        public override string ToString() {
            return $"{nameof(WorldStateChangeAiAggro)}-{nameof(UnitHandle)}:{UnitHandle}-{nameof(CombatZoneHandle)}:{CombatZoneHandle}";
        }
    }
}
