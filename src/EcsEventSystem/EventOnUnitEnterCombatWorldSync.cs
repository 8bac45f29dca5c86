/*
 * Second event type for WorldStateChangeUnitEnterCombat, separate from EventOnUnitEnterCombat,
 * with an expected pool size of 40.
 */
using LansaLix.Ares;

namespace LansaLix.EcsEventSystem
{
    public sealed class EventOnUnitEnterCombatWorldSync : EventWorldStateChange<WorldStateChangeUnitEnterCombat, EventOnUnitEnterCombatWorldSync>
    {
        public override int GetGenericPoolMaxExpectedSize() => 40;
    }
}
