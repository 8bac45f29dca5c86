/*
 * Pooled event wrapping a WorldStateChangeCorruptionUpdated, relying entirely on the generic base.
 */
using LansaLix;
using LansaLix.Ares;
using LansaLix.EcsEventSystem;

namespace LansaLix.EcsEventSystem
{
    public sealed class EventOnCorruptionUpdated : EventWorldStateChange<WorldStateChangeCorruptionUpdated, EventOnCorruptionUpdated>
    {
    }
}
