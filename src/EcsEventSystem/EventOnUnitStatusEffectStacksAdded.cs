/*
 * Pooled event for WorldStateChangeUnitAddStatusEffectStacks with a pool figure of 100. The
 * channeled variant wraps the same change type without any override.
 */
using LansaLix;
using LansaLix.Ares;
using LansaLix.EcsEventSystem;

namespace LansaLix.EcsEventSystem
{
    public sealed class EventOnUnitStatusEffectStacksAdded : EventWorldStateChange<WorldStateChangeUnitAddStatusEffectStacks, EventOnUnitStatusEffectStacksAdded>
    {
        public override int GetGenericPoolMaxExpectedSize() { return 100; }
    }
}
