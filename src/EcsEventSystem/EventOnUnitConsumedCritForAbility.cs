/*
 * Pooled event wrapping a WorldStateChangeUnitConsumedCritForAbility, with all behavior inherited
 * from the base.
 */
using LansaLix;
using LansaLix.Ares;
using LansaLix.EcsEventSystem;

namespace LansaLix.EcsEventSystem
{
    public sealed class EventOnUnitConsumedCritForAbility : EventWorldStateChange<WorldStateChangeUnitConsumedCritForAbility, EventOnUnitConsumedCritForAbility>
    {
    }
}
