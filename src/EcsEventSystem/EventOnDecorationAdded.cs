/*
 * Ties WorldStateChangeDecorationAdded to its own event type, with the largest expected pool size
 * here, 1500.
 */
using LansaLix.Ares;

namespace LansaLix.EcsEventSystem
{
    public sealed class EventOnDecorationAdded : EventWorldStateChange<WorldStateChangeDecorationAdded, EventOnDecorationAdded>
    {
        public override int GetGenericPoolMaxExpectedSize() => 1500;
    }
}
