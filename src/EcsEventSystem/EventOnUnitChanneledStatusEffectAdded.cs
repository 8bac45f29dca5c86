/*
 * Carries WorldStateChangeUnitAddStatusEffectStacks, the same change type as
 * EventOnUnitStatusEffectStacksAdded, but as a distinct event.
 */
using LansaLix;
using LansaLix.Ares;
using LansaLix.EcsEventSystem;

namespace LansaLix.EcsEventSystem
{
    public sealed class EventOnUnitChanneledStatusEffectAdded : EventWorldStateChange<WorldStateChangeUnitAddStatusEffectStacks, EventOnUnitChanneledStatusEffectAdded>
    {
    }
}
