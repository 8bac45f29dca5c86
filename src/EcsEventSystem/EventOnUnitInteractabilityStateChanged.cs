/*
 * Pooled event wrapping a WorldStateChangeUnitInteractabilityStateChanged, with all behavior
 * inherited from the base.
 */
using LansaLix;
using LansaLix.Ares;
using LansaLix.EcsEventSystem;

namespace LansaLix.EcsEventSystem
{
    public sealed class EventOnUnitInteractabilityStateChanged : EventWorldStateChange<WorldStateChangeUnitInteractabilityStateChanged, EventOnUnitInteractabilityStateChanged>
    {
    }
}
