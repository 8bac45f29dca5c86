/*
 * Ties WorldStateChangeModifyResource to its own event type, with an expected pool size of 70.
 */
using LansaLix.Ares;

namespace LansaLix.EcsEventSystem
{
    public sealed class EventOnUnitResourceModified : EventWorldStateChange<WorldStateChangeModifyResource, EventOnUnitResourceModified>
    {
        public override int GetGenericPoolMaxExpectedSize() => 70;
    }
}
