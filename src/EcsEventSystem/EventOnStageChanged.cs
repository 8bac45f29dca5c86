/*
 * Pooled event wrapping a WorldStateChangeStageChanged, relying entirely on the generic base.
 */
using LansaLix;
using LansaLix.Ares;
using LansaLix.EcsEventSystem;

namespace LansaLix.EcsEventSystem
{
    public sealed class EventOnStageChanged : EventWorldStateChange<WorldStateChangeStageChanged, EventOnStageChanged>
    {
    }
}
