/*
 * Records a request to move one combat zone to a new turn phase. It holds the zone's entity handle
 * and the target phase, which outside code can read but only this constructor sets.
 */
namespace LansaLix.Ares {
    using static LansaLix.LogGroups;

    public sealed class WorldStateChangeAdvanceTurnPhase : WorldStateChange {
        public EntityHandle CombatZoneEntityHandle { get; private set; } = EntityHandle.InvalidEntity;

        public TurnPhase NewTurnPhase { get; private set; }

        public WorldStateChangeAdvanceTurnPhase( EntityHandle combatZoneEntityHandle, TurnPhase newTurnPhase, bool worldSync = false ) {
            Log.Assert( Gameplay, combatZoneEntityHandle.IsValid, "Expected combatZoneEntityHandle to be valid" );
            // INITIAL and FINAL are refused unless worldSync is true, so only a world sync may
            // carry them. For example, FINAL with worldSync false fails this assert, and FINAL
            // with worldSync true passes.
            Log.Assert( Gameplay, ( worldSync || ( newTurnPhase != TurnPhase.INITIAL && newTurnPhase != TurnPhase.FINAL ) ), "New turn phase must be valid non-sentinal value. Was: " + System.Enum.GetName( typeof( TurnPhase ), newTurnPhase ) );
            CombatZoneEntityHandle = combatZoneEntityHandle;
            NewTurnPhase = newTurnPhase;
        }

        public override string ToString() {
            return $"{nameof( WorldStateChangeAdvanceTurnPhase )}-{nameof( CombatZoneEntityHandle )}:{CombatZoneEntityHandle}-{nameof( NewTurnPhase )}:{NewTurnPhase}";
        }
    }
}
