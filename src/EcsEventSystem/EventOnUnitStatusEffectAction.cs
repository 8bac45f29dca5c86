/*
 * Pooled event for a WorldStateChangeUnitStatusEffectAction, with the base pool figure replaced by
 * 128.
 */
using LansaLix;
using LansaLix.Ares;
using LansaLix.EcsEventSystem;

namespace LansaLix.EcsEventSystem
{
    public sealed class EventOnUnitStatusEffectAction : EventWorldStateChange<WorldStateChangeUnitStatusEffectAction, EventOnUnitStatusEffectAction>
    {
        public override int GetGenericPoolMaxExpectedSize() { return 128; }
    }
}
