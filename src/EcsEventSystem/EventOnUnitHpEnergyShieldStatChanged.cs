/*
 * Ties WorldStateChangeModifyHpEnergyShieldStat to its own event type and overrides the expected
 * pool size to 70.
 */
using LansaLix.Ares;

namespace LansaLix.EcsEventSystem
{
    public sealed class EventOnUnitHpEnergyShieldStatChanged : EventWorldStateChange<WorldStateChangeModifyHpEnergyShieldStat, EventOnUnitHpEnergyShieldStatChanged>
    {
        public override int GetGenericPoolMaxExpectedSize() => 70;
    }
}
