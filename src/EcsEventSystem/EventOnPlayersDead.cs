/*
 * Pooled event wrapping a WorldStateChangePlayersDead, relying entirely on the generic base.
 */
using LansaLix;
using LansaLix.Ares;
using LansaLix.EcsEventSystem;

namespace LansaLix.EcsEventSystem
{
    public sealed class EventOnPlayersDead : EventWorldStateChange<WorldStateChangePlayersDead, EventOnPlayersDead>
    {
    }
}
