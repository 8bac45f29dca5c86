/*
 * Pooled event for a WorldStateChangeAddedXP. It overrides the pool figure with 300, the same
 * figure EventOnCosmeticChanged uses.
 */
using LansaLix;
using LansaLix.Ares;
using LansaLix.EcsEventSystem;

namespace LansaLix.EcsEventSystem
{
    public sealed class EventOnXPAdded : EventWorldStateChange<WorldStateChangeAddedXP, EventOnXPAdded>
    {
        public override int GetGenericPoolMaxExpectedSize() { return 300; }
    }
}
