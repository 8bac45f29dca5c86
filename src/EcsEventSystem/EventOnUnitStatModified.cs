/*
 * Ties WorldStateChangeModifyStat to its own event type, with an expected pool size of 150.
 */
using LansaLix.Ares;

namespace LansaLix.EcsEventSystem
{
    public sealed class EventOnUnitStatModified : EventWorldStateChange<WorldStateChangeModifyStat, EventOnUnitStatModified>
    {
        public override int GetGenericPoolMaxExpectedSize() => 150;
    }
}
