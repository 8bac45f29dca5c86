/*
 * Carries the turn phase just entered once an advance finishes. Unlike the advance request, it
 * names no combat zone and does not check the phase value.
 */
namespace LansaLix.Ares {
    using static LansaLix.LogGroups;
    
    public sealed class WorldStateChangeAdvanceTurnPhaseComplete : WorldStateChange {
        public TurnPhase NewTurnPhase { get; }

        public WorldStateChangeAdvanceTurnPhaseComplete( TurnPhase newTurnPhase ) {
            NewTurnPhase = newTurnPhase;
        }

        public override string ToString() {
            return $"{nameof( WorldStateChangeAdvanceTurnPhaseComplete )}-{nameof( NewTurnPhase )}:{NewTurnPhase}";
        }
    }
}
