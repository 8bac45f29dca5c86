/*
 * Ties WorldStateChangeUnitAdded to its own event type, with an expected pool size of 300.
 */
using LansaLix.Ares;

namespace LansaLix.EcsEventSystem
{
    public sealed class EventOnUnitAdded : EventWorldStateChange<WorldStateChangeUnitAdded, EventOnUnitAdded>
    {
        public override int GetGenericPoolMaxExpectedSize() => 300;
    }
}
