/*
 * Ties WorldStateChangeUnitPlayAbility to its own event type, with an expected pool size of 70.
 */
using LansaLix.Ares;

namespace LansaLix.EcsEventSystem
{
    public sealed class EventOnUnitPlayedAbility : EventWorldStateChange<WorldStateChangeUnitPlayAbility, EventOnUnitPlayedAbility>
    {
        public override int GetGenericPoolMaxExpectedSize() => 70;
    }
}
