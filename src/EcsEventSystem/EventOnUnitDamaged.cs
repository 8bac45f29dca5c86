/*
 * Ties WorldStateChangeDamageUnit to its own event type, with an expected pool size of 40.
 */
using LansaLix.Ares;

namespace LansaLix.EcsEventSystem
{
    public sealed class EventOnUnitDamaged : EventWorldStateChange<WorldStateChangeDamageUnit, EventOnUnitDamaged>
    {
        public override int GetGenericPoolMaxExpectedSize() => 40;
    }
}
