/*
 * Wraps a WorldStateChangeActionPlayVfx in a pooled event, with all behavior inherited from the
 * generic base.
 */
using LansaLix;
using LansaLix.Ares;
using LansaLix.EcsEventSystem;

namespace LansaLix.EcsEventSystem
{
    public sealed class EventOnActionPlayVfx : EventWorldStateChange<WorldStateChangeActionPlayVfx, EventOnActionPlayVfx>
    {
    }
}
