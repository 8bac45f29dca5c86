/*
 * Ties WorldStateChangeUnitRemoved to its own event type, with an expected pool size of 300.
 */
using LansaLix.Ares;

namespace LansaLix.EcsEventSystem
{
    public sealed class EventOnUnitRemoved : EventWorldStateChange<WorldStateChangeUnitRemoved, EventOnUnitRemoved>
    {
        public override int GetGenericPoolMaxExpectedSize() => 300;
    }
}
