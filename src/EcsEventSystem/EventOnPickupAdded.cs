/*
 * Ties WorldStateChangePickupAdded to its own event type, with an expected pool size of 40.
 */
using LansaLix.Ares;

namespace LansaLix.EcsEventSystem
{
    public sealed class EventOnPickupAdded : EventWorldStateChange<WorldStateChangePickupAdded, EventOnPickupAdded>
    {
        public override int GetGenericPoolMaxExpectedSize() => 40; // Small estimate
    }
}
