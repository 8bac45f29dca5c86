/*
 * Ties WorldStateChangeUnitExitCombat to its own event type, with an expected pool size of 50.
 */
using LansaLix.Ares;

namespace LansaLix.EcsEventSystem
{
    public sealed class EventOnUnitExitCombat : EventWorldStateChange<WorldStateChangeUnitExitCombat, EventOnUnitExitCombat>
    {
        public override int GetGenericPoolMaxExpectedSize() => 50;
    }
}
