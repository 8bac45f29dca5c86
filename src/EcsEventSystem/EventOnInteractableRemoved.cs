/*
 * Ties WorldStateChangeInteractableRemoved to its own event type, with an expected pool size of
 * 300, matching the added event.
 */
using LansaLix.Ares;

namespace LansaLix.EcsEventSystem
{
    public sealed class EventOnInteractableRemoved : EventWorldStateChange<WorldStateChangeInteractableRemoved, EventOnInteractableRemoved>
    {
        public override int GetGenericPoolMaxExpectedSize() => 300;
    }
}
