/*
 * Ties WorldStateChangeUnitDeath to its own event type, with an expected pool size of 50.
 */
using LansaLix.Ares;

namespace LansaLix.EcsEventSystem
{
    public sealed class EventOnUnitDied : EventWorldStateChange<WorldStateChangeUnitDeath, EventOnUnitDied>
    {
        public override int GetGenericPoolMaxExpectedSize() => 50;
    }
}
