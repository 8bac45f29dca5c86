/*
 * Carries WorldStateChangeUnitRemoveStatusEffectStacks, the same change type as
 * EventOnUnitStatusEffectStacksRemoved, but as a distinct event.
 */
using LansaLix;
using LansaLix.Ares;
using LansaLix.EcsEventSystem;

namespace LansaLix.EcsEventSystem
{
    public sealed class EventOnUnitChanneledStatusEffectRemoved : EventWorldStateChange<WorldStateChangeUnitRemoveStatusEffectStacks, EventOnUnitChanneledStatusEffectRemoved>
    {
    }
}
