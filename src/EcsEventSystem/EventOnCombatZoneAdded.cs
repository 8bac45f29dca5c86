/*
 * Ties WorldStateChangeCombatZoneAdded to its own event type, with an expected pool size of 50.
 */
using LansaLix.Ares;

namespace LansaLix.EcsEventSystem
{
    public sealed class EventOnCombatZoneAdded : EventWorldStateChange<WorldStateChangeCombatZoneAdded, EventOnCombatZoneAdded>
    {
        public override int GetGenericPoolMaxExpectedSize() => 50;
    }
}
