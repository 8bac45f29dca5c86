/*
 * Second event type for WorldStateChangeAdvanceTurnPhase, distinct from EventOnTurnPhaseAdvanced,
 * with pool size 40.
 */
using LansaLix.Ares;

namespace LansaLix.EcsEventSystem
{
    public sealed class EventOnTurnPhaseWorldSync : EventWorldStateChange<WorldStateChangeAdvanceTurnPhase, EventOnTurnPhaseWorldSync>
    {
        public override int GetGenericPoolMaxExpectedSize() => 40;
    }
}
