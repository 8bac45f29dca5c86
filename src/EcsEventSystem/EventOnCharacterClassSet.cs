/*
 * Ties WorldStateChangeCharacterClassSet to its own event type, with an expected pool size of 100.
 */
using LansaLix.Ares;

namespace LansaLix.EcsEventSystem
{
    public sealed class EventOnCharacterClassSet : EventWorldStateChange<WorldStateChangeCharacterClassSet, EventOnCharacterClassSet>
    {
        public override int GetGenericPoolMaxExpectedSize() => 100;
    }
}
